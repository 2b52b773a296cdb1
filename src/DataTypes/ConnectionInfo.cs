/*
 * Names one discovered device; Bluetooth matches Info against device names when opening.
 */
using PelneLio.Connections;

namespace PelneLio.DataTypes
{
    public class ConnectionInfo
    {
        public string Info { get; set; }
        public ConnectionTypeEnum Type { get; set; }
    }
}
