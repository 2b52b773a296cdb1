using System;
using System.Linq;
using PelneLio;
using PelneLio.Connections;
using PelneLio.DataTypes;

namespace Example
{
    /// <summary>
    /// Usage: Example DEVICE_NAME [HEX_BYTE ...]. Lists the devices, prints each frame's payload,
    /// opens DEVICE_NAME, writes the bytes, and closes the connection on Enter.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            PelneLioice pelneLioice = new PelneLioice(ConnectionTypeEnum.Bluetooth);
            foreach (ConnectionInfo connectionInfo in pelneLioice.GetConnectionsVariants())
            {
                Console.WriteLine(connectionInfo.Info);
            }
            pelneLioice.IsInfoPack += (sender, infoPack) => Console.WriteLine(infoPack.Info);
            Console.WriteLine("Opened: " + pelneLioice.OpenConnection(new ConnectionInfo() { Info = args[0] }));
            pelneLioice.Write(args.Skip(1).Select(hex => Convert.ToByte(hex, 16)).ToArray());
            Console.ReadLine();
            Console.WriteLine("Closed: " + pelneLioice.CloseConnection());
        }
    }
}
