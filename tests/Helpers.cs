using System;
using System.IO;
using System.Threading;
using RalreNex.Daemon.Windows.Bridge.Result;
using Xunit;

namespace RalreNex.Daemon.Windows.Bridge.Tests
{
    public static class Helpers
    {
        /// <summary>
        /// Reads a result as the daemon does, requiring no error, and releases it.
        /// </summary>
        public static T Read<T>(ulong handle, Func<ulong, T> read)
        {
            Assert.False(DLLInterface.ResultIsError(handle), DLLInterface.GetResultErrorMessage(handle));
            T value = read(handle);
            DLLInterface.DeleteResult(handle);

            return value;
        }

        /// <summary>
        /// An orphan that has ended stays a zombie until init reaps it, so a zombie counts as ended.
        /// </summary>
        public static bool IsRunning(int id)
        {
            try
            {
                return !File.ReadAllText("/proc/" + id + "/stat").Contains(") Z ");
            }
            catch (IOException)
            {
                return false;
            }
        }

        public static void WaitUntil(Func<bool> condition)
        {
            bool met = condition();

            for (int i = 0; i < 200 && !met; i++)
            {
                Thread.Sleep(50);
                met = condition();
            }

            Assert.True(met);
        }
    }
}
