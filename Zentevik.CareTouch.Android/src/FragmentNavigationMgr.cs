/*
 * Drives navigation for one Android activity by swapping fragments into a single content frame,
 * showing dialog fragments over it, and starting other activities or an external view. Root
 * screens are single fragment instances created with the manager and reused. Each navigation to a
 * root screen clears the back stack. Other screens are new instances pushed onto the back stack,
 * so ExitCurrentView can return from them. NewFragmentSelected is signalled from DisplayFragment
 * and from every back stack change, and Dispose releases the reused fragments.
 */
using System;

using Android.Content;
using Android.OS;

using AndroidX.Fragment.App;

using CareEvent.EventCommunication.Model;

using Newtonsoft.Json;

using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform.Android;

using ReactiveUI;

using Log = Android.Util.Log;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Reactive;

namespace Zentevik.CareTouch.Android
{
 /// <summary>
 /// Navigation manager for Android
 ///
 /// This class is used for all view navigation. It houses all of the Fragments that are accessable. All UI navigation are also called here
 /// The BaseActivity stores a single reference to this class
 /// </summary>
 public class FragmentNavigationMgr : INavigationMgr, ICoreNavigationMgr, IDisposable
 {
  /// <summary>
  /// DisplayFragment skips transaction animations on devices whose total memory, as reported by
  /// HardwareHelper.GetTotalMemory, is below this value.
  /// </summary>
  private const int LowMemoryThresholdInMB = 2000;

  /// <summary>
  /// Backs NewFragmentSelected. Values are pushed both by DisplayFragment and by
  /// OnBackStackChanged.
  /// </summary>
  private readonly Subject<Unit> _fragmentDisplayedSubject = new Subject<Unit>();
  /// <summary>
  /// Root screens are reused on every navigation, so their state survives leaving and returning.
  /// The three EventsFragment instances below differ only in the display mode the constructor
  /// stores in their arguments.
  /// </summary>
  private readonly MyAssignmentsFragment _myAssignmentsFragment = new MyAssignmentsFragment();
  private readonly MyStatusFragment _myStatusFragment = new MyStatusFragment();
  private readonly EventsFragment _eventHistoryFragment = new EventsFragment();
  private readonly EventsFragment _currentEventsFragment = new EventsFragment();
  private readonly EventsFragment _labResultsFragment = new EventsFragment();
  private readonly MessageFragment _messageFragment = new MessageFragment();
  private readonly MyBedsFragment _myBedsFragment = new MyBedsFragment();
  private readonly CensusFragment _censusFragment = new CensusFragment();

  /// <summary>
  /// Id of the container view that DisplayFragment replaces; it is also used to find the fragment
  /// currently shown.
  /// </summary>
  private readonly int _mainContentFrameId;
  private readonly BaseCareTouchActivity _context;
  private readonly FragmentManager _supportFragmentMgr;
  private readonly bool _isLowMemoryDevice;

  private bool _displayTransactionAnimations;
  private bool _isDisposed;

  /// <exclude />
  protected virtual void Dispose(bool isCalledByUser)
  {
   // Only an explicit Dispose call releases the fragments, and the flag turns a second call into a
   // no-op.
   if (isCalledByUser && !this._isDisposed)
   {
    this._myAssignmentsFragment.Dispose();
    this._myStatusFragment.Dispose();
    this._eventHistoryFragment.Dispose();
    this._currentEventsFragment.Dispose();
    this._labResultsFragment.Dispose();
    this._messageFragment.Dispose();
    this._myBedsFragment.Dispose();
    this._censusFragment.Dispose();

    this._isDisposed = true;
   }
  }


  #region INavigationMgr Members

  /// <inheritdoc />
  public IObservable<Unit> NewFragmentSelected
  {
   // AsObservable hides the Subject, so callers can subscribe but cannot push values.
   get { return this._fragmentDisplayedSubject.AsObservable(); }
  }

  #endregion

