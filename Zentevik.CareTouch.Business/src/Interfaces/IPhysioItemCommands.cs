namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// What a numeric or wave tile asks of the list that holds it.
    /// </summary>
    public interface IPhysioItemCommands
    {
        void RemovePhysioItem(uint physioId);

        void GetAvailableControls(object physioObject);
    }
}
