/*
 * Holds one packet's payload as space-separated hex text, filled in by PackageReader.
 */
namespace PelneLio.DataTypes
{
    public class InfoPack
    {
        public string Info { get; set; }
    }
}
