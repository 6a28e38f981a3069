/*
 * Runs real child processes through the child-process registry and checks what can be seen of
 * them. That covers the working folder, input, output split by stream, exit code and exit
 * callback. It also covers adding output callbacks while output is streaming, killing a whole
 * process tree, and registry lookup until deletion. Every child comes from ChildProcesses.Create,
 * and in the first test its folder and callbacks are set before Spawn.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RalreNex.Daemon.Windows.Bridge.Process.ChildProcess;
using RalreNex.Daemon.Windows.Bridge.Process.ChildProcess.io;
using Xunit;

namespace RalreNex.Daemon.Windows.Bridge.Tests
{
    public class ChildProcessTests
    {
        [Fact]
        public void SpawnRunsInItsFolderWithInputOutputAndExitCode()
        {
            ChildProcess child = ChildProcesses.Create();
            List<OutputItem> received = new List<OutputItem>();
            bool exited = false;
            child.SetWorkingDirectory("/");
            // Items are added under a lock, so callbacks that run at the same time cannot corrupt
            // the list.
            child.GetIo().onOutput(item => { lock (received) { received.Add(item); } });
            child.OnExit(() => exited = true);

            // pwd prints the folder set above, "/"; warning goes to standard error; read blocks
            // until the input sent below arrives, then got input is printed and the shell exits
            // with 3.
            child.Spawn("sh", "-c \"pwd; echo warning >&2; read line; echo got $line; exit 3\"");
            child.GetIo().sendInput("input");
            child.WaitForExit();

            Assert.True(exited);
            Assert.True(child.HasExited());
            Assert.Equal(3, child.GetExitCode());
            Assert.Equal(new[] { "/", "got input" }, received.Where(item => !item.IsError()).Select(item => item.GetText()));
            Assert.Equal(new[] { "warning" }, received.Where(item => item.IsError()).Select(item => item.GetText()));
            // getOutput keeps the items of both streams, so its count equals everything the
            // callback received.
            Assert.Equal(received.Count, child.GetIo().getOutput().Count);
        }

        [Fact]
        public void OutputCallbacksCanBeAddedWhileTheChildWrites()
        {
            ChildProcess child = ChildProcesses.Create();
            child.Spawn("seq", "1 100000");

            // seq writes 100000 lines, one item each, while twenty callbacks are added five
            // milliseconds apart, so registration overlaps the output.
            for (int i = 0; i < 20; i++)
            {
                child.GetIo().onOutput(item => { });
                Thread.Sleep(5);
            }

            // A reader that fails stops draining the pipe, so the child would never exit.
            Helpers.WaitUntil(child.HasExited);

            Assert.Equal(100000, child.GetIo().getOutput().Count);
        }

        [Fact]
        public void KillEndsTheChildAndItsChildren()
        {
            ChildProcess child = ChildProcesses.Create();
            child.Spawn("sh", "-c \"sleep 30 & sleep 30; wait\"");
            List<int> children = null;
            // The two sleeps are polled until both are listed, and their IDs are kept so they can
            // still be checked after the shell is gone.
            Helpers.WaitUntil(() => (children = child.GetChildren().Select(process => process.GetId()).ToList()).Count == 2);

            child.Kill();
            child.WaitForExit();

            // Ending only the shell would leave both sleeps running for thirty seconds, so this
            // waits until neither is alive.
            Helpers.WaitUntil(() => !children.Any(Helpers.IsRunning));
        }

        [Fact]
        public void RegistryFindsSpawnedChildrenUntilDeleted()
        {
            ChildProcess child = ChildProcesses.Create();
            child.Spawn("true", "");

            // Get returns the very object Create made, found by the ID it has once spawned.
            Assert.Same(child, ChildProcesses.Get(child.GetId()));
            Assert.True(ChildProcesses.Exists(child.GetId()));

            child.Delete();

            Assert.False(ChildProcesses.Exists(child.GetId()));
            Assert.Null(ChildProcesses.Get(child.GetId()));
        }
    }
}
