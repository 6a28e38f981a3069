/*
 * Checks elevation and processor masks. Elevation must be reported exactly when running as root,
 * and the mask of the processors got for 0 and 1 must be 3, with bits 0 and 1 set (1 + 2).
 */
using System;
using RalreNex.Daemon.Windows.Bridge.Hardware.Processor;
using RalreNex.Daemon.Windows.Bridge.Result;
using Xunit;

namespace RalreNex.Daemon.Windows.Bridge.Tests
{
    public class MachineTests
    {
        [Fact]
        public void ElevatedExactlyAsRoot()
        {
            bool elevated = Helpers.Read(Runtime.DLLInterface.IsRunningWithElevatedPermissions(), DLLInterface.GetResultValueAsBoolean);

            Assert.Equal(Environment.UserName == "root", elevated);
        }

        [Fact]
        public void MaskHasABitForEachProcessor()
        {
            Assert.Equal(3L, Processors.ToMask(new[] { Processors.Get(0), Processors.Get(1) }));
        }
    }
}
