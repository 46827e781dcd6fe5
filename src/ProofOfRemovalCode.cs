/*
 * Holds one settable code string, given when the object is created.
 */
namespace Garletor.Core.FileCheck
{
	public class ProofOfRemovalCode
	{
		public ProofOfRemovalCode(string proofOfRemovalCode)
		{
			Code = proofOfRemovalCode;
		}

		public string Code { get; set; }
	}
}
