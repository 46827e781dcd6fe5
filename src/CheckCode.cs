namespace Garletor.Core.FileCheck
{
    /// <summary>
    /// Result of a call to the licensing component. A number that no member names is kept as it
    /// came, and its message falls back to <see cref="UnknownError"/>.
    /// </summary>
    public enum CheckCode
    {
        OK = 0,
        UnknownError = -1,
        WrongProduct = -3
    }
}
