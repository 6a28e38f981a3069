/*
 * Wraps one native thread of a process and applies the ideal processor, affinity mask and priority
 * directly to it. Instances come from ProcessThreads.getAll, so each one reflects the thread as it
 * was enumerated at that time.
 */
using RalreNex.Daemon.Windows.Bridge.Hardware.Processor;
using System.Diagnostics;

namespace RalreNex.Daemon.Windows.Bridge.Process.ProcessThread
{
    public class ProcessThread
    {
        private readonly Process process;
        private readonly System.Diagnostics.ProcessThread nativeThread;

        public ProcessThread(Process process, System.Diagnostics.ProcessThread nativeThread)
        {
            this.process = process;
            this.nativeThread = nativeThread;
        }

        public int GetId()
        {
            return nativeThread.Id;
        }

        /// <summary>
        /// processorNumber is a zero-based processor index; the system treats it as a scheduling
        /// hint, not a restriction.
        /// </summary>
        public void SetIdealProcessor(int processorNumber)
        {
            getNative().IdealProcessor = processorNumber;
        }

        public void SetProcessorAffinity(Processor[] processors)
        {
            SetProcessorAffinity(Processors.ToMask(processors));
        }

        public void SetProcessorAffinity(long mask)
        {
            // Bit i of the mask allows logical processor i, the same layout that Processors.ToMask
            // builds.
            getNative().ProcessorAffinity = (System.IntPtr)mask;
        }

        public ThreadPriorityLevel getPriority()
        {
            return getNative().PriorityLevel;
        }

        public void SetPriority(ThreadPriorityLevel priority)
        {
            getNative().PriorityLevel = priority;
        }

        private System.Diagnostics.ProcessThread getNative()
        {
            return nativeThread;
        }
    }
}
