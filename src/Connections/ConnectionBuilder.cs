/*
 * Maps a connection type to a new transport instance: Bluetooth gives BluetoothConnection and COM
 * gives ComConnection. Any other value, including the default 0 that the enum does not define,
 * leaves the result null.
 */
namespace PelneLio.Connections
{
    public static class ConnectionBuilder
    {
        public static IConection GetConnection(ConnectionTypeEnum connectionType)
        {
            IConection connection=null;
            switch(connectionType)
            {
                case ConnectionTypeEnum.Bluetooth:
                    {
                        connection = new BluetoothConnection();
                        break;
                    }
            case ConnectionTypeEnum.COM:
                    {
                        connection = new ComConnection();
                        break;
                    }
            }
            return connection;

        }
    }

}
