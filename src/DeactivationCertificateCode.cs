namespace Garletor.Core.FileCheck
{
	/// <summary>
	/// Carries the code that certifies an internet activated licence was deactivated.
	/// </summary>
	public class DeactivationCertificateCode
	{
		public DeactivationCertificateCode(string deactivationCertificateCode)
		{
			Code = deactivationCertificateCode;
		}

		public string Code { get; set; }
	}
}
