using RalreNex.Daemon.Windows.Bridge.Hardware.Processor;
using RalreNex.Daemon.Windows.Bridge.Process.ProcessThread;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;

namespace RalreNex.Daemon.Windows.Bridge.Process
{
    /// <summary>
    /// Wraps a process ID only; every query looks the process up again, so it fails once the ID is
    /// gone.
    /// </summary>
    public class Process
    {
        private readonly int id;
        private readonly ProcessThreads threads;
        private readonly ResourceUsage resourceUsage;

        public Process(int id)
        {
            this.id = id;
            this.threads = new ProcessThreads(this);
            this.resourceUsage = new ResourceUsage(this);
        }

        public int GetId()
        {
            return id;
        }

        public string GetName()
        {
            return GetNative().ProcessName;
        }

        public string GetFileName()
        {
            // StartInfo holds data only for a process that the same object started, so the path is
            // read from WMI; it is null where the process may not be read.
            return (string)GetWin32Process()["ExecutablePath"];
        }

        public string[] GetArguments()
        {
            // The arguments follow the program in the WMI command line, which quotes the program
            // when its path holds spaces. Split with no arguments breaks on whitespace, so a quoted
            // argument with spaces comes back in pieces.
            string commandLine = Convert.ToString(GetWin32Process()["CommandLine"]);
            int programEnd = commandLine.StartsWith("\"") ? commandLine.IndexOf('"', 1) + 1 : commandLine.IndexOf(' ');

            return commandLine.Substring(programEnd > 0 ? programEnd : commandLine.Length).Trim().Split();
        }

        public string GetWorkingDirectory()
        {
            // Neither Windows nor WMI offers the working directory of another process, so this is
            // empty unless the same object started the process.
            return GetNative().StartInfo.WorkingDirectory;
        }

        public void Kill()
        {
            System.Diagnostics.Process nativeProcess = GetNative();
            // Children are found before the kill, because afterwards the parent ID no longer
            // points at a live process.
            List<Process> children = GetChildren();

            nativeProcess.Kill();

            foreach (Process childProcess in children)
            {
                childProcess.Kill();
            }
        }

        public bool HasExited()
        {
            if (!Processes.Exists(GetId()))
            {
                // There is a small chance that the process is destroyed and another one created with the same id.
                return true;
            }

            return GetNative().HasExited;
        }

        public List<Process> GetChildren()
        {
            List<Process> childProcesses = new List<Process>();

            // WMI is used because System.Diagnostics.Process does not expose the parent process
            // ID.
            foreach (ManagementObject process in GetWin32Processes(String.Format(
                "Select * From Win32_Process Where ParentProcessID={0}", GetId()
            )))
            {
                int childId = Convert.ToInt32(process["ProcessID"]);

                childProcesses.Add(Processes.Get(childId));
            }

            return childProcesses;
        }

        private ManagementObject GetWin32Process()
        {
            ManagementObject process = GetWin32Processes(String.Format(
                "Select * From Win32_Process Where ProcessID={0}", GetId()
            )).FirstOrDefault();

            if (process == null)
            {
                // As GetNative does, this throws ArgumentException if no process has the ID.
                throw new ArgumentException(String.Format("Process with an Id of {0} is not running.", GetId()));
            }

            return process;
        }

        /// <summary>
        /// The searcher and the rows it returns hold WMI resources until they are disposed; the
        /// objects themselves stay readable.
        /// </summary>
        private static List<ManagementObject> GetWin32Processes(string query)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            using (ManagementObjectCollection processes = searcher.Get())
            {
                return processes.Cast<ManagementObject>().ToList();
            }
        }

        public ProcessThreads GetThreads()
        {
            return this.threads;
        }

        public ResourceUsage GetResourceUsage()
        {
            return resourceUsage;
        }

        public void SetProcessorAffinity(Processor[] processors)
        {
            SetProcessorAffinity(Processors.ToMask(processors));
        }

        public void SetProcessorAffinity(long mask)
        {
            // Affinity is set per thread, so threads started later do not get it.
            foreach (ProcessThread.ProcessThread thread in GetThreads().getAll())
            {
                thread.SetProcessorAffinity(mask);
            }
        }

        public ProcessPriorityClass GetPriority()
        {
            return GetNative().PriorityClass;
        }

        public void SetPriority(ProcessPriorityClass priority)
        {
            GetNative().PriorityClass = priority;
        }

        public System.Diagnostics.Process GetNative()
        {
            // This throws ArgumentException if no process has the ID.
            return System.Diagnostics.Process.GetProcessById(GetId());
        }
    }

    public class Processes
    {

        /// <summary>
        /// Wrappers for processes that have exited since the snapshot will fail when they are
        /// queried.
        /// </summary>
        public static List<Process> GetAll()
        {
            List<Process> processes = new List<Process>();

            foreach (System.Diagnostics.Process process in System.Diagnostics.Process.GetProcesses())
            {
                processes.Add(Get(process.Id));
            }

            return processes;
        }

        public static Process Get(int id)
        {
            return new Process(id);
        }

        public static bool Exists(int id)
        {
            return System.Diagnostics.Process.GetProcesses().Any(x => x.Id == id);
        }
    }

    public class ResourceUsage
    {

        private readonly Process process;

        public ResourceUsage(Process process)
        {
            this.process = process;
        }

        public double GetCpuPercentage()
        {
            DateTime startTime = DateTime.UtcNow;
            TimeSpan startCpuUsage = process.GetNative().TotalProcessorTime;

            // The sample covers 500 ms. For example, 1000 ms of CPU time on 4 cores in 500 ms
            // gives 1000 / (4 * 500) * 100 = 50.
            Thread.Sleep(500);

            DateTime endTime = DateTime.UtcNow;
            double cpuUsedMs = (process.GetNative().TotalProcessorTime - startCpuUsage).TotalMilliseconds;
            double totalMsPassed = (endTime - startTime).TotalMilliseconds;

            // The result is a share of the whole machine, so a process that saturates one core
            // shows 100 / ProcessorCount.
            return cpuUsedMs / (Environment.ProcessorCount * totalMsPassed) * 100;
        }

        public long GetRamMb()
        {
            System.Diagnostics.Process nativeProcess = process.GetNative();

            // The counter instance is picked by process name, so with several same-named processes
            // it reads the first instance.
            using (PerformanceCounter performanceCounter = new PerformanceCounter
            {
                CategoryName = "Process",
                CounterName = "Working Set - Private",
                InstanceName = nativeProcess.ProcessName
            })
            {
                // Whole megabytes are kept and the rest is dropped; for example, 1,572,864 bytes
                // gives 1.
                return Convert.ToInt64(performanceCounter.NextValue()) / (1024 * 1024);
            }
        }
    }
}
