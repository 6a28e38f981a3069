/*
 * Exposes process queries and controls as static exports that report failures instead of throwing.
 * Each export builds a Result, stores either a value or the exception message with the error flag,
 * and returns the result's index for reading through the Result exports. Processes.Get only wraps
 * an ID. A missing process therefore surfaces as an exception from the first native or WMI lookup
 * and becomes an error result.
 */
using RalreNex.Daemon.Windows.Bridge.Hardware.Processor;
using RalreNex.Daemon.Windows.Bridge.Result;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RalreNex.Daemon.Windows.Bridge.Process
{
    public class DLLInterface
    {
        public static ulong GetAllProcesses()
        {
            Result.Result result = Results.Create();

            try
            {
                List<ProcessResult> processResults = new List<ProcessResult>();

                // An exception from any single process, such as one that exits after the list is
                // taken, makes the whole call an error result instead of skipping that process.
                foreach (Process process in Processes.GetAll())
                {
                    ProcessResult processResult = new ProcessResult();
                    processResult.id = process.GetId();
                    processResult.name = process.GetName();
                    processResult.fileName = process.GetFileName();
                    processResult.arguments = process.GetArguments();
                    // The working directory comes from StartInfo, which only holds data for
                    // processes started through that same object, so here it is usually empty.
                    processResult.workingDirectory = process.GetWorkingDirectory();

                    processResults.Add(processResult);
                }

                result.SetValue(processResults);
            }
            catch (Exception exception)
            {
                result.SetIsError(true);
                result.SetErrorMessage(exception.Message);
            }

            return result.GetIndex();
        }

        public static ulong GetProcess(int id)
        {
            Result.Result result = Results.Create();

            try
            {
                // No existence check happens here; for an unknown ID, GetName or the WMI lookup
                // throws ArgumentException.
                Process process = Processes.Get(id);

                ProcessResult processResult = new ProcessResult();
                processResult.id = process.GetId();
                processResult.name = process.GetName();
                processResult.fileName = process.GetFileName();
                processResult.arguments = process.GetArguments();
                processResult.workingDirectory = process.GetWorkingDirectory();

                result.SetValue(processResult);
            }
            catch (Exception exception)
            {
                result.SetIsError(true);
                result.SetErrorMessage(exception.Message);
            }

            return result.GetIndex();
        }

        public static ulong ProcessExists(int id)
        {
            Result.Result result = Results.Create();

            try
            {
                // Scans the full system process list, so an unknown ID gives false, not an error.
                result.SetValue(Processes.Exists(id));
            }
            catch (Exception exception)
            {
                result.SetIsError(true);
                result.SetErrorMessage(exception.Message);
            }

            return result.GetIndex();
        }

        public static ulong ProcessHasExited(int id)
        {
            Result.Result result = Results.Create();

            try
            {
                Process process = Processes.Get(id);

                // Unlike the other lookups, an ID that is no longer running gives true instead of
                // an error, because HasExited checks the process list first.
                result.SetValue(process.HasExited());
            }
            catch (Exception exception)
            {
                result.SetIsError(true);
                result.SetErrorMessage(exception.Message);
            }

            return result.GetIndex();
        }

        public static ulong KillProcess(int id)
        {
            Result.Result result = Results.Create();

            try
            {
                Process process = Processes.Get(id);

                // Kills the process, then each child found through WMI before the kill, recursing
                // into their children. On success the result carries no value.
                process.Kill();
            }
            catch (Exception exception)
            {
                result.SetIsError(true);
                result.SetErrorMessage(exception.Message);
            }

            return result.GetIndex();
        }

        public static ulong GetProcessResourceUsageCpuPercentage(int id)
        {
            Result.Result result = Results.Create();

            try
            {
                Process process = Processes.Get(id);

                // Blocks about 500 ms while sampling. The share spans all logical processors: 250
                // ms of CPU time over 500 ms on four processors gives 250 / (4 × 500) × 100 =
                // 12.5.
                result.SetValue(process.GetResourceUsage().GetCpuPercentage());
            }
            catch (Exception exception)
            {
                result.SetIsError(true);
                result.SetErrorMessage(exception.Message);
            }

            return result.GetIndex();
        }

        public static ulong GetProcessResourceUsageRamMb(int id)
        {
            Result.Result result = Results.Create();

            try
            {
                Process process = Processes.Get(id);

                // The private working set is divided by 1,048,576 with integer division, so
                // 3,000,000 bytes reports 2; the conversion to double comes after that rounding
                // down.
                result.SetValue((double)process.GetResourceUsage().GetRamMb());
            }
            catch (Exception exception)
            {
                result.SetIsError(true);
                result.SetErrorMessage(exception.Message);
            }

            return result.GetIndex();
        }

        public static ulong GetProcessChildren(int id)
        {
            Result.Result result = Results.Create();

            try
            {
                Process process = Processes.Get(id);
                List<string> children = new List<string>();

                foreach (Process childProcess in process.GetChildren())
                {
                    children.Add(childProcess.GetId().ToString());
                }

                // The value is the child IDs joined by commas, for example "412,980", or an empty
                // string when there are none.
                result.SetValue(String.Join(",", children));
            }
            catch (Exception exception)
            {
                result.SetIsError(true);
                result.SetErrorMessage(exception.Message);
            }

            return result.GetIndex();
        }

        public static ulong SetProcessProcessorAffinity(int id, long mask)
        {
            Result.Result result = Results.Create();

            try
            {
                Process process = Processes.Get(id);

                // Sets the mask on each thread present at this moment; threads the process starts
                // later are not changed by this call.
                process.SetProcessorAffinity(mask);
            }
            catch (Exception exception)
            {
                result.SetIsError(true);
                result.SetErrorMessage(exception.Message);
            }

            return result.GetIndex();
        }

        public static ulong getProcessPriority(int id)
        {
            Result.Result result = Results.Create();

            try
            {
                Process process = Processes.Get(id);

                result.SetValue(process.GetPriority());
            }
            catch (Exception exception)
            {
                result.SetIsError(true);
                result.SetErrorMessage(exception.Message);
            }

            return result.GetIndex();
        }

        public static ulong SetProcessPriority(int id, int priority)
        {
            Result.Result result = Results.Create();

            try
            {
                Process process = Processes.Get(id);
                ProcessPriorityClass processPriorityClass = ProcessPriorityClass.Normal;
                // Only a value equal to a defined ProcessPriorityClass member is used, and
                // anything else falls back to Normal. For example, 128 selects High, while 5
                // leaves Normal.
                foreach (int ppcValue in Enum.GetValues(typeof(ProcessPriorityClass)))
                {
                    if (priority == ppcValue)
                    {
                        processPriorityClass = (ProcessPriorityClass)ppcValue;
                    }
                }
                process.SetPriority(processPriorityClass);
            }
            catch (Exception exception)
            {
                result.SetIsError(true);
                result.SetErrorMessage(exception.Message);
            }

            return result.GetIndex();
        }

        /// <summary>
        /// Plain field holder for one process's details, passed to SetValue alone or in a list.
        /// </summary>
        private class ProcessResult
        {
            public int id;
            public string name;
            public string fileName;
            public string[] arguments;
            public string workingDirectory;
        }
    }
}
