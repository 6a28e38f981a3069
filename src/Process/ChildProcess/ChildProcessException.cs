/*
 * Exception type for child-process errors, carrying only a message.
 */
namespace RalreNex.Daemon.Windows.Bridge.Process.ChildProcess
{
    public class ChildProcessException : ProcessException
    {
        public ChildProcessException(string message) : base(message) { }
    }
}
