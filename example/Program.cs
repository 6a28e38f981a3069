/*
 * Prints five facts about one process: the one whose ID is the first argument, or else this
 * program's own. Each fact comes from a result handle that an entry point returns. Print checks
 * the handle for an error, then prints either the message or the value read by the getter passed
 * in. It deletes the handle on both paths.
 */
using System;
using RalreNex.Daemon.Windows.Bridge.Result;

namespace RalreNex.Daemon.Windows.Bridge.Example
{
    /// <summary>
    /// Does what the daemon does: calls the entry points for one process, reads each result by its
    /// handle and releases it.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // A first argument that is not a number makes int.Parse throw before any entry point
            // is called.
            int id = args.Length > 0 ? int.Parse(args[0]) : System.Diagnostics.Process.GetCurrentProcess().Id;

            Print("elevated", Runtime.DLLInterface.IsRunningWithElevatedPermissions(), DLLInterface.GetResultValueAsBoolean);
            Print("process", Process.DLLInterface.GetProcess(id), DLLInterface.GetResultValueAsJson);
            Print("children", Process.DLLInterface.GetProcessChildren(id), DLLInterface.GetResultValueAsString);
            Print("cpu %", Process.DLLInterface.GetProcessResourceUsageCpuPercentage(id), DLLInterface.GetResultValueAsDouble);
            Print("priority", Process.DLLInterface.getProcessPriority(id), DLLInterface.GetResultValueAsInteger);
        }

        private static void Print<T>(string label, ulong handle, Func<ulong, T> read)
        {
            if (DLLInterface.ResultIsError(handle))
            {
                Console.WriteLine(label + ": error: " + DLLInterface.GetResultErrorMessage(handle));
            }
            else
            {
                Console.WriteLine(label + ": " + read(handle));
            }

            DLLInterface.DeleteResult(handle);
        }
    }
}
