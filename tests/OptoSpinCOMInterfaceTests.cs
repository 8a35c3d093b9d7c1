/*
 * Tests the OptoSpinCOMInterface singleton against a Python stub of the device. The stub runs once
 * for the whole test class through a class fixture. Parallel runs are turned off because every
 * test shares the one Instance and its port.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyneFen.Tests
{
    /// <summary>
    /// Starts stubs/optospin.py, the stand-in for the device, and ends it after the tests.
    /// </summary>
    public sealed class OptoSpinStub : IDisposable
    {
        private Process stub;
        public string PortName { get; private set; }

        public OptoSpinStub()
        {
            // The script must sit beside the test assembly. UseShellExecute must be false for
            // standard output to be redirected.
            stub = Process.Start(new ProcessStartInfo("python3", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "optospin.py"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the stub prints its first line, which must be the port name.
            PortName = stub.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // The port is closed before the stub is killed, so the singleton is not left holding a
            // port to a process that has ended.
            OptoSpinCOMInterface.Instance.ClosePort();
            stub.Kill();
            stub.Dispose();
        }
    }

    public class OptoSpinCOMInterfaceTests : IClassFixture<OptoSpinStub>
    {
        private OptoSpinStub device;
        /// <summary>
        /// Test order is not fixed and an earlier test may have closed the port, so each test opens
        /// the port itself.
        /// </summary>
        private OptoSpinCOMInterface COM = OptoSpinCOMInterface.Instance;

        public OptoSpinCOMInterfaceTests(OptoSpinStub device)
        {
            this.device = device;
        }

        [Fact]
        public void ConnectReadsVersionAndDisconnectClosesPort()
        {
            Assert.True(COM.TryOpenPort(device.PortName), COM.GetLastError());
            Assert.True(COM.IsPortOpen);
            Assert.Equal(1, COM.OptoSpin_Major_Version);
            Assert.Equal(5, COM.OptoSpin_Minor_Version);

            COM.ClosePort();
            Assert.False(COM.IsPortOpen);
            byte[] resp;
            // Sending on a closed port returns false with a message and throws nothing.
            Assert.False(COM.TrySendCommandAndGetResponse("00 40", out resp));
            Assert.Equal("Port is not open", COM.GetLastError());
        }

        [Fact]
        public void SendCommandReadsReply()
        {
            Assert.True(COM.TryOpenPort(device.PortName), COM.GetLastError());
            byte[] resp;

            Assert.True(COM.TrySendCommandAndGetResponse("00 40", out resp));
            // The last two bytes, 01 05, match the version 1.5 read on connect.
            Assert.Equal(new byte[] { 0xFF, 0x02, 0x01, 0x05 }, resp);

            // Any other first byte than FF is an error code; its newline is read and dropped.
            Assert.True(COM.TrySendCommandAndGetResponse("00 41", out resp));
            Assert.Equal(new byte[] { 0x01 }, resp);

            Assert.True(COM.TrySendCommandAndGetResponse("00 00", out resp));
            // This command succeeds but returns no data, so resp is null.
            Assert.Null(resp);

            // Text that is not hex fails before anything is sent.
            Assert.False(COM.TrySendCommandAndGetResponse("zz", out resp));
            Assert.Null(resp);
            Assert.Equal("Invalid COM Command", COM.GetLastError());
        }

        [Fact]
        public void OpenPortFailsWithoutADevice()
        {
            Assert.False(COM.TryOpenPort(""));
            Assert.Equal("No port name specified!", COM.GetLastError());

            // Clearing first means the NotEqual check below proves the bad-port failure set a
            // message of its own.
            COM.ClearErrorString();
            Assert.False(COM.TryOpenPort("/dev/no-such-port"));
            Assert.False(COM.IsPortOpen);
            Assert.NotEqual("", COM.GetLastError());
        }
    }
}
