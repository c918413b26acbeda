/*
 * Shows a patient's live monitoring screen. On first creation it builds waveform and numerics
 * child fragments from JSON arguments, then OnCreateView wires the layout to a
 * PatientLiveDataViewModel through ReactiveUI bindings collected in the view model's Disposables.
 * A double-click on the live waves swaps the wave container for a frozen-wave view, and a
 * double-tap on that view or the back button swaps back. The frozen list is kept in a field so
 * OnResume can show it again. OnCreateView must run before the later lifecycle and menu methods,
 * because it is where the view model is created.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using AndroidX.Fragment.App;

using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using ReactiveUI;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform.Android;

namespace Zentevik.CareTouch.Android
{
    
    
    public class LiveDataFragment : CareTouchFragmentReactive<PatientLiveDataViewModel>
    {
        private FragmentContainerView _wavesViewContainer;
        private MultiPhysioWavesFragment _wavesFragment;
        private FrozenWaveView _frozenWaveView;
        private TextView _patientInfo;
        private TextView _statusTextView;
        private AlarmBannerLayout _alarmBannerLayout;
        private IMenuItem _saveWavestripMenuItem;
        private bool _frozenModeEnabled;
        private LiveDataViewArguments _settings = new LiveDataViewArguments();
        /// <summary>
        /// The last frozen list requested, kept across pause and resume so OnResume can render it
        /// again.
        /// </summary>
        private List<MobileWave[]> _tempfrozenWavesList = new List<MobileWave[]>();
        
        public LiveDataFragment()
        {
            this.RequiresPatientMonitoringConnection = true;
        }
        
        private void ShowFrozenWavesView(List<MobileWave[]> frozenWavesList)
        {
            // The list is stored even when the view model rejects it, but frozen mode is only
            // switched on when SetFrozenWaves returns true.
            _tempfrozenWavesList = frozenWavesList;
            if (ViewModel.SetFrozenWaves(frozenWavesList))
            {
                _wavesViewContainer.Visibility = ViewStates.Gone;
                _frozenWaveView.Visibility = ViewStates.Visible;
                _frozenWaveView.RenderFrozenWaves(frozenWavesList);
                _frozenModeEnabled = true;
            }
        }
        
        private void HideFrozenWavesView()
        {
            // An empty list clears the view model's frozen waves; the return value is ignored
            // because hiding always proceeds. The frozen view becomes Invisible rather than Gone,
            // so it keeps its place in the layout.
            ViewModel.SetFrozenWaves(new List<MobileWave[]>());
            _frozenWaveView.ClearCache(true);
            _wavesViewContainer.Visibility = ViewStates.Visible;
            _frozenWaveView.Visibility = ViewStates.Invisible;
            _frozenModeEnabled = false;
        }
        
        private void OnLocalRetrospectiveViewClicked(object sender, EventArgs args)
        {
            HideFrozenWavesView();
        }
        
        private void OnUserInteracted()
        {
            ViewModel.ResetInteractionTimeout();
        }
        
        /// <summary>
        /// Order matters: an open frozen view is closed first, then the view model may consume the
        /// press, and only then the base handling runs. Returning true marks the press as handled.
        /// </summary>
        protected override bool HandleBackButtonPress()
        {
            if (_frozenWaveView.Visibility == ViewStates.Visible)
            {
                HideFrozenWavesView();
                return true;
            }
            if (ViewModel.HandleBackButton())
            {
                return true;
            }
            return base.HandleBackButtonPress();
        }
        
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Replaces the default settings instance, so Arguments must carry this key with
            // serialized LiveDataViewArguments.
            _settings = JsonConvert.DeserializeObject<LiveDataViewArguments>(Arguments.GetString("IntentKeys.JsonSerializedArguments"));
            // Child fragments are only added on first creation, so a restored instance does not
            // add duplicates into the same containers.
            if (savedInstanceState == null)
            {
                _wavesFragment = new MultiPhysioWavesFragment();
                _wavesFragment.Arguments = new Bundle();
                _wavesFragment.Arguments.PutString("IntentKeys.JsonSerializedArguments", JsonConvert.SerializeObject(_settings.SubscriptionInfo));
                // The waves fragment's FrozenWavesInfo is read at the moment of each double-click,
                // not when the subscription is made.
                _wavesFragment.WaveDoubleClicked.Subscribe(x => ShowFrozenWavesView(_wavesFragment.FrozenWavesInfo));
                ChildFragmentManager.BeginTransaction().SetReorderingAllowed(true).Add(Resource.Id.wavesFragmentContainer, _wavesFragment).Commit();

                var numericsFragment = new MultiPhysioNumericsFragment();
                numericsFragment.Arguments = new Bundle();
                numericsFragment.Arguments.PutString("IntentKeys.JsonSerializedArguments", JsonConvert.SerializeObject(_settings.SubscriptionInfo));
                ChildFragmentManager.BeginTransaction().SetReorderingAllowed(true).Add(Resource.Id.numericsFragmentContainer, numericsFragment).Commit();
            }
        }
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            BaseActivity.SupportActionBar.Title = AppResx.MobileCaregiverFragmentTitle;
            View mainView = inflater.Inflate(Resource.Layout.FragmentLiveData, null);
            // The children above received a serialized copy of SubscriptionInfo in OnCreate, so
            // this DataFormat change only affects the bed subscriber requested next.
            _settings.SubscriptionInfo.DataFormat = MobileDataFormats.All;
            // The handle is added to ViewModel.Disposables further down, so it is released
            // together with the view model in OnDestroyView.
            ISingleBedSubscriberHandle bedSubscriberHandle = MobilityConnectionService.Instance.GetBedSubscriber(_settings.SubscriptionInfo);

            _wavesViewContainer = mainView.FindViewById<FragmentContainerView>(Resource.Id.wavesFragmentContainer);
            _patientInfo = mainView.FindViewById<TextView>(Resource.Id.patientNameTextView);
            _frozenWaveView = mainView.FindViewById<FrozenWaveView>(Resource.Id.frozenWaveView);
            _frozenWaveView.DoubleTapped += OnLocalRetrospectiveViewClicked;
            _statusTextView = mainView.FindViewById<TextView>(Resource.Id.statusCommunicatingTextView);
            _alarmBannerLayout = mainView.FindViewById<AlarmBannerLayout>(Resource.Id.alarmBannerLayout);
            _alarmBannerLayout.SetBedSubscriber(bedSubscriberHandle.BedSubscriber);
            _alarmBannerLayout.IsLiveDataScreen = true;

            HandleUserInteractionAction = OnUserInteracted;

            // A new view model is created for each view; every binding below is disposed with it.
            ViewModel = new PatientLiveDataViewModel(_settings);

            this.OneWayBind(ViewModel, vm => vm.IsStatusTextVisible, view => view._statusTextView.Visibility,
                    value => value ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(ViewModel.Disposables);

            this.OneWayBind(ViewModel, vm => vm.StatusTextString, view => view._statusTextView.Text)
                .DisposeWith(ViewModel.Disposables);

            // Switches the whole screen background between the alarm colour and the normal
            // background resource whenever IsAlarmingSector changes.
            this.WhenAnyValue(x => x.ViewModel.IsAlarmingSector)
                .Subscribe(isAlarming =>
                {
                    if (isAlarming)
                    {
                        mainView.SetBackgroundColor(Utils.GetAndroidColor(ColorHelper.AlarmsOnBlue));
                        return;
                    }
                    mainView.SetBackgroundResource(Resource.Color.background);
                })
                .DisposeWith(ViewModel.Disposables);

            this.OneWayBind(ViewModel, vm => vm.PatientInfoString, view => view._patientInfo.TextFormatted,
                    value => Utils.FromHtml(value))
                .DisposeWith(ViewModel.Disposables);

            // Invalidating the menu makes Android call OnCreateOptionsMenu again, which re-reads
            // IsSaveButtonVisible.
            ViewModel.WhenAnyValue(x => x.IsSaveButtonVisible)
                .Subscribe(x => Activity.InvalidateOptionsMenu())
                .DisposeWith(ViewModel.Disposables);

            ViewModel.Disposables.Add(bedSubscriberHandle);

            HasOptionsMenu = true;
            return mainView;
        }
        
        public override void OnStart()
        {
            Activity.Title = ViewModel.MobileCaregiverFragmentTitle;
            base.OnStart();
        }
        
        public override void OnResume()
        {
            // Restores the frozen display after a pause, using the list kept by
            // ShowFrozenWavesView.
            if (_frozenModeEnabled)
            {
                ShowFrozenWavesView(_tempfrozenWavesList);
            }
            base.OnResume();
        }
        
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            // Refreshes the frozen view after a configuration change and counts the change as user
            // interaction.
            _frozenWaveView.Refresh();
            ViewModel.ResetInteractionTimeout();
            base.OnConfigurationChanged(newConfig);
        }
        
        public override void OnDestroyView()
        {
            // Disposing the view model also disposes the bindings and the bed subscriber handle.
            // The double-tap handler is detached before the view is disposed.
            base.OnDestroyView();
            ViewModel.Dispose();
            _frozenWaveView.DoubleTapped -= OnLocalRetrospectiveViewClicked;
            Dispose(_frozenWaveView);
            Dispose(_patientInfo);
            Dispose(_alarmBannerLayout);
            Dispose(_statusTextView);
        }
        
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.MenuLiveDataFragment, menu);
            // The menu is rebuilt on every invalidation, so the previous item wrapper is disposed
            // before the new one replaces it.
            _saveWavestripMenuItem?.Dispose();
            _saveWavestripMenuItem = menu.FindItem(Resource.Id.action_save);
            // Visibility and title come from the view model at the moment the menu is built.
            _saveWavestripMenuItem.SetVisible(ViewModel.IsSaveButtonVisible);
            _saveWavestripMenuItem.SetTitle(ViewModel.SaveWavestripHintText);
            base.OnCreateOptionsMenu(menu, inflater);
        }
        
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_save)
            {
                // ReactiveCommand.Execute returns a cold observable, so the empty Subscribe is
                // what actually runs the save.
                ViewModel.SaveWavestripCommand.Execute(Unit.Default).Subscribe();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
        
        public override void OnDestroyOptionsMenu()
        {
            // Releases the menu item wrapper when the menu is destroyed. The null check covers a
            // menu that was never created.
            _saveWavestripMenuItem?.Dispose();
            base.OnDestroyOptionsMenu();
        }
    }
}
