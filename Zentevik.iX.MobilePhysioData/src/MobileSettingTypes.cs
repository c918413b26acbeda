/*
 * Setting keys numbered -1 to 3 with 0 unused, so default matches no member.
 */
namespace Zentevik.iX.MobilePhysioData
{
    public enum MobileSettingTypes
    {
        Unknown       = -1,
        IsAuthenticationRequired = 1,
        WebServer = 2,
        AuthenticationTimeout = 3
    }

}
