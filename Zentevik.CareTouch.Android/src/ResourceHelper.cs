/*
 * Maps event, sort, display, column, user-status and alert-state values to Android drawable
 * resource ids, and renders one drawable resource into a bitmap. Each lookup is a stateless switch
 * or conditional that returns an int resource id. For severity, user status and alert-state icons,
 * 0 means no icon, so callers must check for it before using the id. The methods share no state
 * and can be called in any order. The bitmap helper takes the drawable from the application
 * context, so callers pass only the resource id.
 */
using CareEvent.EventCommunication.Model;

using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;

namespace Zentevik.CareTouch.Android
{

    /// <summary>
    /// Every member is static and the class keeps no fields, so it is used without creating an
    /// instance.
    /// </summary>
    public sealed class ResourceHelper
    {
        /// <summary>
        /// Renders the drawable at its intrinsic size into an ARGB_8888 bitmap, which also works
        /// for vector drawables.
        /// </summary>
        public static global::Android.Graphics.Bitmap GetBitmapFromVectorDrawable(int drawableId)
        {
            var drawable = AndroidX.AppCompat.Content.Res.AppCompatResources.GetDrawable(global::Android.App.Application.Context, drawableId);
            // The bitmap takes the drawable's own width and height, so a 24 by 24 vector becomes a
            // 24 by 24 pixel bitmap at the density the resources resolve to.
            var bitmap = global::Android.Graphics.Bitmap.CreateBitmap(drawable.IntrinsicWidth, drawable.IntrinsicHeight, global::Android.Graphics.Bitmap.Config.Argb8888);
            var canvas = new global::Android.Graphics.Canvas(bitmap);
            // A newly loaded drawable has empty bounds and would draw nothing, so its bounds are
            // stretched to the whole canvas before drawing.
            drawable.SetBounds(0, 0, canvas.Width, canvas.Height);
            drawable.Draw(canvas);
            return bitmap;
        }

        /// <summary>
        /// Several severities share one icon: escalation and critical variants map to high or
        /// medium, and all timer variants map to the manual-clear icon. getUniformRes picks the
        /// alternate drawable set. Unknown values return 0, meaning no icon.
        /// </summary>
        public static int GetSeverityImageResource(EventSeverities severity, bool getUniformRes = false)
        {
            // Example: MediumWithEscalation with getUniformRes true falls through to the Medium
            // case and returns sev_medium; with the default false it returns severity_medium.
            switch (severity)
            {
                case EventSeverities.High:
                case EventSeverities.HighWithEscalation:
                case EventSeverities.Critical:
                    return getUniformRes ? Resource.Drawable.sev_high : Resource.Drawable.severity_high;
                case EventSeverities.Medium:
                case EventSeverities.MediumWithEscalation:
                    return getUniformRes ? Resource.Drawable.sev_medium : Resource.Drawable.severity_medium;
                case EventSeverities.Low:
                    return getUniformRes ? Resource.Drawable.sev_low : Resource.Drawable.severity_low;
                case EventSeverities.Dead:
                    return getUniformRes ? Resource.Drawable.sev_dead : Resource.Drawable.severity_dead;
                case EventSeverities.HighTimer:
                case EventSeverities.MediumTimer:
                case EventSeverities.LowTimer:
                case EventSeverities.ManualClear:
                    return getUniformRes ? Resource.Drawable.sev_manual_clear : Resource.Drawable.severity_manual_clear;
                default:
                    return 0;
            }
        }

        public static int GetSortImageResource(EventSortType sortType)
        {
            switch (sortType)
            {
                case EventSortType.AlertState:
                    return Resource.Drawable.sort_alert_state;
                case EventSortType.Patient:
                    return Resource.Drawable.sort_patient;
                case EventSortType.Room:
                    return Resource.Drawable.sort_room;
                case EventSortType.Timestamp:
                    return Resource.Drawable.sort_timestamp;
                case EventSortType.Urgency:
                    return Resource.Drawable.sort_urgency;
                case EventSortType.Unread:
                    return Resource.Drawable.sort_unread;
                default:
                    // Unknown sort types fall back to the urgency icon.
                    return Resource.Drawable.sort_urgency;
            }
        }

        /// <summary>
        /// Only Card selects the vertical icon. Any other display type, including one added to the
        /// enum later, shows the horizontal icon.
        /// </summary>
        public static int GetDisplayOptionImageResource(BedSectorDisplayType displayType)
        {
            return displayType == BedSectorDisplayType.Card ? Resource.Drawable.option_vertical_bedsector : Resource.Drawable.option_horizontal_bedsector;
        }

        public static int GetColumnCountImageResource(int columnCount)
        {
            switch (columnCount)
            {
                case 1:
                    return Resource.Drawable.option_columnsone;
                case 2:
                    return Resource.Drawable.option_columnstwo;
                // Any count other than 1 or 2, including 0 or more than 3, shows the three-column
                // icon.
                default:
                    return Resource.Drawable.option_columnsthree;
            }
        }

        /// <summary>
        /// Unknown and signed-out users get 0, meaning no icon. Being offline takes priority over
        /// DND, and a DND user who is delegating shows the offline-DND icon.
        /// </summary>
        public static int GetUserStatusResource(UserStatuses userStatus, bool isConnected, bool isDelegating=false)
        {
            // This check runs before the connection test. A signed-out user who is also
            // disconnected therefore gets 0, not the offline icon.
            if ((userStatus == UserStatuses.Unknown) || (userStatus == UserStatuses.SignOut))
            {
                return 0;
            }

            if (!isConnected)
            {
                return Resource.Drawable.status_offline;
            }
            else if (userStatus == UserStatuses.DND)
            {
                // Example: a connected DND user gets status_offline_dnd when delegating and
                // status_online_dnd when not. A disconnected DND user never reaches this branch.
                if (isDelegating)
                {
                    return Resource.Drawable.status_offline_dnd;
                }
                else
                {
                    return Resource.Drawable.status_online_dnd;
                }
            }
            else
            {
                // Every other known status that is connected, not DND and not signed out shows the
                // plain online icon.
                return Resource.Drawable.status_online;
            }
        }

        /// <summary>
        /// Each of the five management icon types maps to its own drawable. Any other value returns
        /// 0, the same no-icon value that the severity and user-status lookups use.
        /// </summary>
        public static int GetAlertStateIconResource(AlertStateIconType iconType)
        {
            switch (iconType)
            {
                case AlertStateIconType.EventManagement_Icon: return Resource.Drawable.icon_alert;
                case AlertStateIconType.EventManagement_Play: return Resource.Drawable.play_alert;
                case AlertStateIconType.EventManagement_Push: return Resource.Drawable.settings_alert;
                case AlertStateIconType.EventManagement_Speaker: return Resource.Drawable.speaker_alert;
                case AlertStateIconType.EventManagement_Volume: return Resource.Drawable.volume_alert;
                default: return 0;
            }
        }
    }
}
