using System.Text;

namespace Garletor.Core.FileCheck
{
    /// <summary>
    /// The calls that only a licence server's component offers: seats and borrowing.
    /// </summary>
    public interface INetworkFileCheck
    {
        int LogUserOn(long random, long checksum);
        int LogUserOff(long random, long checksum);
        int GetMaxNumberOfUsers();
        int GetConcurrentUsers();
        int AuthorizeLicenseSeat(string authorizationRequestNumber, StringBuilder authorizationNumber, int days);
        int DisplayRequestNumber(StringBuilder requestNumber);
        int ExportLicenseSeat(string authorizationNumber);
        int ReturnLicenseSeat();
    }
}