  /// <summary>
  /// Constructor method for instances of the Navigation Manager for Android
  /// </summary>
  /// <param name="context"></param>
  /// <param name="mainContentFrameId"></param>
  public FragmentNavigationMgr(BaseCareTouchActivity context, int mainContentFrameId)
  {
   this._context = context;

   this._supportFragmentMgr = context.SupportFragmentManager;
   // Every push or pop, including those done by DisplayFragment and ExitCurrentView, raises
   // NewFragmentSelected through OnBackStackChanged.
   this._supportFragmentMgr.BackStackChanged += OnBackStackChanged;

   this._mainContentFrameId = mainContentFrameId;

   // Computed once per manager. For example, a device reporting 1500 counts as low-memory and one
   // reporting 3000 does not.
   this._isLowMemoryDevice = HardwareHelper.GetTotalMemory(context) < LowMemoryThresholdInMB;

   // Each shared events fragment gets its mode as JSON under IntentKeys.JsonSerializedArguments
   // here, before any of them is attached to the manager.
   EventsListViewArguments args = new EventsListViewArguments()
   {
    DisplayMode = EventDisplayModes.Completed
   };
   _eventHistoryFragment.Arguments = new Bundle();
   _eventHistoryFragment.Arguments.PutString(IntentKeys.JsonSerializedArguments, JsonConvert.SerializeObject(args));

   args = new EventsListViewArguments()
   {
    DisplayMode = EventDisplayModes.Current
   };
   _currentEventsFragment.Arguments = new Bundle();
   _currentEventsFragment.Arguments.PutString(IntentKeys.JsonSerializedArguments, JsonConvert.SerializeObject(args));

   args = new EventsListViewArguments()
   {
    DisplayMode = EventDisplayModes.Labs
   };
   _labResultsFragment.Arguments = new Bundle();
   _labResultsFragment.Arguments.PutString(IntentKeys.JsonSerializedArguments, JsonConvert.SerializeObject(args));
  }

  /// <summary>
  /// Off until set; it takes effect only on devices not flagged as low-memory.
  /// </summary>
  public bool DisplayTransactionAnimations
  {
   get
   {
    return _displayTransactionAnimations;
   }
   set
   {
    _displayTransactionAnimations = value;
   }
  }

  /// <summary>
  /// Method to display a fragment as the main body of the page
  /// </summary>
  /// <param name="newFragment">A reference to the fragment to display</param>
  public void DisplayFragment(Fragment newFragment, bool clearBackstack = true, bool usePopupAnimation = false)
  {
   // The comparison is by reference. If the requested instance is already in the frame, nothing is
   // replaced and only the notification fires.
   Fragment currentFragmentInFrame = this._supportFragmentMgr.FindFragmentById(this._mainContentFrameId);

   if (currentFragmentInFrame != newFragment)
   {
    // With an empty frame there is nothing to return to, so the first screen always clears the
    // stack even when clearBackstack is false.
    bool shouldClearBackstack = currentFragmentInFrame == null || clearBackstack;
    if (shouldClearBackstack)
    {
     // A null name with PopBackStackInclusive pops every entry, so the new fragment becomes the
     // root of the stack.
     this._supportFragmentMgr.PopBackStack(null, FragmentManager.PopBackStackInclusive);
     // PopBackStack is queued rather than immediate, so this count is still the one from before
     // the pop. The check therefore passes only when the stack was already empty; otherwise
     // OnBackStackChanged reports the pop once it runs.
     if (this._supportFragmentMgr.BackStackEntryCount == 0)
     {
      // We want to only fire on navigation when we move to the 'top' of the stack
      // We can only do this by checking the backstack. This can only have 1, 0 as a max
      this._fragmentDisplayedSubject.OnNext(Unit.Default);
     }
    }

    FragmentTransaction fragmentTransaction = this._supportFragmentMgr.BeginTransaction();

    // Reordering is only requested on API 26 and later.
    if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
     fragmentTransaction.SetReorderingAllowed(true);
    
    // A popup gets the open transition and a root swap fades. A push slides in from the right,
    // with the reverse slide on back. For example, DisplayTemporaryFragment on a non-empty frame
    // gets the slide, and DisplayChangePasswordScreen gets the open transition.
    if (!_isLowMemoryDevice && _displayTransactionAnimations)
    {
     if(usePopupAnimation)
     {
      fragmentTransaction.SetTransition(FragmentTransaction.TransitFragmentOpen);
     }
     else if (shouldClearBackstack)
     {
      fragmentTransaction.SetTransition(FragmentTransaction.TransitFragmentFade);
     }
     else
     {
      fragmentTransaction.SetCustomAnimations(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left, Resource.Animation.slide_in_left, Resource.Animation.slide_out_right);
     }
    }

    // Replace removes whatever is in the frame. A reused root fragment removed this way stays
    // referenced in its field for the next visit.
    fragmentTransaction.Replace(this._mainContentFrameId, newFragment);
    // Only non-clearing navigations are recorded, which is what lets ExitCurrentView step back to
    // the previous screen.
    if (!shouldClearBackstack)
    {
     fragmentTransaction.AddToBackStack(null);
    }

    // CommitAllowingStateLoss lets navigation proceed even after the activity has saved its state,
    // at the cost of the transaction not being kept in that saved state.
    fragmentTransaction.CommitAllowingStateLoss();
    
    // Runs the queued pop and replace now, so the new fragment is already in place when the caller
    // continues. DisplayCurrentEventsScreen, for example, calls SelectIndividualEvent right after
    // this.
    this._supportFragmentMgr.ExecutePendingTransactions();
   }
   else
   {
    this._fragmentDisplayedSubject.OnNext(Unit.Default);
   }
  }

