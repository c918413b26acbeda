/*
 * Classifies monitor alert codes into groups by matching them against fixed sets of AlertCodes
 * values: standby, yellow off or paused, red off or paused, and audio off or paused. Each check is
 * a stateless switch that returns true on a listed code and false on every other code, so an
 * unknown code never matches. IsAlarmPausedOrOff combines the six off and paused checks into one
 * answer for a whole alert.
 */
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareTouch.Business
{
    public class AlertService
    {
        /// <summary>
        /// STAND BY ALERT
        /// </summary>
        /// <param name="alert"></param>
        /// <returns></returns>
        public bool IsStandByAlert(MobileAlert alert)
        {
            // The code is read from the alert itself, so a null alert throws before any matching.
            // Only the four standby codes listed here return true.
            switch (alert.Code)
            {
                case (ushort)AlertVariables.AlertCodes.BP_STB:
                case (ushort)AlertVariables.AlertCodes.ECG_STB:
                case (ushort)AlertVariables.AlertCodes.NBP_STB:
                case (ushort)AlertVariables.AlertCodes.SPO2_STB: return true;

            }
            return false;
        }

        public bool IsAlarmPausedOrOff(MobileAlert alert)
        {
            // True when the code falls in any one of the six off or paused groups. Standby codes
            // are checked separately by IsStandByAlert and are not named in these groups.
            if (IsYellowAlarmOff(alert.Code) || IsYellowAlarmPaused(alert.Code) || IsRedAlarmOff(alert.Code) || IsRedAlarmPaused(alert.Code) || IsAudioOff(alert.Code) || IsAudioPaused(alert.Code))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// YELLOW 
        /// </summary>
        /// <param name="alertCode"></param>
        /// <returns></returns>
        public bool IsYellowAlarmOff(ushort alertCode)
        {
            // Codes are matched by value after each enum member is cast to ushort, so the caller
            // passes the raw code rather than the enum.
            switch (alertCode)
            {
                case (ushort)AlertVariables.AlertCodes.SPO2_OFF:
                case (ushort)AlertVariables.AlertCodes.ECG_OFF:
                case (ushort)AlertVariables.AlertCodes.NBP_OFF:
                case (ushort)AlertVariables.AlertCodes.ST_OFF: return true;

            }
            return false;
        }

        public bool IsYellowAlarmPaused(ushort alertCode)
        {
            switch (alertCode)
            {
                case (ushort)AlertVariables.AlertCodes.BP_PAUSED:
                case (ushort)AlertVariables.AlertCodes.SPO2_PAUSED:
                case (ushort)AlertVariables.AlertCodes.ECG_PAUSED: return true;

            }
            return false;
        }
        /// <summary>
        /// RED
        /// </summary>
        /// <param name="alertCode"></param>
        /// <returns></returns>
        public bool IsRedAlarmOff(ushort alertCode)
        {
            // Red off includes the general ALARM_OFF code as well as the per-parameter off-alarm
            // codes, so a global off and a single-parameter off both match.
            switch (alertCode)
            {
                case (ushort)AlertVariables.AlertCodes.ALARM_OFF:
                case (ushort)AlertVariables.AlertCodes.BP_OFF_ALARM:
                case (ushort)AlertVariables.AlertCodes.NBP_OFF_ALARM:
                case (ushort)AlertVariables.AlertCodes.SPO2_OFF_ALARM: return true;

            }
            return false;
        }

        public bool IsRedAlarmPaused(ushort alertCode)
        {
            switch (alertCode)
            {
                case (ushort)AlertVariables.AlertCodes.ALARM_PAUSED:
                case (ushort)AlertVariables.AlertCodes.NBP_PAUSED_ALARM:
                case (ushort)AlertVariables.AlertCodes.SPO2_PAUSED_ALARM: return true;

            }
            return false;
        }

        /// <summary>
        /// AUDIO
        /// </summary>
        /// <param name="alertCode"></param>
        /// <returns></returns>
        public bool IsAudioOff(ushort alertCode)
        {
            // The two audio groups hold a single code each, so these switches act as equality
            // tests against one value.
            switch (alertCode)
            {
                case (ushort)AlertVariables.AlertCodes.ALARM_VOLUME_OFF: return true;

            }
            return false;
        }

        public bool IsAudioPaused(ushort alertCode)
        {
            switch (alertCode)
            {
                case (ushort)AlertVariables.AlertCodes.ALARM_VOLUME_PAUSED: return true;

            }
            return false;
        }
    }
}
