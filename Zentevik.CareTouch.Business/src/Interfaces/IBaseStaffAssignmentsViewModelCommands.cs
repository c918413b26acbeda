namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// What the rows of the staff assignments screen ask of the screen's view model.
    /// </summary>
    public interface IBaseStaffAssignmentsViewModelCommands
    {
        void SetRoleAsAssigned(string roleId, string unitId);

        void ToggleUnitExpand(string unitId, bool requestLocations);

        void ClearUnitAssignments(string unitId, string unitName);

        void NavitateToUnitInfo(string unit, string institution);

        void NavitateToBedInfo(SinglePatientViewArguments args);

        void NavitateToMyStatus();

        void FavoriteAllBedsInUnit(string unitId);
    }
}