  /// <summary>
  /// Launches a fragment without clearing the screen width history and messages
  /// </summary>
  /// <param name="fragment"></param>
  public void DisplayTemporaryFragment(Fragment fragment)
  {
   // Passing false keeps the back stack, so the screen is pushed on top unless the frame is empty.
   DisplayFragment(fragment, false);
  }

  /// <summary>
  /// Uses a fresh EventsFragment in selection mode rather than a shared one, and hands it the
  /// callback that receives the chosen event.
  /// </summary>
  public void DisplaySelectEventFragment(Action<EventInfo> selectedEventAction)
  {
   EventsListViewArguments eventsArgs = new EventsListViewArguments()
   {
    DisplayMode = EventDisplayModes.SelectIndividualEvent
   };

   var selectEventsFragment = new EventsFragment();

   selectEventsFragment.Arguments = new Bundle();
   selectEventsFragment.Arguments.PutString(IntentKeys.JsonSerializedArguments, JsonConvert.SerializeObject(eventsArgs));

   selectEventsFragment.SetSelectedEventAction(selectedEventAction);

   DisplayTemporaryFragment(selectEventsFragment);
  }

  /// <summary>
  /// Shown as a dialog over the current screen rather than in the frame, so the back stack is not
  /// changed. The returned instance lets the caller work with the open dialog.
  /// </summary>
  public EventDetailsFragment DisplayEventDetails(EventDetailsPopupArguments args)
  {
   Bundle arguments = new Bundle();
   arguments.PutString(IntentKeys.JsonSerializedArguments, JsonConvert.SerializeObject(args));

   EventDetailsFragment fragment = new EventDetailsFragment()
   {
    Arguments = arguments,
   };
   fragment.SetStyle(DialogFragment.StyleNoTitle, Resource.Style.FixedWidthFragmentDialogTheme);
   fragment.Show(this._supportFragmentMgr, "EventDetailsFragment");

   return fragment;
  }

  public void CloseApplicationUI()
  {
   this._context.Finish();
  }
  /// <summary>
  /// Method to close the current UI fragment and return back to the previous view on Android
  /// </summary>
  public void ExitCurrentView()
  {
   // PopBackStackImmediate returns false when the back stack is empty, meaning the user is on a
   // root screen, so the activity is finished instead.
   bool hasPoppedUiContext = this._supportFragmentMgr.PopBackStackImmediate();

   if (!hasPoppedUiContext)
   {
    this._context.Finish();
   }
  }


  /// <summary>
  /// Method that displays the users assignments on Android
  /// </summary>
  public void DisplayAssignmentsScreen()
  {
   DisplayFragment(this._myAssignmentsFragment);
  }

  /// <summary>
  /// Method that displays the current events screen on Android
  /// </summary>
  /// <param name="eventToDisplay">The id of the event to display. If this is supplied it will auto select it in the UI upon render</param>
  /// <param name="isUserSelected">Used in coordination with the eventToDisplay is to indicate that the selection was 'selected', not automatically displayed via a few detail</param>
  public void DisplayCurrentEventsScreen(Guid? eventToDisplay = null, bool isUserSelected = false, bool clearBackStack = true)
  {
   // The selection is applied after the synchronous display, once the shared fragment is in the
   // frame.
   DisplayFragment(this._currentEventsFragment, clearBackStack);

   if (eventToDisplay.HasValue)
   {
    this._currentEventsFragment.SelectIndividualEvent(eventToDisplay.Value, isUserSelected);
   }
  }

