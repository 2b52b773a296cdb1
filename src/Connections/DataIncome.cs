/*
 * Handler receiving one chunk of bytes, sized exactly to what was read.
 */
namespace PelneLio.Connections
{
    public delegate void DataIncome(byte[] data);
}
