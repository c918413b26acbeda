/*
 * Maps mobile alert types and care event severities to SkiaSharp colors; each method is a switch
 * with a default case, so an unlisted value still gets a color. The background and text methods
 * for alert types form pairs: white on dark red for Red, black on yellow for the caution types,
 * black on cyan for the information types, red on white for Green, and black on white for anything
 * else.
 */
using Zentevik.iX.MobilePhysioData;
using SkiaSharp;
using CareEventModel = CareEvent.EventCommunication.Model;

namespace Zentevik.CareTouch.Business
{
    public sealed class ColorHelper
    {
        /// <summary>
        /// Dark red at RGB 170, 0, 0, reachable only through the Red case of
        /// GetBackgroundColorForMobileAlertType.
        /// </summary>
        private static readonly SKColor RedAlarmColor = new SKColor(170, 0, 0);
        public static readonly SKColor AlarmsOnBlue = new SKColor(0, 0, 128);

        public static SKColor GetBackgroundColorForMobileAlertType(MobileAlertTypes type)
        {
            switch (type)
            {
                case MobileAlertTypes.Red:
                    return RedAlarmColor;
                case MobileAlertTypes.CautionYellow:
                case MobileAlertTypes.CautionYellowLimits:
                    return SKColors.Yellow;
                case MobileAlertTypes.InformationBlue:
                case MobileAlertTypes.InformationBlueAlerting:
                case MobileAlertTypes.InformationBlueConfiguration:
                    return SKColors.Cyan;
                // Green shares the white background of the default case, so only its red text sets
                // it apart.
                case MobileAlertTypes.Green:
                    return SKColors.White;
                default:
                    return SKColors.White;
            }
        }

        public static SKColor GetTextColorForMobileAlertType(MobileAlertTypes type)
        {
            switch (type)
            {
                case MobileAlertTypes.Red:
                    return SKColors.White;
                case MobileAlertTypes.CautionYellow:
                case MobileAlertTypes.CautionYellowLimits:
                    return SKColors.Black;
                case MobileAlertTypes.InformationBlue:
                case MobileAlertTypes.InformationBlueAlerting:
                case MobileAlertTypes.InformationBlueConfiguration:
                    return SKColors.Black;
                case MobileAlertTypes.Green:
                    return SKColors.Red;
                default:
                    return SKColors.Black;
            }
        }

        /// <summary>
        /// Only the six listed severities get black text; every other severity, including any value
        /// not named here, falls to GhostWhite.
        /// </summary>
        public static SKColor GetTextColorForEventSeverity(CareEventModel.EventSeverities severity)
        {
            switch (severity)
            {
                case CareEventModel.EventSeverities.Advisory:
                case CareEventModel.EventSeverities.Alert:
                case CareEventModel.EventSeverities.LowPriority:
                case CareEventModel.EventSeverities.Information:
                case CareEventModel.EventSeverities.WarningPriority:
                case CareEventModel.EventSeverities.SystemFailureMessageOnly:
                    return SKColors.Black;
                default:
                    return SKColors.GhostWhite;
            }
        }
    }
}
