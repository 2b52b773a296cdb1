/*
 * Selects the transport; values start at 1, so zero matches neither member.
 */
namespace PelneLio.Connections
{
    public enum ConnectionTypeEnum
    {
        Bluetooth=1,
        COM=2
    }
}
