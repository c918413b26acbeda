/*
 * Turns one mobile alert into the values an alert row binds to: label, announce time, severity
 * colors and one state icon. The icon is chosen from the alert's own flags and from what the alert
 * service reports for the alert code.
 */
using Zentevik.iX.MobilePhysioData;
using SkiaSharp;

namespace Zentevik.CareTouch.Business {

    /// <summary>
    /// This ViewModel is to provide the binding to the Alert Item view
    /// </summary>
    public class AlertItemViewModel {

        public string AlertTextString { get; } = string.Empty;

        public string AlertTimeString { get; } = string.Empty;

        public SKColor TextColor { get; } = SKColors.Black;

        public SKColor LayoutBackgroundColor { get; } = SKColors.Black;

        public bool IsWhiteIcon { get; }

        public AlertStateIconType Icon { get; } = AlertStateIconType.None;

        public AlertItemViewModel( MobileAlert alert, AlertService alertService, LocalizationMgr localize = null ) {
            AlertTextString = alert.Label;

            // The time is filled only when a localizer is passed and the alarm is neither paused
            // nor off; otherwise it stays empty.
            if ( localize != null && !alertService.IsAlarmPausedOrOff( alert ) )
                AlertTimeString = EventMessageHelper.GetFormattedAperiodTime( alert.AnnounceTime.DateTime, localize.GetCultureInfo() );

            LayoutBackgroundColor = ColorHelper.GetBackgroundColorForMobileAlertType( alert.Severity );
            TextColor = ColorHelper.GetTextColorForMobileAlertType( alert.Severity );

            // Only low-priority alerts get a white icon.
            IsWhiteIcon = alert.Severity == MobileAlertTypes.LowPriority;

            // Checked in precedence order: silenced, alarms off, alarms paused, audio paused, then
            // audio off. The first match wins, and if none match the icon stays None.
            if ( alert.IsSilenced ) {
                Icon = AlertStateIconType.Acknowledged;
            }
            else if ( alertService.IsYellowAlarmOff( alert.Code ) || alertService.IsRedAlarmOff( alert.Code ) ) {
                Icon = AlertStateIconType.AlarmsOff;
            }
            else if ( alertService.IsYellowAlarmPaused( alert.Code ) || alertService.IsRedAlarmPaused( alert.Code ) ) {
                Icon = AlertStateIconType.AlarmsPaused;
            }
            else if ( alertService.IsAudioPaused( alert.Code ) ) {
                Icon = AlertStateIconType.AudioPaused;
            }
            else if ( alert.IsAudioOff || alertService.IsAudioOff( alert.Code ) ) {
                Icon = AlertStateIconType.AudioOff;
            }
        }
    }
}
