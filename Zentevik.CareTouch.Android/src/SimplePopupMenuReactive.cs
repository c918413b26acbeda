/*
 * Wraps an Android popup menu so its entries follow a read-only observable collection of menu
 * items. The constructor feeds that collection into a SourceList through its change set. Show
 * subscribes to the list and rebuilds the whole menu on each change, and dismissing the popup
 * drops that subscription. Clicks are mapped from menu ids back to items and passed to the click
 * handler.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using Android.Content;
using Android.Runtime;
using Zentevik.CareTouch.Business;
using Widget = Android.Widget;
using Android.Views;
using DynamicData;
using DynamicData.Binding;
using System.Collections.ObjectModel;

namespace Zentevik.CareTouch.Android
{
    public class SimplePopupMenuReactive : Widget.PopupMenu, Widget.PopupMenu.IOnMenuItemClickListener, Widget.PopupMenu.IOnDismissListener
    {
        readonly CompositeDisposable _disposables = new CompositeDisposable();
        readonly ISimplePopupMenuItemClickHandler _clickHandler;
        readonly SourceList<ISimplePopupMenuItem> _menuItemsList;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _disposables.Dispose();
            }
            base.Dispose(disposing);
        }

        public SimplePopupMenuReactive(Context context, View parent, ReadOnlyObservableCollection<ISimplePopupMenuItem> menuItems, ISimplePopupMenuItemClickHandler clickHandler) : base(context, parent)
        {
            _clickHandler = clickHandler;
            SetOnMenuItemClickListener(this);
            SetOnDismissListener(this);

            // Fed from the collection's change set, so items added or removed later still reach
            // the menu while it is open.
            _menuItemsList = new SourceList<ISimplePopupMenuItem>(menuItems.ToObservableChangeSet());
        }

        public override void Show()
        {
            // Each emitted snapshot replaces every menu entry; an empty snapshot closes the popup
            // instead.
            _menuItemsList.Connect()
                          .ToCollection()
                          .Subscribe((menuItems) =>
                          {
                              if (menuItems.Count == 0)
                              {
                                  Dismiss();
                                  return;
                              }

                              //inflate menu
                              Menu.Clear();
                              for (int index = 0; index < menuItems.Count; index++)
                              {
                                  var item = menuItems.ElementAt(index);
                                  // Group 0, the item's id so clicks can be mapped back, and the
                                  // list index as order, keeping the collection's order on screen.
                                  Menu.Add(0, item.ItemId, index, item.Name);
                              }
                          })
                          .DisposeWith(_disposables);

            base.Show();

            // Checked again after showing so a popup with no items closes at once.
            if (_menuItemsList.Count == 0)
            {
                Dismiss();
                return;
            }
        }

        #region Popup menu metghods
        public bool OnMenuItemClick(IMenuItem item)
        {
            // First throws if no item carries the clicked id, for example after the item was
            // removed from the collection.
            var clickedItem = _menuItemsList.Items.First(x => x.ItemId == item.ItemId);
            return _clickHandler.OnPopupMenuItemClicked(clickedItem);
        }

        public void OnDismiss(Widget.PopupMenu menu)
        {
            // Clear disposes the Show subscription but leaves the CompositeDisposable usable, so a
            // later Show can subscribe again.
            _disposables.Clear();
        }
        #endregion
    }
}
