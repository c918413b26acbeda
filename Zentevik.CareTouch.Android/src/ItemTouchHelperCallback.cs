using AndroidX.RecyclerView.Widget;
using Zentevik.CareTouch.Business;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Hands the drags and swipes of a list's items to its view model: a drag reorders, a swipe
    /// removes, and the item being dragged is the selected one.
    /// </summary>
    public class ItemTouchHelperCallback : ItemTouchHelper.SimpleCallback
    {
        private readonly IDragDropAdapterHelper _adapterHelper;

        public ItemTouchHelperCallback(IDragDropAdapterHelper adapterHelper, int dragDirs, int swipeDirs) : base(dragDirs, swipeDirs)
        {
            _adapterHelper = adapterHelper;
        }

        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
        {
            return _adapterHelper.OnItemMove(viewHolder.AdapterPosition, target.AdapterPosition);
        }

        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            _adapterHelper.OnItemRemove(viewHolder.AdapterPosition);
        }

        public override void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState)
        {
            if (actionState == ItemTouchHelper.ActionStateDrag && viewHolder != null)
            {
                _adapterHelper.SetSelectedPosition(viewHolder.AdapterPosition);
            }

            base.OnSelectedChanged(viewHolder, actionState);
        }

        public override void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            // -1: the dropped item is no longer selected.
            _adapterHelper.SetSelectedPosition(-1);
            base.ClearView(recyclerView, viewHolder);
        }
    }
}
