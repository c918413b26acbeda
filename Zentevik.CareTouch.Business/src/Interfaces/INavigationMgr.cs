using System;
using System.Reactive;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Navigation between the screens of the application, as the view models ask for it.
    /// </summary>
    public interface INavigationMgr
    {
        /// <summary>
        /// Signals each time another screen is shown.
        /// </summary>
        IObservable<Unit> NewFragmentSelected { get; }

        void CloseApplicationUI();

        void ExitCurrentView();

        void DisplayTextMessagesScreen(TextMessagesScreenArguments args, bool clearBackStack = true);

        void DisplayStatusScreen(bool clearBackStack = true);

        void DisplaySinglePatientViewScreen(SinglePatientViewArguments args, bool isExternallyLaunched = false);

        void DisplayUnitInfoScreen(string unitLabel, string institutionName);

        void DisplaySaveWavestripScreen(SaveWavestripArguments args);

        void DisplayConversation(ConversationScreenArguments arguments);

        void DisplayLiveViewScreen(LiveDataViewArguments args, bool isExternallyLaunched = false);

        void DisplaySortFilterPopup(SortFilterPopupArguments args, EventsViewModel eventsViewModel);

        void DisplayAssignmentsSettingsPopup();

        void DisplayChangePasswordScreen(ChangePasswordScreenArguments args);

        /// <summary>
        /// Opens the url outside the application; false when it could not be opened.
        /// </summary>
        bool DisplayNeolookWebpage(string url);
    }
}
