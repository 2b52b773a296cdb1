/*
 * Tests the library end to end against a loopback TCP listener that stands in for the robot, so
 * nothing needs a radio. The constructor starts the listener and points BLUETOOTH_DEVICES at it
 * and at a second port where nothing listens. Each test then runs discovery, opens a device by
 * name, and checks the bytes on both sides. Payloads that the library raises on its reader thread
 * are queued so that the test thread can wait for them with a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using PelneLio;
using PelneLio.Connections;
using PelneLio.DataTypes;
using Xunit;

namespace PelneLio.Tests
{
    /// <summary>
    /// A TcpListener on 127.0.0.1 plays the robot, and BLUETOOTH_DEVICES points the stand-in at it.
    /// The variable is process-wide, so every test that sets it stays in this one class, whose
    /// tests xunit runs one after another.
    /// </summary>
    public class PelneLioiceTests : IDisposable
    {
        /// <summary>
        /// Bounds every wait, so a stuck reader fails the test instead of hanging it, and doubles
        /// as the robot stream's read timeout.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Port 0 lets the OS choose a free port, which the constructor reads back from
        /// LocalEndpoint.
        /// </summary>
        private readonly TcpListener _robotListener = new TcpListener(IPAddress.Loopback, 0);
        private readonly PelneLioice _pelneLioice = new PelneLioice(ConnectionTypeEnum.Bluetooth);
        /// <summary>
        /// IsInfoPack fires on the library's reader thread, and this queue hands each payload to
        /// the test thread.
        /// </summary>
        private readonly BlockingCollection<string> _infoPacks = new BlockingCollection<string>();

        public PelneLioiceTests()
        {
            _robotListener.Start();
            // "Gone" names a port that was free a moment ago and now has no listener, so
            // connecting to it is refused.
            Environment.SetEnvironmentVariable("BLUETOOTH_DEVICES", $"Robot=127.0.0.1:{((IPEndPoint)_robotListener.LocalEndpoint).Port};Gone=127.0.0.1:{FreePort()}");
            _pelneLioice.IsInfoPack += (sender, infoPack) => _infoPacks.Add(infoPack.Info);
        }

        public void Dispose()
        {
            // Also runs after tests that never opened a connection, where CloseConnection just
            // returns false.
            _pelneLioice.CloseConnection();
            _robotListener.Stop();
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private NetworkStream OpenRobot()
        {
            _pelneLioice.GetConnectionsVariants();
            Assert.True(_pelneLioice.OpenConnection(new ConnectionInfo() { Info = "Robot" }));
            NetworkStream robot = _robotListener.AcceptTcpClient().GetStream();
            robot.ReadTimeout = (int)Timeout.TotalMilliseconds;
            return robot;
        }

        [Fact]
        public void DiscoveryListsTheConfiguredDevices()
        {
            var devices = _pelneLioice.GetConnectionsVariants();

            Assert.Equal(new[] { "Robot", "Gone" }, devices.Select(d => d.Info));
            Assert.All(devices, d => Assert.Equal(ConnectionTypeEnum.Bluetooth, d.Type));
        }

        [Fact]
        public void OpenSucceedsOnlyForAListedDeviceThatListens()
        {
            // Before discovery even a listed name fails, which is why OpenRobot runs discovery
            // first.
            Assert.False(_pelneLioice.OpenConnection(new ConnectionInfo() { Info = "Robot" }));
            _pelneLioice.GetConnectionsVariants();
            Assert.False(_pelneLioice.OpenConnection(new ConnectionInfo() { Info = "Nobody" }));
            Assert.False(_pelneLioice.OpenConnection(new ConnectionInfo() { Info = "Gone" }));
            Assert.True(_pelneLioice.OpenConnection(new ConnectionInfo() { Info = "Robot" }));
        }

        [Fact]
        public void WrittenBytesReachTheRobot()
        {
            NetworkStream robot = OpenRobot();

            _pelneLioice.Write(new byte[] { 0x01, 0x0A, 0xFF });

            byte[] received = new byte[3];
            robot.ReadExactly(received);
            Assert.Equal(new byte[] { 0x01, 0x0A, 0xFF }, received);
        }

        [Fact]
        public void FramesFromTheRobotComeOutInOrderAfterNoiseAndABrokenHeader()
        {
            NetworkStream robot = OpenRobot();

            // The writes split the stream at arbitrary points, and the expected result says only
            // the two complete frames yield payloads, while the leading noise and the header with
            // one wrong byte yield none.
            robot.Write(new byte[] { 0x01, 0x02, 0x55, 0x00, 0xAB, 0x00, 0x03, 0x55, 0x00 });
            robot.Write(new byte[] { 0xAA, 0x00, 0x03, 0x01, 0x0A });
            robot.Write(new byte[] { 0xFF, 0x55, 0x00, 0xAA, 0x00, 0x02, 0x55, 0x10 });

            Assert.True(_infoPacks.TryTake(out string first, Timeout));
            Assert.True(_infoPacks.TryTake(out string second, Timeout));
            Assert.Equal(new[] { "01 0A FF", "55 10" }, new[] { first, second });
            // Half a second with no third payload shows that nothing is raised from the noise.
            Assert.False(_infoPacks.TryTake(out _, TimeSpan.FromMilliseconds(500)));

            // When the robot closes its end, the reader thread ends instead of spinning on empty reads.
            robot.Close();
            // Reaches the private fields _connection and _readingThread by name, so renaming
            // either breaks this test.
            object connection = typeof(PelneLioice).GetField("_connection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_pelneLioice);
            Thread readingThread = (Thread)connection.GetType().GetField("_readingThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(connection);
            Assert.True(readingThread.Join(Timeout));
        }

        [Fact]
        public void CloseEndsAnOpenConnectionAndRefusesOneNeverOpened()
        {
            Assert.False(_pelneLioice.CloseConnection());
            NetworkStream robot = OpenRobot();

            Assert.True(_pelneLioice.CloseConnection());

            // The robot sees the link end; the test run goes on only if the reader thread ended quietly.
            Assert.Equal(0, robot.Read(new byte[1]));
        }
    }
}
