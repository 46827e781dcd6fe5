using System;

namespace Garletor.Core.FileCheck
{
    /// <summary>
    /// Thrown when the licensing component's digital signature is refused.
    /// </summary>
    public sealed class InvalidDigitalSignatureException : Exception
    {
        public InvalidDigitalSignatureException(string message)
            : base(message)
        {
        }
    }
}
