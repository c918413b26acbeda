/*
 * Turns an external link into navigation. HandleUriRequest first checks that the string parses as
 * an absolute URI whose host is one of the two known ones. When nobody is signed in, it parks the
 * link on the application state and shows the login screen. Otherwise it parses the query into a
 * case-insensitive dictionary and opens either event details or a bed's patient screen. Each
 * failure shows an error alert and returns false. The type of the primary connection decides which
 * bed screen opens and whether events can be opened at all.
 */
using System;
using System.Collections.Generic;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Opens the screen a link from outside the app asks for:
    /// zentevikcareassist://patientwindow?institution=..&amp;unit=..&amp;bed=..[&amp;patientid=..&amp;patientname=..] shows a bed's
    /// patient, zentevikcareassist://alarmsnippet?eventid=.. shows an event. Without a signed-in user the link is kept
    /// for after the login.
    /// </summary>
    public class ApplicationExternalLaunchMgr : IDisposable
    {
        private const string PatientWindowHost = "patientwindow";
        private const string AlarmSnippetHost = "alarmsnippet";

        private readonly IAlertHandler _alertHandler;
        private readonly ICoreNavigationMgr _navigationMgr;
        private readonly ApplicationState _appState = ApplicationState.Instance;

        public ApplicationExternalLaunchMgr(IAlertHandler alertHandler, ICoreNavigationMgr navigationMgr)
        {
            _alertHandler = alertHandler;
            _navigationMgr = navigationMgr;
        }

        /// <summary>
        /// Returns true when the link was handled; otherwise the user is told why it could not be.
        /// </summary>
        public bool HandleUriRequest(string uriString)
        {
            // Hosts are compared ignoring case, so PatientWindow is accepted too.
            if (!Uri.TryCreate(uriString, UriKind.Absolute, out var uri) ||
                !(uri.Host.Equals(PatientWindowHost, StringComparison.OrdinalIgnoreCase) || uri.Host.Equals(AlarmSnippetHost, StringComparison.OrdinalIgnoreCase)))
            {
                _alertHandler.ShowAlert(AppResx.ApplicationError, AppResx.ErrorUnableToProcess);
                return false;
            }

            // Either server's login sets the user status, and its log off clears it; the primary connection picks the screen.
            var isMobilityPrimary = ConnectionConfigurationMgr.Instance.PrimaryConnectionInfo.ConnectionType == ConnectionInfoType.MobilityServer;
            // A logged off user gets true even though nothing is shown yet: the full link string
            // is stored so it can be handled after the login.
            if (AuthenticationMgr.Instance.UserStatus == UserStatuses.LoggedOff)
            {
                _appState.ExternalLaunchString = uriString;
                _navigationMgr.DisplayLoginScreen();
                return true;
            }

            var parameters = GetQueryParameters(uri);
            if (uri.Host.Equals(AlarmSnippetHost, StringComparison.OrdinalIgnoreCase))
            {
                // An event needs a non-Mobility primary connection and an eventid that parses as a
                // Guid; eventid=abc, a missing eventid or a Mobility primary all give null and the
                // error below.
                var eventInfo = !isMobilityPrimary && Guid.TryParse(GetValue(parameters, "eventid"), out var eventId)
                    ? CareTouchProvider.Instance.GetEvent(eventId)
                    : null;
                if (eventInfo == null)
                {
                    _alertHandler.ShowAlert(AppResx.ApplicationError, AppResx.ErrorsEventUnavailable);
                    return false;
                }

                _appState.ExitActivityOnBackButton = true;
                _navigationMgr.DisplayEventDetailsScreen(new EventDetailsPopupArguments { EventToDisplay = eventInfo, IsUserSelected = true });
                return true;
            }

            var bedInfo = new BedSubscriptionInfo
            {
                InstitutionName = GetValue(parameters, "institution"),
                UnitLabel = GetValue(parameters, "unit"),
                BedLabel = GetValue(parameters, "bed")
            };
            // Only the bed label is required; a missing institution or unit reaches the screen as
            // an empty string, because GetValue never returns null.
            if (string.IsNullOrEmpty(bedInfo.BedLabel))
            {
                _alertHandler.ShowAlert(AppResx.ApplicationError, AppResx.ErrorUnableToProcess);
                return false;
            }

            _appState.ExitActivityOnBackButton = true;
            // A non-Mobility primary opens the single patient view with the optional patient id
            // and name; a Mobility primary opens the live view, which takes only the bed.
            if (!isMobilityPrimary)
            {
                _navigationMgr.DisplaySinglePatientViewScreen(new SinglePatientViewArguments
                {
                    BedInfo = bedInfo,
                    PatientId = GetValue(parameters, "patientid"),
                    PatientDisplayName = GetValue(parameters, "patientname"),
                    ExitAppOnBack = true
                }, true);
            }
            else
            {
                _navigationMgr.DisplayLiveViewScreen(new LiveDataViewArguments { SubscriptionInfo = bedInfo, ExitAppOnBack = true }, true);
            }

            return true;
        }

        private static Dictionary<string, string> GetQueryParameters(Uri uri)
        {
            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Example: ?bed=3%20A&unit=ICU+2&flag gives bed "3 A", unit "ICU 2" and flag as an
            // empty string; empty pieces from && are skipped, and a later duplicate key overwrites
            // the earlier one.
            foreach (var pair in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // At most two parts, so a value that holds '=' stays whole: a=b=c gives a the
                // value b=c.
                var parts = pair.Split(new[] { '=' }, 2);
                // Plus signs become spaces before unescaping, so an encoded %2B still ends up as a
                // literal plus; keys are unescaped but keep their plus signs.
                parameters[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : string.Empty;
            }

            return parameters;
        }

        private static string GetValue(Dictionary<string, string> parameters, string key)
        {
            // A missing key gives an empty string, never null, so callers test with IsNullOrEmpty
            // or TryParse.
            return parameters.TryGetValue(key, out var value) ? value : string.Empty;
        }

        public void Dispose()
        {
        }
    }
}
