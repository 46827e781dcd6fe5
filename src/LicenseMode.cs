namespace Garletor.Core.FileCheck
{
    /// <summary>
    /// The kind of licence that <see cref="License.Authorize()"/> found.
    /// </summary>
    public enum LicenseMode
    {
        Permanent,
        Demo,
        Lease,
        Exported
    }
}
