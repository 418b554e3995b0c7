// Stand-in for the KMS server's remoting types: the server hands them to the calculation, which
// only passes them on. Nothing here reads a member of them.
namespace Brilator.KMS.Remoting.Remoting
{
    /// <summary>the operator who made a remote call to the KMS server</summary>
    public class Remote_Operator
    {
    }
}

namespace Brilator.KMS.Remoting
{
    /// <summary>reports a calculation's progress: count, done, text, message</summary>
    public delegate void OperationProgress2Message(object[] progress);
}
