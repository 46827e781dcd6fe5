namespace Garletor.Core.FileCheck
{
    /// <summary>
    /// How a product is activated, as the component's GetActivationMethod reports it.
    /// </summary>
    public enum ActivationMethods
    {
        UnlockingKey,
        InternetActivated,
        LicenceCertificate
    }
}
