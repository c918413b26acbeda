/*
 * Key names with implicit values: Unknown is 0, VendorName 1, through Mdip at 9.
 */
namespace Zentevik.iX.MobilePhysioData
{
    public enum MobileKeyParameters
    {
        Unknown,
        VendorName,
        ApiVersion,
        SerialNumber,
        CommercialOption,
        DataDelay,
        MaxNumerics,
        MaxWaves,
        RemoteControls,
        Mdip,
    }

}
