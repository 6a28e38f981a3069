/*
 * Exercises the process entry points against real sh and sleep processes. It covers listing and
 * describing, an error for an unknown ID, existence before and after exit, killing a tree, listing
 * children, CPU share and priority. Each call returns a result handle that Helpers.Read checks for
 * success, reads with the given getter and deletes. StartShell polls the comma-separated children
 * list until a shell has as many children as the test needs.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json.Linq;
using RalreNex.Daemon.Windows.Bridge.Result;
using Xunit;

// The tests start and measure real processes, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalreNex.Daemon.Windows.Bridge.Tests
{
    public class ProcessTests
    {
        /// <summary>
        /// A shell running the script, and the IDs of its children once that many are running.
        /// </summary>
        private static System.Diagnostics.Process StartShell(string script, int count, out string[] children)
        {
            // The script is wrapped in double quotes as one -c argument, so it must contain no
            // double quotes of its own.
            System.Diagnostics.Process shell = System.Diagnostics.Process.Start("sh", "-c \"" + script + "\"");
            string[] ids = null;

            // Children come as one comma-separated string; empty entries are dropped so that no
            // children gives length 0. The poll repeats until exactly count IDs are listed.
            Helpers.WaitUntil(() => (ids = Helpers.Read(Process.DLLInterface.GetProcessChildren(shell.Id), DLLInterface.GetResultValueAsString).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)).Length == count);
            children = ids;

            return shell;
        }

        [Fact]
        public void ListsAndDescribesAProcess()
        {
            using (System.Diagnostics.Process sleep = System.Diagnostics.Process.Start("sleep", "30"))
            {
                // A process that ends while the list is read makes it an error, and orphans left by
                // other tests end here only once init reaps them.
                ulong handle = 0;
                // Each try makes a fresh handle, and the loop stops at the first one without
                // error, which Read below releases.
                Helpers.WaitUntil(() => !DLLInterface.ResultIsError(handle = Process.DLLInterface.GetAllProcesses()));
                JArray all = JArray.Parse(Helpers.Read(handle, DLLInterface.GetResultValueAsJson));
                JObject one = JObject.Parse(Helpers.Read(Process.DLLInterface.GetProcess(sleep.Id), DLLInterface.GetResultValueAsJson));
                // The sleep is killed before the asserts so a failing assert does not leave it
                // running for thirty seconds.
                sleep.Kill();

                // name is the bare program name, while fileName is the full path, which is checked
                // only by its ending.
                Assert.Contains(all, process => (int)process["id"] == sleep.Id && (string)process["name"] == "sleep");
                Assert.Equal(sleep.Id, (int)one["id"]);
                Assert.Equal("sleep", (string)one["name"]);
                Assert.EndsWith("/sleep", (string)one["fileName"]);
                // Only the arguments after the program are listed, here the single 30.
                Assert.Equal(new[] { "30" }, one["arguments"].ToObject<string[]>());
            }
        }

        [Fact]
        public void UnknownProcessGivesAnErrorResult()
        {
            // int.MaxValue is above any process ID Linux hands out, so the lookup fails and the
            // message must name the ID.
            ulong handle = Process.DLLInterface.GetProcess(int.MaxValue);

            Assert.True(DLLInterface.ResultIsError(handle));
            Assert.Contains(int.MaxValue.ToString(), DLLInterface.GetResultErrorMessage(handle));
            // Helpers.Read is not used because it asserts success; the error result still has to
            // be deleted.
            DLLInterface.DeleteResult(handle);
        }

        [Fact]
        public void ExistsAndHasExitedFollowTheProcess()
        {
            System.Diagnostics.Process sleep = System.Diagnostics.Process.Start("sleep", "30");

            Assert.True(Helpers.Read(Process.DLLInterface.ProcessExists(sleep.Id), DLLInterface.GetResultValueAsBoolean));
            Assert.False(Helpers.Read(Process.DLLInterface.ProcessHasExited(sleep.Id), DLLInterface.GetResultValueAsBoolean));

            sleep.Kill();
            // Once WaitForExit returns the sleep has been reaped, so it no longer exists and
            // counts as exited.
            sleep.WaitForExit();

            Assert.False(Helpers.Read(Process.DLLInterface.ProcessExists(sleep.Id), DLLInterface.GetResultValueAsBoolean));
            Assert.True(Helpers.Read(Process.DLLInterface.ProcessHasExited(sleep.Id), DLLInterface.GetResultValueAsBoolean));
        }

        [Fact]
        public void KillProcessEndsItsChildrenToo()
        {
            string[] children;
            System.Diagnostics.Process shell = StartShell("sleep 30 & sleep 30; wait", 2, out children);

            // ResultIsError serves as the getter only so that Read asserts success and deletes the
            // handle; the returned bool is discarded.
            Helpers.Read(Process.DLLInterface.KillProcess(shell.Id), DLLInterface.ResultIsError);

            Assert.True(shell.WaitForExit(5000));
            // Killing just the shell would leave both sleeps running, so the test waits until
            // neither child is alive.
            Helpers.WaitUntil(() => !children.Any(child => Helpers.IsRunning(int.Parse(child))));
        }

        [Fact]
        public void ChildrenAreTheProcessesItStarted()
        {
            string[] children;
            System.Diagnostics.Process shell = StartShell("sleep 30 & sleep 30; wait", 2, out children);

            foreach (string child in children)
            {
                string json = Helpers.Read(Process.DLLInterface.GetProcess(int.Parse(child)), DLLInterface.GetResultValueAsJson);
                Assert.Equal("sleep", (string)JObject.Parse(json)["name"]);
                // A sleep starts nothing, so its children list is the empty string.
                Assert.Equal("", Helpers.Read(Process.DLLInterface.GetProcessChildren(int.Parse(child)), DLLInterface.GetResultValueAsString));
            }

            // The shell and its sleeps are killed so they do not outlive the test.
            Helpers.Read(Process.DLLInterface.KillProcess(shell.Id), DLLInterface.ResultIsError);
        }

        [Fact]
        public void BusyProcessHasACpuShare()
        {
            // Mono reads no CPU time for its own children, so the busy loop runs in a grandchild.
            string[] busy;
            System.Diagnostics.Process shell = StartShell("while :; do :; done & wait", 1, out busy);

            // One reading is taken as soon as the loop is listed; killing the shell afterwards
            // ends the loop too. On a 4-processor machine a busy core shows about 25, and the
            // reading must exceed 12.5.
            double cpu = Helpers.Read(Process.DLLInterface.GetProcessResourceUsageCpuPercentage(int.Parse(busy[0])), DLLInterface.GetResultValueAsDouble);
            Helpers.Read(Process.DLLInterface.KillProcess(shell.Id), DLLInterface.ResultIsError);

            // One busy core is 100 / ProcessorCount of the machine; half of that is clearly busy.
            Assert.True(cpu > 50.0 / Environment.ProcessorCount, "CPU share " + cpu);
        }

        [Fact]
        public void PriorityIsSetAndReadAsItsNumber()
        {
            using (System.Diagnostics.Process sleep = System.Diagnostics.Process.Start("sleep", "30"))
            {
                // Priority classes are passed in and read back as their ProcessPriorityClass
                // numbers.
                Helpers.Read(Process.DLLInterface.SetProcessPriority(sleep.Id, (int)ProcessPriorityClass.BelowNormal), DLLInterface.ResultIsError);
                int set = Helpers.Read(Process.DLLInterface.getProcessPriority(sleep.Id), DLLInterface.GetResultValueAsInteger);

                // A number that is no priority class sets Normal.
                Helpers.Read(Process.DLLInterface.SetProcessPriority(sleep.Id, 12345), DLLInterface.ResultIsError);
                int unknown = Helpers.Read(Process.DLLInterface.getProcessPriority(sleep.Id), DLLInterface.GetResultValueAsInteger);
                // Both readings are taken before the kill, and the asserts come after it, so a
                // failure leaves no sleep behind.
                sleep.Kill();

                Assert.Equal((int)ProcessPriorityClass.BelowNormal, set);
                Assert.Equal((int)ProcessPriorityClass.Normal, unknown);
            }
        }
    }
}
