using Android.Content;
using Android.Util;
using AndroidX.RecyclerView.Widget;
using DynamicData.Binding;
using Zentevik.CareTouch.Business;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// A row of the live numerics of one bed, for a bed's tile: the numerics can't be pressed,
    /// moved or removed here.
    /// </summary>
    public class MultiPhysioNumericsView : RecyclerView
    {
        private readonly NumericRendererViewModel _viewModel;
        private readonly PhysioNumericListAdapter _adapter;
        private bool _isDisposed;

        public MultiPhysioNumericsView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Numerics that can't be pressed never ask for a popup menu, so no viewer is given.
            _viewModel = new NumericRendererViewModel(new NumericRendererViewArguments { AreNumericsPressable = false }, null);
            _adapter = new PhysioNumericListAdapter(_viewModel.NumericItemsCollection.ToObservableChangeSet(), false);
            SetLayoutManager(new LinearLayoutManager(context, LinearLayoutManager.Horizontal, false));
            SetAdapter(_adapter);
        }

        /// <summary>
        /// Shows the numerics of this bed; null shows none.
        /// </summary>
        public void SetBedSubscriber(SingleBedSubscriber bedSubscriber)
        {
            _viewModel.UpdateBedSubscriber(bedSubscriber);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_isDisposed)
            {
                _isDisposed = true;
                SetAdapter(null);
                _adapter.ClearViews();
                _adapter.Dispose();
                _viewModel.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
