/*
 * Drives a debug session over loopback TCP between a DebugController and the process-wide
 * DebugWorker server. Each test starts the server on a port found free just before, then attaches
 * the controller with a breakpoint at instruction i2 of process p1. It runs a simulated generated
 * process on a background thread, and the controller's instruction event records the stop location
 * in current and signals stopped. Exceptions on that thread are kept in failure and checked at the
 * end, because an assertion cannot observe them there. Dispose tears down both the controller and
 * the worker, so the next test can start a server again.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Debugging;
using Xunit;

namespace Debugging.Tests
{
    // DebugServer is one per process, so these run one after another in one class.
    public class DebugSessionTests : IDisposable
    {
        /// <summary>
        /// Upper bound for every wait in the class; Until polls every 50 ms until it runs out.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        /// <summary>
        /// The operating system handed this port out for loopback and it was released again, so the
        /// server can bind it.
        /// </summary>
        readonly int port = FreePort();
        readonly DebugController controller = new DebugController();
        /// <summary>
        /// AutoReset: each Set releases a single WaitOne, so every stop at the breakpoint is waited
        /// for once.
        /// </summary>
        readonly AutoResetEvent stopped = new AutoResetEvent(false);
        Instruction current;
        Exception failure;

        public DebugSessionTests()
        {
            // current is written before Set, so the test thread reads the stop location only after
            // WaitOne has returned.
            controller.CurrentInstructionCommandReceived += (s, e) => { current = e.CurrentInstruction; stopped.Set(); };
        }

        public void Dispose()
        {
            controller.Dispose();
            DebugWorker.Current.Dispose();
        }

        static int FreePort()
        {
            // Port 0 makes the operating system choose an unused port; the port is read back and
            // the listener stopped to free it for the server.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static bool Until(Func<bool> condition)
        {
            var end = DateTime.Now + Wait;
            while (!condition() && DateTime.Now < end) Thread.Sleep(50);
            // The condition is checked once more after the deadline, so one that became true at
            // the last moment still passes.
            return condition();
        }

        // A generated process: two variables, then instructions i1 and i2 (the breakpoint); what it
        // throws is kept in failure.
        Thread RunProcess()
        {
            var thread = new Thread(() =>
            {
                try
                {
                    var worker = DebugWorker.Current;
                    worker.BeginProcess();
                    worker.SetVariableValue("count", 3);
                    worker.SetVariableValue("note", "rush order #5");
                    worker.SetVariableValue("weight", 2.5f);
                    // i1 has no breakpoint and runs straight through; i2 matches the attached
                    // breakpoint, and the tests expect the thread to block there until Continue or
                    // detach.
                    worker.BeginInstruction("p1", "i1");
                    worker.BeginInstruction("p1", "i2");
                    worker.EndProcess();
                }
                catch (Exception e) { failure = e; }
            }) { IsBackground = true };
            thread.Start();
            return thread;
        }

        /// <summary>
        /// The breakpoint list holds only p1/i2; the result tells whether the controller connected.
        /// </summary>
        bool Attach() => controller.AttachToDebugWorker("127.0.0.1", port, new[] { new Instruction("p1", "i2") });

        [Fact]
        public void ClientAttachesStopsAtBreakpointContinuesAndDetaches()
        {
            DebugWorker.InitializeServer(port, "runtime-1");
            Assert.True(Attach());
            Assert.Equal("runtime-1", controller.ServerRuntimeChecksum);
            // The server registers the client asynchronously, hence the polling.
            Assert.True(Until(() => DebugWorker.Current.ClientAttached));

            var process = RunProcess();
            Assert.True(stopped.WaitOne(Wait));
            Assert.Equal(new Instruction("p1", "i2"), current);
            // The process thread is still held at the breakpoint 300 ms later.
            Assert.False(process.Join(300));

            Variable[] variables = null;
            // The callback fills variables; the assertions below rely on it having run by the time
            // the call returns.
            controller.GetAvailableVariables(v => variables = v.ToArray(), true);
            Assert.Equal(3, Convert.ToInt32(variables.Single(v => v.Name == "count").Value));
            Assert.Equal("rush order #5", variables.Single(v => v.Name == "note").Value);
            Assert.Equal(2.5m, Convert.ToDecimal(variables.Single(v => v.Name == "weight").Value));

            controller.Continue();
            Assert.True(process.Join(Wait));

            // A second run stops at i2 again; detaching while it is stopped must release it, which
            // the Join below checks.
            process = RunProcess();
            Assert.True(stopped.WaitOne(Wait));
            controller.Detach();
            Assert.False(controller.IsAttachedToWorker);
            Assert.True(Until(() => !DebugWorker.Current.ClientAttached));
            Assert.True(process.Join(Wait));
            Assert.Null(failure);
        }

        [Fact]
        public void DroppedClientReturnsServerToDetachedAndResumesRuntime()
        {
            DebugWorker.InitializeServer(port, "runtime-1");
            Assert.True(Attach());
            var process = RunProcess();
            Assert.True(stopped.WaitOne(Wait));

            // Disposing drops the connection without a detach; the server must notice, return to
            // detached and let the held process finish.
            controller.Dispose();

            Assert.True(Until(() => !DebugWorker.Current.ClientAttached));
            Assert.True(process.Join(Wait));
            Assert.Null(failure);
        }

        [Fact]
        public void VariableSetInsideABlockIsGoneAfterTheBlockEnds()
        {
            DebugWorker.InitializeServer(port, "runtime-1");
            Assert.True(Attach());
            var process = new Thread(() =>
            {
                var worker = DebugWorker.Current;
                worker.BeginProcess();
                worker.SetVariableValue("count", 3);
                // count, set before the block and reassigned inside it, stays with value 4; line,
                // first set inside the block, is gone after EndBlockScope.
                worker.BeginBlockScope();
                worker.SetVariableValue("line", 1);
                worker.SetVariableValue("count", 4);
                worker.EndBlockScope();
                worker.BeginInstruction("p1", "i2");
                worker.EndProcess();
            }) { IsBackground = true };
            process.Start();
            Assert.True(stopped.WaitOne(Wait));

            Variable[] variables = null;
            controller.GetAvailableVariables(v => variables = v.ToArray(), true);
            Assert.Equal(new[] { "count" }, variables.Select(v => v.Name));
            Assert.Equal(4, Convert.ToInt32(variables[0].Value));

            controller.Continue();
            Assert.True(process.Join(Wait));
        }

        [Fact]
        public void CommandWithMissingPartsEndsOnlyItsConnection()
        {
            DebugWorker.InitializeServer(port, "runtime-1");
            using (var peer = new TcpClient("127.0.0.1", port))
            {
                var stream = peer.GetStream();
                // An AttachCommand with only a name and an id. The frame is a 4-byte length in the
                // machine's byte order, one zero byte, then the UTF-8 text.
                var frame = Encoding.UTF8.GetBytes("<Command Name=\"AttachCommand\" Id=\"1\" />");
                stream.Write(BitConverter.GetBytes(frame.Length), 0, 4);
                stream.WriteByte(0);
                stream.Write(frame, 0, frame.Length);
                stream.ReadTimeout = (int)Wait.TotalMilliseconds;
                // Read returning 0 means the server closed this connection; the Attach afterwards
                // shows the server still accepts other clients.
                Assert.Equal(0, stream.Read(new byte[64], 0, 64));
            }

            Assert.True(Attach());
        }

        [Fact]
        public void SecondServerOnTakenPortAsksOldOneToShutDown()
        {
            // A second AppDomain has its own DebugWorker.Current and acts as an older app that
            // already holds the port.
            var old = AppDomain.CreateDomain("old app", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                old.SetData("port", port);
                // DoCallBack takes a method without arguments, so the port travels through the
                // domain's data slot.
                old.DoCallBack(StartOldServer);

                // Started on the taken port with a different checksum; reading runtime-2 back
                // after attaching shows the new server owns the port.
                DebugWorker.InitializeServer(port, "runtime-2");

                Assert.True(Attach());
                Assert.Equal("runtime-2", controller.ServerRuntimeChecksum);
            }
            finally
            {
                // Unloaded in finally, so the old server goes away even when an assertion fails.
                AppDomain.Unload(old);
            }
        }

        static void StartOldServer()
        {
            DebugWorker.InitializeServer((int)AppDomain.CurrentDomain.GetData("port"), "runtime-1");
        }
    }
}
