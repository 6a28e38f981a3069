/*
 * Lists the threads of one Process by reading its native thread collection on each call and
 * wrapping each thread.
 */
using System.Collections.Generic;

namespace RalreNex.Daemon.Windows.Bridge.Process.ProcessThread
{
    public class ProcessThreads
    {
        private readonly Process process;

        public ProcessThreads(Process process)
        {
            this.process = process;
        }

        /// <summary>
        /// Each call fetches the process again by ID and returns a fresh snapshot. Threads started
        /// later are absent, and the call throws if the process is gone.
        /// </summary>
        public List<ProcessThread> getAll()
        {
            List<ProcessThread> processThreads = new List<ProcessThread>();

            foreach (System.Diagnostics.ProcessThread processThread in process.GetNative().Threads)
            {
                processThreads.Add(new ProcessThread(process, processThread));
            }

            return processThreads;
        }

        /// <summary>
        /// Linear search over a new snapshot; returns null when no thread has the ID.
        /// </summary>
        public ProcessThread get(int id)
        {
            foreach (ProcessThread processThread in getAll())
            {
                if (processThread.GetId() == id)
                {
                    return processThread;
                }
            }

            return null;
        }
    }
}
