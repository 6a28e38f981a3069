/*
 * Collects the output of one spawned child process and writes to its input. listen starts one
 * thread per redirected stream. Each thread reads lines until end of stream, stores them in the
 * shared list and passes each line to the registered callbacks on that reader thread.
 * ChildProcess.Spawn calls listen after starting the process. Its exit thread calls
 * waitForEndOfStream before running exit callbacks, so output is recorded by then unless a reader
 * is still busy.
 */
using System.Collections.Generic;
using System.Threading;

namespace RalreNex.Daemon.Windows.Bridge.Process.ChildProcess.io
{
    public class Io
    {
        private readonly ChildProcess childProcess;

        /// <summary>
        /// Both reader threads add to this list, under a lock on it.
        /// </summary>
        private readonly List<OutputItem> output = new List<OutputItem>();

        /// <summary>
        /// onOutput replaces this list with a longer copy instead of adding to it, so the reader
        /// threads loop over a list that nobody changes.
        /// </summary>
        private volatile List<OnOutputCallbackDelegate> onOutputCallbacks = new List<OnOutputCallbackDelegate>();
        private readonly object onOutputLock = new object();

        private readonly List<Thread> listenerThreads = new List<Thread>();

        public Io(ChildProcess childProcess)
        {
            this.childProcess = childProcess;
        }

        public List<OutputItem> getOutput()
        {
            return this.output;
        }

        /// <summary>
        /// Both reader threads append at the same time, and List is not safe for concurrent writes,
        /// so the lock is needed.
        /// </summary>
        private void addOutput(OutputItem outputItem)
        {
            lock (output)
            {
                getOutput().Add(outputItem);
            }
        }

        /// <summary>
        /// A callback added while lines are arriving sees only lines read after the swap; earlier
        /// lines stay only in the output list.
        /// </summary>
        public void onOutput(OnOutputCallbackDelegate callbackDelegate)
        {
            lock (onOutputLock)
            {
                this.onOutputCallbacks = new List<OnOutputCallbackDelegate>(onOutputCallbacks) { callbackDelegate };
            }
        }

        /// <summary>
        /// Needs Spawn to have run, since it writes to the native process's redirected standard
        /// input; WriteLine appends a line break.
        /// </summary>
        public void sendInput(string input)
        {
            childProcess.GetNative().StandardInput.WriteLine(input);
        }

        public void listen()
        {
            this.listenerThreads.Add(new Thread(listenForStandardOutput));
            this.listenerThreads.Add(new Thread(listenForStandardErrorOutput));

            this.listenerThreads.ForEach(thread => thread.Start());
        }

        /// <summary>
        /// Joins each reader for at most 1000 ms, so this returns within about two seconds even if
        /// a stream stays open.
        /// </summary>
        public void waitForEndOfStream()
        {
            this.listenerThreads.ForEach(thread => thread.Join(1000));
        }

        private void listenForStandardOutput()
        {
            while (!childProcess.GetNative().StandardOutput.EndOfStream)
            {
                OutputItem outputItem = new OutputItem(childProcess.GetNative().StandardOutput.ReadLine());

                addOutput(outputItem);

                this.onOutputCallbacks
                    .ForEach(callback => callback.Invoke(outputItem));
            }
        }

        /// <summary>
        /// Unlike the standard output reader, this one passes true to OutputItem for each line.
        /// </summary>
        private void listenForStandardErrorOutput()
        {
            while (!childProcess.GetNative().StandardError.EndOfStream)
            {
                OutputItem outputItem = new OutputItem(childProcess.GetNative().StandardError.ReadLine(), true);

                addOutput(outputItem);

                this.onOutputCallbacks
                    .ForEach(callback => callback.Invoke(outputItem));
            }
        }

        public delegate void OnOutputCallbackDelegate(OutputItem outputItem);
    }
}
