/*
 * Carries no data; PelneLioice creates one and exposes it as CurrentCondition.
 */
namespace PelneLio.DataTypes
{
    public class DeviceCondition
    {
        public DeviceCondition()
        {

        }
    }
}