  /// <summary>
  /// Method that displays the history events screen on Android
  /// </summary>
  public void DisplayHistoryScreen()
  {
   DisplayFragment(this._eventHistoryFragment);
  }

  public void DisplayLabResultsScreen(Guid? labResultToDisplay = null, bool clearBackStack = true)
  {
   DisplayFragment(this._labResultsFragment, clearBackStack);

   if(labResultToDisplay.HasValue)
   {
    // Lab result selections are always flagged as user-selected.
    this._labResultsFragment.SelectIndividualEvent(labResultToDisplay.Value, true);
   }
  }

  public void DisplayTextMessagesScreen(TextMessagesScreenArguments args, bool clearBackStack = true)
  {
   Bundle arguments = new Bundle();
   arguments.PutString(IntentKeys.JsonSerializedArguments, JsonConvert.SerializeObject(args));

   // Without an attached event, the shared fragment is reused and its arguments are replaced. With
   // one, a new instance is pushed onto the back stack and the shared fragment's arguments are
   // left as they were.
   if (args.AttachedEvent == null)
   {
    this._messageFragment.Arguments = arguments;
    DisplayFragment(this._messageFragment, clearBackStack);

    // The chats tab is selected only after the fragment has been displayed.
    if(args.DisplayTab == MessagesDisplayTab.Chats)
    {
     _messageFragment.NavigateToChatsTab();
    }
   }
   else
   {
    MessageFragment m = new MessageFragment
    {
     Arguments = arguments
    };
    DisplayTemporaryFragment(m);
   }
  }

  
  public void DisplayCensusScreen()
  {
   DisplayFragment(this._censusFragment);
  }

  public void DisplayStatusScreen(bool clearBackStack = true)
  {
   DisplayFragment(this._myStatusFragment, clearBackStack);
  }

  public void DisplayMobileCaregiverBedsScreen()
  {
   DisplayFragment(this._myBedsFragment);
  }

  #region New UI Screens

  /// <summary>
  /// Same pattern as the other screens in this region: the arguments are serialized under
  /// IntentKeys.JsonSerializedArguments and a new fragment is pushed onto the back stack.
  /// </summary>
  public void DisplaySinglePatientViewScreen(SinglePatientViewArguments args, bool isExternallyLaunched = false)
  {
   Bundle arguments = new Bundle();
   arguments.PutString(IntentKeys.JsonSerializedArguments, JsonConvert.SerializeObject(args));

   SinglePatientViewFragment fragment = new SinglePatientViewFragment()
   {
    Arguments = arguments,
   };
   DisplayTemporaryFragment(fragment);
  }

  public void DisplayUnitInfoScreen(string unitLabel, string institutionName)
  {
   Bundle arguments = new Bundle();
   arguments.PutString(UnitInfoFragment.UnitLabelKey, unitLabel);
   arguments.PutString(UnitInfoFragment.InstitutionNameKey, institutionName);

   UnitInfoFragment fragment = new UnitInfoFragment()
   {
    Arguments = arguments,
   };
   DisplayTemporaryFragment(fragment);
  }

  public void DisplaySaveWavestripScreen(SaveWavestripArguments args)
  {
   SaveWavestripPopupFragment fragment = new SaveWavestripPopupFragment
   {
    Arguments = new Bundle()
   };
   fragment.Arguments.PutString(IntentKeys.JsonSerializedArguments, JsonConvert.SerializeObject(args));

   fragment.Show(this._supportFragmentMgr, "SaveWavestripPopupFragment");
  }

  public void DisplayConversation(ConversationScreenArguments arguments)
  {
   // Returns without navigating only when there are no participants and no existing conversation
   // id; either one is enough to open the screen.
   if(arguments.UsersInConversation.Count == 0 && arguments.ConversationId == Guid.Empty)
   {
    return;
   }

   // adding self as the last in the request
   arguments.UsersInConversation.Add(AuthenticationMgr.Instance.UserId);

   ConversationFragment fragment = new ConversationFragment
    {
     Arguments = new Bundle()
    };

   fragment.Arguments.PutString(IntentKeys.JsonSerializedArguments, JsonConvert.SerializeObject(arguments));

   DisplayTemporaryFragment(fragment);
  }

  public void DisplayLiveViewScreen(LiveDataViewArguments args, bool isExternallyLaunched = false)
  {
   Bundle arguments = new Bundle();
   arguments.PutString(IntentKeys.JsonSerializedArguments, JsonConvert.SerializeObject(args));

   LiveDataFragment fragment = new LiveDataFragment()
   {
    Arguments = arguments,
   };
   DisplayTemporaryFragment(fragment);
  }

