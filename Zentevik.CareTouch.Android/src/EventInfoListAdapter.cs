/*
 * Drives a RecyclerView of events from an events view model. The constructor subscribes to the
 * view model's insert, remove, change, move, range and reset streams and forwards each to the
 * matching Notify call, so the list updates item by item. Rows come in two layouts: event rows,
 * and header rows for any other item type. OnCreateViewHolder builds them and OnBindViewHolder
 * fills text, colours, weights, visibility and handlers that call back into the view model.
 * Dispose ends the subscriptions and disposes every holder created.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform;
using Zentevik.Platform.Android;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using System.Reactive.Disposables;
using AppResources = Zentevik.CareTouch.Business.Resources.Resx.AppResx;

namespace Zentevik.CareTouch.Android
{
    public class EventInfoListAdapter : RecyclerView.Adapter
    {
	    /// <summary>
	    /// Must agree with the positions the view model reports in its change streams.
	    /// </summary>
	    public override int ItemCount => _viewModel.EventCount;

	    /// <summary>
	    /// Subscriptions are disposed first, so view model events stop reaching this adapter before
	    /// its context, inflater and holders are dropped.
	    /// </summary>
	    protected override void Dispose(bool disposing)
	    {
		    if (!_isDisposed)
		    {
			    _subscriptionDisposables.Dispose();
				_inflater = null;
				_context = null;
				ClearViews();
				_isDisposed = true;
			}

		    base.Dispose(disposing);
	    }

	    private readonly EventsViewModel _viewModel;
	    private AppCompatActivity _context;
	    private LayoutInflater _inflater;
	    /// <summary>
	    /// The dimension is read in pixels and truncated to int by the cast.
	    /// </summary>
	    private readonly int _checkableAreaInPixels;
		/// <summary>
		/// Every holder built in OnCreateViewHolder, kept so ClearViews can dispose it.
		/// </summary>
		private readonly List<GenericRecyclerViewHolder> _viewHolders = new List<GenericRecyclerViewHolder>();
		private readonly CompositeDisposable _subscriptionDisposables = new CompositeDisposable();
		private bool _isDisposed;

		public EventInfoListAdapter(AppCompatActivity context, EventsViewModel viewModel)
		{
			_context = context;
			_viewModel = viewModel;

			_inflater = (LayoutInflater) _context.GetSystemService(Context.LayoutInflaterService);
			_checkableAreaInPixels = (int)_context.Resources.GetDimension(Resource.Dimension.msd_touchable_event_size);

			// Each subscription is added to the composite so Dispose can end them all at once.
			_viewModel.EventInserted.Subscribe(x => NotifyItemInserted(x))
				.DisposeWith(_subscriptionDisposables);

			_viewModel.EventRemoved.Subscribe(x => NotifyItemRemoved(x))
				.DisposeWith(_subscriptionDisposables);

			_viewModel.EventChanged.Subscribe(x => NotifyItemChanged(x))
				.DisposeWith(_subscriptionDisposables);

			// Key is the from position and Value the to position.
			_viewModel.EventMoved.Subscribe(x => NotifyItemMoved(x.Key, x.Value))
				.DisposeWith(_subscriptionDisposables);

			// Key is the start position and Value the number of items changed.
			_viewModel.EventsRangeChanged.Subscribe(x => NotifyItemRangeChanged(x.Key, x.Value))
				.DisposeWith(_subscriptionDisposables);

			_viewModel.EventsDataSetChanged.Subscribe(x => NotifyDataSetChanged())
				.DisposeWith(_subscriptionDisposables);
		}

		public void ClearViews()
		{
			foreach (var viewHolder in _viewHolders)
			{
				viewHolder.Dispose();
			}
			_viewHolders.Clear();
		}

		/// <summary>
		/// The view model's item type enum is returned as an int; OnCreateViewHolder maps Event to
		/// the event layout and every other value to the header layout.
		/// </summary>
		public override int GetItemViewType(int position)
		{
			return (int)_viewModel.GetEventListItemTypeAt(position);
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			GenericRecyclerViewHolder holder;

			if (viewType == (int) EventListItemType.Event)
			{
				holder = new GenericRecyclerViewHolder(_inflater.Inflate(Resource.Layout.ListRowEvent, parent, false));
				holder.AddView(Resource.Id.cbxSelect);
				holder.AddView(Resource.Id.txtListRowMainText);
				holder.AddView(Resource.Id.txtEventLocationText);
				holder.AddView(Resource.Id.txtPatientName);
				holder.AddView(Resource.Id.txtDateTime);
				holder.AddView(Resource.Id.eventNotificationOnImage);
				holder.AddView(Resource.Id.imgIcon);
				// Decided once per holder from the display mode: the notification icon is hidden
				// in the patient local notification list.
				ViewHelper.SetIsVisible(holder.GetView<ImageView>(Resource.Id.eventNotificationOnImage),
					_viewModel.EventDisplayMode != EventDisplayModes.PatientLocalNotificationList, ViewStates.Gone);
			}
			else
			{
				holder = new GenericRecyclerViewHolder(_inflater.Inflate(Resource.Layout.ListRowSectionHeader, parent, false));
				holder.AddView(Resource.Id.cbxSelect);
				holder.AddView(Resource.Id.txtListRowMainText);
				holder.AddView(Resource.Id.txtListRowDay);
				holder.AddView(Resource.Id.txtDateTime);
				// The day text is set once here; binding only recolours and reweights it.
				holder.GetView<TextView>(Resource.Id.txtListRowDay).Text = AppResx.MissingDataWarning;
			}

			if (_viewModel.AreEventSelectable)
			{
				// Applied at creation time, so holders made before events become selectable keep
				// the default touch area.
				ViewHelper.SetTouchArea(holder.GetView<CheckBox>(Resource.Id.cbxSelect), 0, 0, _checkableAreaInPixels, 1000);
			}

			_viewHolders.Add(holder);
			return holder;
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var eventHolder = holder as GenericRecyclerViewHolder;
			var itemViewModel = _viewModel.GetEventViewModelAt(position);

			// Handlers capture the item's EventId rather than its position, so a click acts on the
			// bound event even if the item moves later.
			eventHolder.RotateEventHandler(Resource.Id.cbxSelect, (sender, args) =>
			{
				_viewModel.SetSelected(itemViewModel.EventId);
			});

			eventHolder.RotateEventHandler(eventHolder.MainView.Id, (sender, args) =>
			{
				_viewModel.OnEventClicked(itemViewModel.EventId);
			});

			// A long press selects, like tapping the checkbox, while a short click on the row
			// opens the event.
			eventHolder.RotateLongClickHandler(eventHolder.MainView.Id, (sender, args) =>
			{
				_viewModel.SetSelected(itemViewModel.EventId);
			});

			if (itemViewModel.ViewType == EventListItemType.Event)
			{
				var txtEventText = eventHolder.GetView<TextView>(Resource.Id.txtListRowMainText);
				var txtLocationText = eventHolder.GetView<TextView>(Resource.Id.txtEventLocationText);
				var txtPatientName = eventHolder.GetView<TextView>(Resource.Id.txtPatientName);
				var txtDateTime = eventHolder.GetView<TextView>(Resource.Id.txtDateTime);
				var eventSeverityImage = eventHolder.GetView<ImageView>(Resource.Id.imgIcon);
				var eventCheckBox = eventHolder.GetView<CheckBox>(Resource.Id.cbxSelect);
				var eventNotificationImageView = eventHolder.GetView<ImageView>(Resource.Id.eventNotificationOnImage);

				// Checked state and checkbox visibility are reset on every bind because holders
				// are reused across items.
				eventCheckBox.Checked = itemViewModel.IsChecked;
				ViewHelper.SetIsVisible(eventCheckBox, itemViewModel.IsCheckBoxVisible, ViewStates.Gone);

				ViewHelper.SetIsVisible(eventNotificationImageView, itemViewModel.DisplayLocalNotificationIcon, ViewStates.Invisible);

				txtLocationText.Text = itemViewModel.LocationString;
				txtPatientName.Text = itemViewModel.PatientString;
				txtEventText.Text = itemViewModel.MainTextString;
				txtDateTime.Text = itemViewModel.DateTimeString;

				// Color.ParseColor throws on a string it cannot parse.
				var defaultColor = Color.ParseColor(itemViewModel.DefaultTextColor);
				txtLocationText.SetTextColor(Color.ParseColor(itemViewModel.LocationStringColor));
				txtPatientName.SetTextColor(defaultColor);
				txtEventText.SetTextColor(defaultColor);
				txtDateTime.SetTextColor(defaultColor);

				// Must follow the Text assignment above. Location is shown only when bed labels
				// are not hidden and the text is not empty.
				ViewHelper.SetIsVisible(txtLocationText, !itemViewModel.IsBedLabelHidden && !string.IsNullOrEmpty(txtLocationText.Text), ViewStates.Gone);
				ViewHelper.SetIsVisible(txtPatientName, !itemViewModel.IsBedLabelHidden, ViewStates.Gone);

				// Unread events show the main text and patient name in bold.
				if (itemViewModel.IsRead)
				{
					txtEventText.SetTypeface(null, TypefaceStyle.Normal);
					txtPatientName.SetTypeface(null, TypefaceStyle.Normal);
				}
				else
				{
					txtEventText.SetTypeface(null, TypefaceStyle.Bold);
					txtPatientName.SetTypeface(null, TypefaceStyle.Bold);
				}
				
				var severityImageResource = ResourceHelper.GetSeverityImageResource(itemViewModel.Severity, false);
				eventSeverityImage.SetImageResource(severityImageResource);
			}
			else if (itemViewModel.ViewType == EventListItemType.DateHeader)
			{
				var txtEventText = eventHolder.GetView<TextView>(Resource.Id.txtListRowMainText);
				var txtEventTextDay = eventHolder.GetView<TextView>(Resource.Id.txtListRowDay);
				var txtRowDate = eventHolder.GetView<TextView>(Resource.Id.txtDateTime);
				var eventCheckBox = eventHolder.GetView<CheckBox>(Resource.Id.cbxSelect);

				eventCheckBox.Checked = itemViewModel.IsChecked;
				ViewHelper.SetIsVisible(eventCheckBox, itemViewModel.IsCheckBoxVisible, ViewStates.Gone);

				txtEventText.Text = itemViewModel.MainTextString;
				txtRowDate.Text = itemViewModel.DateTimeString;

				var defaultColor = Color.ParseColor(itemViewModel.DefaultTextColor);
				txtEventText.SetTextColor(defaultColor);
				txtEventTextDay.SetTextColor(defaultColor);
				txtRowDate.SetTextColor(defaultColor);
				if (itemViewModel.IsRead)
				{
					txtEventText.SetTypeface(null, TypefaceStyle.Normal);
					txtEventTextDay.SetTypeface(null, TypefaceStyle.Normal);
				}
				else
				{
					txtEventText.SetTypeface(null, TypefaceStyle.Bold);
					txtEventTextDay.SetTypeface(null, TypefaceStyle.Bold);
				}
			}
		}
	}
}
