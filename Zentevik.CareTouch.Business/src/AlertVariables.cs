namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Alert codes the monitors send with MobileAlert.Code that the app recognises.
    /// </summary>
    public class AlertVariables
    {
        /// <summary>
        /// Standby, off, paused and volume states of the monitor's alarms, by the code the monitor
        /// reports for them.
        /// </summary>
        public enum AlertCodes : ushort
        {
            ECG_STB = 1,
            BP_STB = 2,
            NBP_STB = 3,
            SPO2_STB = 4,

            ECG_OFF = 10,
            NBP_OFF = 11,
            SPO2_OFF = 12,
            ST_OFF = 13,

            ECG_PAUSED = 20,
            BP_PAUSED = 21,
            SPO2_PAUSED = 22,

            ALARM_OFF = 30,
            BP_OFF_ALARM = 31,
            NBP_OFF_ALARM = 32,
            SPO2_OFF_ALARM = 33,

            ALARM_PAUSED = 40,
            NBP_PAUSED_ALARM = 41,
            SPO2_PAUSED_ALARM = 42,

            ALARM_VOLUME_OFF = 50,
            ALARM_VOLUME_PAUSED = 51
        }
    }
}
