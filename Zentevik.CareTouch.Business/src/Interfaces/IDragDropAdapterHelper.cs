namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Reordering, removing and selecting the items of a list by position, as a drag and drop
    /// list view reports them.
    /// </summary>
    public interface IDragDropAdapterHelper
    {
        bool OnItemMove(int from, int to);

        void OnItemRemove(int position);

        void SetSelectedPosition(int position);
    }
}
