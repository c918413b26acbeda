using AndroidX.RecyclerView.Widget;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// This span size lookup gives bed sector items the full row width, and puts all other
    /// item types into single columns
    /// </summary>
    public class MyGridLayoutManagerSpanSizeLookup : GridLayoutManager.SpanSizeLookup
    {
        private readonly GridLayoutManager _gridMgr;
        private readonly MyAssignmentsViewModel _viewModel;

        public MyGridLayoutManagerSpanSizeLookup(MyAssignmentsViewModel vm, GridLayoutManager gridMgr)
        {
            _viewModel = vm;
            _gridMgr = gridMgr;
        }

        /// <summary>
        /// Positions outside the current items, or any item that is not a bed sector, take one
        /// column; a bed sector takes the whole row, for example 3 spans when there are 3 columns.
        /// </summary>
        public override int GetSpanSize(int position)
        {
            var items = _viewModel.ItemsToDisplay;
            // The bound check keeps the lookup safe when the layout asks about a position that the
            // list no longer contains after an update.
            if (position < items.Count && items[position].ItemType == MyAssignmentListItemType.BedSector)
            {
                return _gridMgr.SpanCount;
            }

            return 1;
        }
    }
}
