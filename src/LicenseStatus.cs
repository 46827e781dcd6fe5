namespace Garletor.Core.FileCheck
{
    /// <summary>
    /// The outcome of <see cref="License.Authorize()"/>. The default is NotAuthorized.
    /// </summary>
    public enum LicenseStatus
    {
        NotAuthorized,
        Authorized,
        DemoExpired,
        LeaseExpired,
        ExportExpired
    }
}
