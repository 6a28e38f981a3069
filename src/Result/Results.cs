using System.Collections.Concurrent;
using System.Threading;

namespace RalreNex.Daemon.Windows.Bridge.Result
{
    /// <summary>
    /// The registry of live results by index; entry points on several threads create results at once.
    /// </summary>
    public static class Results
    {
        private static readonly ConcurrentDictionary<ulong, Result> results = new ConcurrentDictionary<ulong, Result>();
        private static long lastIndex;

        public static Result Create()
        {
            Result result = new Result((ulong)Interlocked.Increment(ref lastIndex));

            results[result.GetIndex()] = result;

            return result;
        }

        /// <summary>
        /// Returns null for an unknown or deleted index.
        /// </summary>
        public static Result Get(ulong index)
        {
            Result result;

            results.TryGetValue(index, out result);

            return result;
        }

        public static void Remove(ulong index)
        {
            Result result;

            results.TryRemove(index, out result);
        }
    }
}
