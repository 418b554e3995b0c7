// Stand-in for the KMS server's remoting types: the server hands them to the calculation, which
// reads no member of them and calls the progress delegate only when a run fails.
namespace Brilator.KMS.Remoting.Remoting
{
    /// <summary>the operator who made a remote call to the KMS server</summary>
    public class Remote_Operator
    {
    }
}

namespace Brilator.KMS.Remoting
{
    /// <summary>reports a calculation's progress: count, done, text, message (a failed run's error)</summary>
    public delegate void OperationProgress2Message(object[] progress);
}
