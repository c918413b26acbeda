namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Navigation to the screens that can be opened from any activity, including from outside the
    /// application.
    /// </summary>
    public interface ICoreNavigationMgr
    {
        void CloseApplicationUI();

        void DisplaySinglePatientViewScreen(SinglePatientViewArguments args, bool isExternallyLaunched = false);

        void DisplayLiveViewScreen(LiveDataViewArguments args, bool isExternallyLaunched = false);

        void DisplayEulaScreen();

        void DisplayConfigurationScreen();

        void DisplayLoginScreen();

        void DisplayEventDetailsScreen(EventDetailsPopupArguments args);
    }
}
