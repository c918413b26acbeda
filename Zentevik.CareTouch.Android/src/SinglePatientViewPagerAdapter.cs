/*
 * Pager adapter that maps each entry of the view model's AvailableTabs to a new fragment, so page
 * order and count follow that list. Each fragment receives its arguments as a JSON string in a
 * Bundle, under the same key for every tab. The bed info and Neolook tabs get the whole Settings
 * object; live data gets only the bed info, wrapped in LiveDataViewArguments; events gets a
 * patient-events request. The behavior flag passed to the base means only the visible page is
 * resumed.
 */
using Android.OS;
using AndroidX.Fragment.App;
using Newtonsoft.Json;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;

namespace Zentevik.CareTouch.Android
{
    public class SinglePatientViewPagerAdapter : FragmentPagerAdapter
    {
        private readonly SinglePatientViewViewModel _viewModel;

        public SinglePatientViewPagerAdapter(SinglePatientViewViewModel viewModel, FragmentManager fm) : base(fm, BehaviorResumeOnlyCurrentFragment) 
        {
            _viewModel = viewModel;
        }

        public override Fragment GetItem(int position)
        {
            // The position indexes AvailableTabs directly, so it must be below Count. A tab value
            // with no case here falls to default, which returns null.
            switch (_viewModel.AvailableTabs[position])
            {
                case SinglePatientViewTabs.BedInfo:
                    {
                        var fragment = new BedInfoFragment();
                        var args = new Bundle();
                        args.PutString("IntentKeys.JsonSerializedArguments", JsonConvert.SerializeObject(_viewModel.Settings));
                        fragment.Arguments = args;
                        return fragment;
                    }
                case SinglePatientViewTabs.LiveData:
                    {
                        var fragment = new LiveDataFragment();
                        var args = new Bundle();
                        // Live data needs only the bed subscription info, so Settings is narrowed
                        // to that before serializing.
                        var liveDataArgs = new LiveDataViewArguments
                        {
                            SubscriptionInfo = _viewModel.Settings.BedInfo
                        };
                        args.PutString("IntentKeys.JsonSerializedArguments", JsonConvert.SerializeObject(liveDataArgs));
                        fragment.Arguments = args;
                        return fragment;
                    }
                case SinglePatientViewTabs.Events:
                    {
                        // Create the fragment arguments        
                        var eventsArgs = new EventsListViewArguments
                        {
                            DisplayMode = EventDisplayModes.PatientEvents,
                            PatientId = _viewModel.Settings.PatientId,
                            BedInfo = _viewModel.Settings.BedInfo,
                            EventToDisplay = _viewModel.Settings.AlarmId
                        };

                        var frag = new EventsFragment
                        {
                            Arguments = new Bundle()
                        };

                        frag.Arguments.PutString("IntentKeys.JsonSerializedArguments", Newtonsoft.Json.JsonConvert.SerializeObject(eventsArgs));
                        return frag;
                    }
                case SinglePatientViewTabs.Neolook:
                    {
                        var fragment = new NeolookLaunchFragment();
                        var args = new Bundle();
                        args.PutString("IntentKeys.JsonSerializedArguments", JsonConvert.SerializeObject(_viewModel.Settings));
                        fragment.Arguments = args;
                        return fragment;
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Count comes from the same list that GetItem indexes, which keeps the two in step.
        /// </summary>
        public override int Count => _viewModel.AvailableTabs.Count;
    }
}
