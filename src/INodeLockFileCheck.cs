using System.Text;

namespace Garletor.Core.FileCheck
{
    /// <summary>
    /// The calls that only a component for a licence on this computer offers.
    /// </summary>
    public interface INodeLockFileCheck
    {
        int GetHostName(StringBuilder parmHostName);
    }
}
