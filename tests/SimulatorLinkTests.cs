/*
 * Checks MSFS's reconnect: with no aircraft file the link stays down, and a later retry connects
 * and fills MSFS.Data. The tests share the environment variable, the current folder, the console
 * and static data, so they run one at a time.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MSFS
{
    public class SimulatorLinkTests
    {
        [Fact]
        public void The_2_s_retry_connects_once_the_aircraft_file_is_there_and_a_frame_fills_Data()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Environment.SetEnvironmentVariable("SIMCONNECT_AIRCRAFT", file);
            // With a zero handle nothing posts messages, so the test calls ReceiveMessage itself.
            var msfs = new MSFS(IntPtr.Zero);
            bool raisedConnected = false;
            msfs.OnConnectionChange += () => raisedConnected |= msfs.connected;
            msfs.ReceiveMessage();
            Assert.False(msfs.connected);

            // The lowercase name checks that sim variable lookup ignores case.
            File.WriteAllLines(file, new[] { "Title=Cessna 172", "plane latitude=12.5", "PLANE LONGITUDE=-3.25", "NUMBER OF ENGINES=1" });
            // Three seconds leaves room for the 2 s retry.
            Thread.Sleep(3000);
            msfs.ReceiveMessage();

            Assert.True(msfs.connected);
            Assert.True(raisedConnected);
            Assert.Equal("Cessna 172", MSFS.Data.plane);
            Assert.Equal(12.5, MSFS.Data.latitude);
            Assert.Equal(-3.25, MSFS.Data.longitude);
            Assert.Equal(1, MSFS.Data.enginesCount);
        }

        [Fact]
        public void With_a_window_the_retry_runs_on_the_window_s_thread()
        {
            // The file is never written, so the test expects a connection-change event from a
            // failed retry, raised on the thread that owns the form.
            Environment.SetEnvironmentVariable("SIMCONNECT_AIRCRAFT", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            using (var form = new Form())
            {
                var msfs = new MSFS(form.Handle);
                int thread = 0;
                msfs.OnConnectionChange += () => thread = Thread.CurrentThread.ManagedThreadId;
                Assert.True(Pilot.Pump(() => thread != 0, 3000));
                Assert.Equal(Thread.CurrentThread.ManagedThreadId, thread);
            }
        }
    }
}
