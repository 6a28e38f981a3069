/*
 * Keeps a static registry of ChildProcess objects: Create adds a new one, and Get or Exists finds
 * one by ID.
 */
using System.Collections.Generic;

namespace RalreNex.Daemon.Windows.Bridge.Process.ChildProcess
{
    public static class ChildProcesses
    {

        private static readonly List<ChildProcess> processes = new List<ChildProcess>();

        public static List<ChildProcess> GetAll()
        {
            return processes;
        }

        /// <summary>
        /// An unspawned process still has ID 0, so Get(0) can return one; with duplicate IDs, Find
        /// returns the one added first.
        /// </summary>
        public static ChildProcess Get(int id)
        {
            return processes.Find(childProcess => childProcess.GetId() == id);
        }

        public static bool Exists(int id)
        {
            return processes.Find(childProcess => childProcess.GetId() == id) != null;
        }

        public static ChildProcess Create()
        {
            ChildProcess childProcess = new ChildProcess();

            processes.Add(childProcess);

            return childProcess;
        }
    }
}
