/*
 * Turns a transport's raw byte stream into framed packets. Received chunks are appended to a
 * shared buffer under a lock. A background thread wakes every 100 ms, looks for a 55 00 AA 00
 * header followed by a length byte and that many payload bytes, and reports each payload as hex
 * text through IsInfoPack. For Bluetooth, GetConnectionsVariants must run before OpenConnection,
 * because Open matches the name against the last discovery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelneLio.Connections;
using PelneLio.DataTypes;
using System.Threading;

namespace PelneLio
{
    public class PelneLioice
    {
        private readonly IConection _connection;
        public delegate void InfoDel(object sender, InfoPack infoPack);

        public DeviceCondition CurrentCondition
        {
            get { return _currentCondition; }
            set { _currentCondition = value; }
        }

        private DeviceCondition _currentCondition = new DeviceCondition();
        private readonly object _bufferLocker = new object();
        private readonly List<byte> _workBuffer = new List<byte>();
        private bool _searchering;
        private Thread _searchThread;

        public event InfoDel IsInfoPack;

        public PelneLioice(ConnectionTypeEnum connectionType)
        {
            // The search thread starts before the connection exists. It only touches _workBuffer,
            // so it can run with an empty buffer.
            // As a background thread it does not keep the process alive after Main returns.
            _searchThread = new Thread(BufferSearchering) { IsBackground = true };
            _searchering = true;
            _searchThread.Start();

            _connection = ConnectionBuilder.GetConnection(connectionType);
            _connection.HasData += _connection_HasData;
        }

        public void Write(byte[] message)
        {
            _connection.Write(message);
        }

        public List<ConnectionInfo> GetConnectionsVariants()
        {
            return _connection.GetConnectionInfos();
        }

        /// <summary>
        /// Runs on the transport's reader thread; the lock keeps appends from interleaving with the
        /// search thread's removals.
        /// </summary>
        void _connection_HasData(byte[] data)
        {
            lock (_bufferLocker)
            {
                _workBuffer.AddRange(data);
            }
        }

        /// <summary>
        /// For example, bytes 0x10 0xAB become "10-AB" and then "10 AB"; the handlers run on the
        /// search thread while the buffer lock is still held.
        /// </summary>
        private void PackageReader(List<byte> inputPack)
        {
            string info = BitConverter.ToString(inputPack.ToArray());
            info = info.Replace('-', ' ');
            IsInfoPack(this, new InfoPack() { Info = info });
        }
        /// <summary>
        /// Each pass handles at most one frame, so a backlog of several frames takes several passes
        /// to drain.
        /// </summary>
        private void BufferSearchering()
        {
            while (_searchering)
            {
                Thread.Sleep(100);
                lock (_bufferLocker)
                {
                    //55 00 AA 00 01 xx len all data =6
                    if (_workBuffer.Contains(0x55))
                    {
                        int startHeaderByte = _workBuffer.IndexOf(0x55, 0);
                        // Waits until the header, the length byte and one more byte after the
                        // first 0x55 have arrived.
                        if (_workBuffer.Count > startHeaderByte + 5)
                        {
                            if (_workBuffer[startHeaderByte + 1] == 0 && _workBuffer[startHeaderByte + 2] == 0xAA &&
                                _workBuffer[startHeaderByte + 3] == 0)
                            {
                                int dataPackageLength = Convert.ToInt32(_workBuffer[startHeaderByte + 4]);
                                // True once the whole payload is buffered: with the header at 0
                                // and a length of 2, seven bytes give 7-4=3>2, so the payload is
                                // bytes 5 and 6.
                                if (_workBuffer.Count - (startHeaderByte + 4) > dataPackageLength)
                                {
                                    List<byte> dataPack = new List<byte>();
                                    dataPack.AddRange(_workBuffer.GetRange(startHeaderByte + 5, dataPackageLength));
                                    PackageReader(dataPack);
                                    // Drops any bytes before the header, the five header and
                                    // length bytes, and the payload.
                                    _workBuffer.RemoveRange(0, dataPackageLength + startHeaderByte + 5);
                                }
                            }
                            else
                            {
                                // Discards everything through this false 0x55, so the next pass
                                // finds the following one.
                                _workBuffer.RemoveRange(0, startHeaderByte + 1);
                            }
                        }
                    }
                    else
                    {
                        // No frame can start without 0x55, so every byte is discarded.
                        _workBuffer.Clear();
                    }
                }
            }
        }
        public bool CloseConnection()
        {
            return _connection.Close();
        }

        public bool OpenConnection(ConnectionInfo connectionInfo)
        {
            return _connection.Open(connectionInfo);
        }
    }
}
