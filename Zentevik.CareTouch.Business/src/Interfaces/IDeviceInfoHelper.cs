namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// What the business layer asks of the device it runs on. The platform layer registers its
    /// implementation with the ComponentResolver.
    /// </summary>
    public interface IDeviceInfoHelper
    {
        string GetDeviceUniqueId();

        string GetPhoneNumber();

        void TurnOnScreen();

        string GetDeviceDisplayName();

        bool StartVoiceCall(string number);

        bool IsLargeScreenDevice();

        float GetPixelsPerInch();
    }
}
