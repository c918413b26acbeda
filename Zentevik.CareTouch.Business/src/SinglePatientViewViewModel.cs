/*
 * Builds the state for a single-patient screen: which tabs are shown, which tab is selected, and a
 * header string for the bed and its patient. The constructor gets a bed subscriber from the
 * mobility service and fills AvailableTabs before it sets SelectedIndex. It then derives
 * ViewHeaderString from the subscriber's last patient update together with
 * NotificationPatientIdAndName. When the view becomes visible, it starts the subscriber and,
 * depending on the server version, listens for bed-info and location-settings responses and sends
 * the matching requests. A bed-info response can replace NotificationPatientIdAndName, and a
 * location-settings response can rebuild AvailableTabs with a Video tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Zentevik.CareEvent.DeviceCommunication;
using ReactiveUI;
using CareEvent.EventCommunication.Client;
using CareEvent.EventCommunication.Model;
using Zentevik.Platform;
using static System.StringComparison;
using Zentevik.CareTouch.InfoObjects;
using ReactiveUI.Fody.Helpers;

namespace Zentevik.CareTouch.Business
{
    public class SinglePatientViewViewModel : BaseViewModel
    {
        /// <summary>
        /// Used as the RequestId of outgoing location-settings requests and to recognise their
        /// responses, so responses carrying any other RequestId are ignored.
        /// </summary>
        const string LocationSettingsGetRequest = "LocationSettingsGetRequest";

        /// <summary>
        /// Patient id (Key) and display name (Value) that incoming patient updates are compared
        /// against; it starts as two empty strings and is replaced in the constructor and by
        /// matching bed-info responses.
        /// </summary>
        [Reactive]
        KeyValuePair<string, string> NotificationPatientIdAndName { get; set; } = new KeyValuePair<string, string>(string.Empty, string.Empty);
        [ObservableAsProperty]
        public string ViewHeaderString { get; }

        /// <summary>
        /// -1 means no tab; IndexOf gives -1 when the initial tab is not in AvailableTabs, and
        /// UpdatedTab then keeps the current SelectedTab.
        /// </summary>
        [Reactive]
        public int SelectedIndex { get; set; } = -1;

        [Reactive]
        public SinglePatientViewTabs SelectedTab { get; private set; }

        [Reactive]
        public List<SinglePatientViewTabs> AvailableTabs { get; private set; } = new List<SinglePatientViewTabs>();

        public SinglePatientViewArguments Settings { get; }

        readonly IScheduler _mainScheduler;
        readonly ISingleBedSubscriberHandle _subscriberHandle;
        readonly CareTouchCommunicationService _commService;
        readonly MobilityConnectionService _mobilityService;

        public SinglePatientViewViewModel(SinglePatientViewArguments settings) :
            this(settings, RxApp.MainThreadScheduler, MobilityConnectionService.Instance, CareTouchCommunicationService.Instance)
        {
        }

        /// <summary>
        /// Order matters: tabs must exist before IndexOf runs, and WhenAnyValue emits the current
        /// value on subscription, so SelectedTab is set as soon as the tab observer is attached.
        /// </summary>
        public SinglePatientViewViewModel(SinglePatientViewArguments settings, IScheduler mainScheduler, MobilityConnectionService mobilityService, CareTouchCommunicationService careEventService)
        {
            Settings = settings;
            _mainScheduler = mainScheduler;
            _mobilityService = mobilityService;
            _commService = careEventService;

            // 1) Subscriber handle
            _subscriberHandle = _mobilityService
                .GetBedSubscriber(settings.BedInfo)
                .DisposeWith(Disposables);

            //2) Available Tabs- Inside the Constructor of the ViewModel
            SetAvailableTabs();

            //3) Current Tab Index for the initial Tab
            SelectedIndex = AvailableTabs.IndexOf(Settings.InitialSelectedTab);

            //4) Tab Selection Observer
            this.WhenAnyValue(x => x.SelectedIndex)
                .Select(UpdatedTab)
                .Subscribe(x => SelectedTab = x)
                .DisposeWith(Disposables);

            // 5) View Header String Observer
            var bedLabel = string.IsNullOrEmpty(settings.BedInfo.MobileBedLabel)
                           ? settings.BedInfo.BedLabel
                           : settings.BedInfo.MobileBedLabel;
            // Header shown until the observable below produces its first value, built from the
            // display name passed in the settings.
            var initialInfo = MobilityServerMessageHelper
                                .GetFormattedBedLabelAndPatientName(bedLabel,
                                                                    settings.PatientDisplayName, "#e5c100", "#ffffff");
            NotificationPatientIdAndName = new KeyValuePair<string, string>(settings.PatientId, settings.PatientDisplayName);
            // Re-evaluates whenever the subscriber's last patient update or the reference patient
            // changes; results are marshalled to the main scheduler before becoming
            // ViewHeaderString.
            this.WhenAnyValue(x => x._subscriberHandle.BedSubscriber.LastPatientUpdate, x => x.NotificationPatientIdAndName)
                .ObserveOn(_mainScheduler)
            .Select(update =>
            {
                var (update1, update2) = update;
                // If there hasn't been an update set to default
                if (update1 == null)
                {
                    return MobilityServerMessageHelper
                        .GetFormattedBedLabelAndPatientName(bedLabel, update2.Value, "#e5c100", "#ffffff");
                }

                // Example: if the update's patient matches the Key, the full patient info string
                // is shown; if it is a different patient, only the bed label is shown with an
                // empty name.
                if (update1.Patient.Info.IsSamePatient(update2.Key))
                {
                    return MobilityServerMessageHelper.GetPatientInfoString(update1, new EventLocation(bedLabel));
                }

                return MobilityServerMessageHelper
                                        .GetFormattedBedLabelAndPatientName(bedLabel, string.Empty, "#e5c100", "#ffffff");
            })
            .ToPropertyEx(this, x => x.ViewHeaderString, initialInfo)
            .DisposeWith(Disposables);
        }

        /// <summary>
        /// Subscribe to events required only for single patient view once it is shown. This helps clean up the
        /// subscriptions as soon as the page disappears, preventing any memory leaks.
        /// </summary>
        public override void OnViewVisible()
        {
            // Paired with Unsubscribe in OnViewHidden, so the bed subscription runs only while the
            // view is visible.
            _subscriberHandle.Subscribe();

            if (_commService.ServerVersion >= 7.0)
            {
                // The response handler is attached before any request is sent below, so a reply to
                // that request has a handler.
                _commService.BedInfoResponseReceived
                    .Subscribe(OnBedInfoReceived)
                    .DisposeWith(HiddenStateDisposables);

                // WhenAnyValue emits the current PatientId at once, so a bed-info request goes out
                // on becoming visible and again on each later patient change.
                this.WhenAnyValue(x => x._subscriberHandle.BedSubscriber.PatientId)
                    .ObserveOn(_mainScheduler)
                    .Subscribe(_ =>
                    {
                        SendBedInfoRequest();
                    })
                    .DisposeWith(HiddenStateDisposables);
            }

            // The handler is attached before the request, and both are tied to
            // HiddenStateDisposables like the bed-info subscriptions.
            if (_commService.ServerVersion >= CareTouchInterfaceInfo.PIC_4_2)
            {
                _commService.LocationSettingsResponseReceived
                    .Subscribe(OnLocationSettingsResponseReceived)
                    .DisposeWith(HiddenStateDisposables);

                RequestLocationSettingsFromServer();
            }
            base.OnViewVisible();
        }

        /// <summary>
        /// Unsubscribes from all events that where subscribed when the view became visible
        /// </summary>
        public override void OnViewHidden()
        {
            _subscriberHandle.Unsubscribe();
            base.OnViewHidden();
        }

        void OnLocationSettingsResponseReceived(LocationSettingsResponse response)
        {
            if (StringHelper.IsEqual(LocationSettingsGetRequest, response.RequestId))
            {
                // Rebuilds the tab list from scratch, with Video added only when the response
                // reports it available.
                SetAvailableTabs(response.IsVideoTabAvailable);
            }
        }

        private void RequestLocationSettingsFromServer()
        {
            // Keyed by BedLabel, not MobileBedLabel, plus the institution name.
            var request = new LocationSettingsGetRequest
            {
                RequestId = LocationSettingsGetRequest,
                BedLabel = Settings.BedInfo.BedLabel,
                InstitutionName = Settings.BedInfo.InstitutionName
            };
            _commService.SendMessage(request);
        }

        private void SendBedInfoRequest()
        {
            _commService.SendBedInfoRequest(Settings.BedInfo.InstitutionName, Settings.BedInfo.UnitLabel, Settings.BedInfo.BedLabel);
        }

        private void SetAvailableTabs(bool isNeolookAvailable = false)
        {
            var availableTabs = new List<SinglePatientViewTabs>();

            // Resulting order is Vitals, Waveform, Info, Video, with Info present in every case.
            // Example: server version 6, no mobility connection, no video gives [Vitals, Info], so
            // index 1 selects Info.
            if(_commService.ServerVersion >= 6)
                availableTabs.Add(SinglePatientViewTabs.Vitals);

            if (_mobilityService.DoesMobilityConnectionExist)
                availableTabs.Add(SinglePatientViewTabs.Waveform);

            availableTabs.Add(SinglePatientViewTabs.Info);
            if (isNeolookAvailable)
                availableTabs.Add(SinglePatientViewTabs.Video);
            AvailableTabs = availableTabs;
        }

        SinglePatientViewTabs UpdatedTab(int index)
        {
            // Example: with two tabs, an index of -1 or 2 returns the current SelectedTab
            // unchanged.
            bool isIndexInvalid = index <= -1 || index >= AvailableTabs.Count;
            return isIndexInvalid ? SelectedTab: AvailableTabs[index];
        }

        void OnBedInfoReceived(BedInfoResponse bedInfoResponse)
        {
            // Only the first institution, and the first location of its first zone, are checked;
            // aliases are compared ignoring case.
            if (bedInfoResponse.Result.Result == EventResults.EventSuccess)
            {
                var eventInstitution = bedInfoResponse.Institutions.FirstOrDefault();
                var reqInstitutionLabel = Settings.BedInfo.InstitutionName;

                // Verify if the institution name or alias matches with the one requested
                if (eventInstitution != null &&
                   (StringHelper.IsEqual(eventInstitution.Name, reqInstitutionLabel) ||
                    eventInstitution.Aliases.Contains(reqInstitutionLabel, StringComparer.OrdinalIgnoreCase)))
                {
                    // Null when the institution has no zones or the first zone has no locations,
                    // which skips the update.
                    var eventLocation = eventInstitution.Zones.FirstOrDefault()?.Locations.FirstOrDefault();
                    var reqBedLabel = Settings.BedInfo.BedLabel;

                    // Verify if location label or alias matches with the one requested
                    if (eventLocation != null &&
                       (StringHelper.IsEqual(eventLocation.Label, reqBedLabel) ||
                        eventLocation.AliasNames.Contains(reqBedLabel, StringComparer.OrdinalIgnoreCase)))
                    {
                        // Changing this reference patient makes the header observable recompute
                        // ViewHeaderString.
                        NotificationPatientIdAndName = new KeyValuePair<string, string>(
                            eventLocation.Patient.PatientId,
                            eventLocation.Patient.DisplayName);
                    }
                }
            }
        }
    }
}
