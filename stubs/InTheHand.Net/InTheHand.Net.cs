// Stand-in for 32feet.NET (InTheHand.Net) and the Bluetooth radio: NuGet does not serve the version
// whose API BluetoothConnection calls, and these machines have no radio. It holds only the members
// BluetoothConnection calls. The devices in range are read from the environment variable
// BLUETOOTH_DEVICES, "name=host:port" pairs separated by ';', and a device is reached over TCP at
// its host and port: whatever listens there plays the robot.
using System;
using System.Linq;
using System.Net.Sockets;

namespace InTheHand.Net
{
    /// <summary>
    /// The device's host and TCP port.
    /// </summary>
    public class BluetoothAddress
    {
        public string Host { get; set; }
        public int Port { get; set; }
    }

    public class BluetoothEndPoint
    {
        public BluetoothAddress Address { get; }

        /// <summary>
        /// The service and channel are not used: the address alone says where the device listens.
        /// </summary>
        public BluetoothEndPoint(BluetoothAddress address, Guid service, int port)
        {
            Address = address;
        }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        // The serial-port profile.
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        public string DeviceName { get; set; }
        public BluetoothAddress DeviceAddress { get; set; }
    }

    public class BluetoothClient
    {
        private readonly TcpClient _tcpClient = new TcpClient();

        /// <summary>
        /// The first maxDevices devices of BLUETOOTH_DEVICES, in its order. Unset or empty means none.
        /// </summary>
        public BluetoothDeviceInfo[] DiscoverDevices(int maxDevices)
        {
            string devices = Environment.GetEnvironmentVariable("BLUETOOTH_DEVICES") ?? "";
            return devices.Split(';', StringSplitOptions.RemoveEmptyEntries).Take(maxDevices).Select(pair =>
            {
                string[] nameAndPlace = pair.Split('=', 2);
                int colon = nameAndPlace[1].LastIndexOf(':');
                return new BluetoothDeviceInfo()
                {
                    DeviceName = nameAndPlace[0],
                    DeviceAddress = new BluetoothAddress() { Host = nameAndPlace[1].Substring(0, colon), Port = int.Parse(nameAndPlace[1].Substring(colon + 1)) }
                };
            }).ToArray();
        }

        // There is no pairing on the stand-in.
        public void SetPin(BluetoothAddress device, string pin)
        {
        }

        /// <summary>
        /// This throws when nothing listens at the device's host and port.
        /// </summary>
        public void Connect(BluetoothEndPoint remoteEP)
        {
            _tcpClient.Connect(remoteEP.Address.Host, remoteEP.Address.Port);
        }

        public NetworkStream GetStream()
        {
            return _tcpClient.GetStream();
        }

        public void Close()
        {
            _tcpClient.Close();
        }
    }
}
