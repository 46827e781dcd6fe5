namespace Garletor.Core.FileCheck
{
    /// <summary>
    /// The mode details number that the component's CheckLicense hands back, kept as it came.
    /// </summary>
    public enum LicenseModeDetails
    {
    }
}
