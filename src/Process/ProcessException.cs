/*
 * Base exception for process errors, carrying only a message; ChildProcessException derives from
 * it.
 */
using System;

namespace RalreNex.Daemon.Windows.Bridge.Process
{
    public class ProcessException : Exception
    {
        public ProcessException(string message) : base(message) { }
    }
}