  /// <summary>
  /// The popup receives the view model directly through its constructor instead of through
  /// serialized bundle arguments.
  /// </summary>
  public void DisplaySortFilterPopup(SortFilterPopupArguments args, EventsViewModel eventsViewModel)
  {
   var fragment = new EventFilterPopupFragment(args, eventsViewModel);

   fragment.SetStyle(DialogFragment.StyleNoTitle, Resource.Style.ScreenDialogFragmentDialogTheme);

   fragment.Show(this._supportFragmentMgr, fragment.Tag);
  }

  public void DisplayAssignmentsSettingsPopup()
  {
   var fragment = new MyAssignmentsDisplaySettingsFragment();

   fragment.SetStyle(DialogFragment.StyleNoTitle, Resource.Style.ScreenDialogFragmentDialogTheme);

   fragment.Show(this._supportFragmentMgr, fragment.Tag);
  }

  public void DisplayStaffAssignmentsScreen()
  {
   var staffAssignments = new StaffAssignmentsFragment();
   DisplayTemporaryFragment(staffAssignments);
  }

  public void DisplayEulaScreen()
  {
   // These screens are separate activities; starting one leaves this activity and its fragment
   // stack underneath it.
   Intent launchEulaScreen = new Intent(this._context, typeof(EulaActivity));
   this._context.StartActivity(launchEulaScreen);
  }

  public void DisplayConfigurationScreen()
  {
   Intent launchDetailsScreen = new Intent(this._context, typeof(ConfigurationActivity));
   this._context.StartActivity(launchDetailsScreen);
  }

  public void DisplayLoginScreen()
  {
   Intent intent = new Intent(this._context, typeof(UserLoginActivity));
   this._context.StartActivity(intent);
  }

  public void DisplayChangePasswordScreen(ChangePasswordScreenArguments args)
  {
   Bundle arguments = new Bundle();
   arguments.PutString(IntentKeys.JsonSerializedArguments, JsonConvert.SerializeObject(args));

   ChangePasswordFragment fragment = new ChangePasswordFragment()
   {
    Arguments = arguments,
   };

   // Pushed onto the back stack like a temporary screen, but with the open transition instead of
   // the slide.
   DisplayFragment(fragment, clearBackstack: false, usePopupAnimation: true);
  }

  /// <summary>
  /// Unlike DisplayEventDetails, this fills the main frame and goes on the back stack instead of
  /// opening a dialog.
  /// </summary>
  public void DisplayEventDetailsScreen(EventDetailsPopupArguments args)
  {
   Bundle arguments = new Bundle();
   arguments.PutString(IntentKeys.JsonSerializedArguments, JsonConvert.SerializeObject(args));

   var fragment = new EventDetailsFragment()
   {
    Arguments = arguments,
   };
   DisplayTemporaryFragment(fragment);
  }

  #endregion

  /// <summary>
  /// Displays a particular URL in the users browser window. This is the only method in the Navigationmgr that doesnt display a UI and instead does external navigation
  /// </summary>
  /// <param name="url"></param>
  /// <returns></returns>
  public bool DisplayNeolookWebpage(string url)
  {
   // Any exception from parsing the URL or starting the activity is logged to the server together
   // with the URL, and reported as false.
   try
   {
    global::Android.Net.Uri uri = global::Android.Net.Uri.Parse(url);
    Intent intent = new Intent(Intent.ActionView, uri);

    this._context.StartActivity(intent);

    return true;
   }
   catch (Exception ex)
   {
    LogMgr.Instance.LogToServer(string.Format("Invalid url : {0} - {1}", url, ex), EventLogSeverities.Error, EventLogTypes.Technical);
    return false;
   }
  }
  /// <summary>
  /// Reports pops that DisplayFragment does not signal itself, such as those from ExitCurrentView,
  /// to NewFragmentSelected subscribers.
  /// </summary>
  private void OnBackStackChanged(object sender, System.EventArgs e)
  {
   this._fragmentDisplayedSubject.OnNext(Unit.Default);
  }

  public void Dispose()
  {
   // Passing true is what makes Dispose(bool) release the reused fragments.
   Dispose(isCalledByUser: true);
   GC.SuppressFinalize(this);
  }
 }
}
