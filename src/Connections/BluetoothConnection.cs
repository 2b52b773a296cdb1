using System;
using System.Collections.Generic;
using System.Linq;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using PelneLio.DataTypes;
using System.Net.Sockets;
using System.Threading;

namespace PelneLio.Connections
{
    class BluetoothConnection : IConection
    {
        private BluetoothClient _bluetoothClient;
        private BluetoothDeviceInfo[] _devInfos;
        private readonly int _inputBufferLength = 1024;
        private bool _reading;
        private Thread _readingThread;
        private string _pinCode = "1234";
        private NetworkStream _stream;
        

        public BluetoothConnection()
        {
            _bluetoothClient = new BluetoothClient();


        }
        public List<ConnectionInfo> GetConnectionInfos()
        {
            List<ConnectionInfo> connectionInfos = new List<ConnectionInfo>();
            // Discovery runs synchronously and returns at most 10 devices. The result is cached in
            // _devInfos, and Open looks devices up by name in that cache, so this must run before
            // Open.
            _devInfos = _bluetoothClient.DiscoverDevices(10);
            foreach(var devInfo in _devInfos)
            {
                connectionInfos.Add(new ConnectionInfo() { Info = devInfo.DeviceName, Type = ConnectionTypeEnum.Bluetooth });
            }
            return connectionInfos;
        }

        public bool Open(ConnectionInfo info)
        {
            bool connected = false;
            try
            {
                // An earlier connection is closed first, so that its reader thread ends.
                Close();
                _bluetoothClient = new BluetoothClient();
                // The device is matched by display name, and the first match wins. If no
                // discovered device has that name, First throws, and the catch below turns that
                // into a false return.
                _bluetoothClient.SetPin(_devInfos.Where(c => c.DeviceName == info.Info).First().DeviceAddress, _pinCode);

                // This endpoint uses the serial-port profile on channel 1.
                BluetoothEndPoint bep = new BluetoothEndPoint(_devInfos.Where(c => c.DeviceName == info.Info).First().DeviceAddress, BluetoothService.SerialPort,1);

                _bluetoothClient.Connect(bep);
                _stream = _bluetoothClient.GetStream();
                _reading = true;
                // The reader thread starts only after the stream exists. It keeps running until
                // the device closes its end, or Close clears _reading and closing the stream ends
                // the blocked Read.
                _readingThread = new Thread(Reading);
                _readingThread.Start();
                connected = true;
            }
            catch (Exception ex)
            {
                // _stream may still hold a stream from an earlier connection if this attempt fails
                // before GetStream.
                if (_stream != null)
                {
                    _stream.Close();
                }
                _bluetoothClient.Close();
            }
            return connected;
        }

        public void Write(byte[] message)
        {
            try
            {
                // Writes before Open, or after the stream stops accepting writes, are silently
                // dropped.
                if (_stream != null && _stream.CanWrite)
                {
                    _stream.Write(message, 0, message.Length);
                }
            }
            catch (Exception ex)
            {
              
            }
        }
        /// <summary>
        /// This returns true only if both the stream and the client closed without an exception. If
        /// Open never succeeded, _stream is null and the result is false.
        /// </summary>
        public bool Close()
        {
            bool isClosed = false;
            try
            {
                // Clearing the flag first lets the reader loop exit once closing the stream
                // makes its pending Read throw.
                _reading = false;
                _stream.Close();
                _bluetoothClient.Close();
                isClosed = true;
            }
            catch (Exception ex)
            {
               
            }
            return isClosed;
        }

        #region IConection Members


        private event DataIncome HasDataEvent;
        public event DataIncome HasData
        {
            add { HasDataEvent += value; }
            remove { HasDataEvent -= value; }
        }

        /// <summary>
        /// This runs on its own thread. Each chunk is copied into a new array sized to the bytes
        /// actually read (1 to 1024), so handlers never see stale buffer contents.
        /// </summary>
        public void Reading()
        {
            byte[] buffer = new byte[_inputBufferLength];
            int length=0;
            while (_reading)
            {
                if (_stream != null)
                {
                    // This call blocks until data arrives. Once Close closes the stream it throws,
                    // and the reader thread ends quietly.
                    try
                    {
                        length = _stream.Read(buffer, 0, buffer.Length);
                    }
                    catch (Exception ex)
                    {
                        break;
                    }
                    if (length > 0)
                    {
                        byte[] data = new byte[length];
                        Array.Copy(buffer, data, length);
                        // The event is raised on the reader thread, and there must be at least one
                        // subscriber.
                        HasDataEvent(data);
                    }
                    else
                    {
                        // Read returns 0 once the device closes its end: no more data will come.
                        break;
                    }
                }else
                {
                    break;
                }
            }
        }
        #endregion
    }
}
