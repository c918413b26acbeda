/*
 * Caches views and extra objects by int id for a list item, in the same way as
 * GenericRecyclerViewHolder. Here each view is found in a container passed to every AddView call,
 * there is no main view, and only click handlers are rotated. On dispose it disposes each
 * disposable item and each stored view once, then clears its maps.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Java.Lang;

namespace Zentevik.Platform.Android
{
  public class GenericViewHolder : Java.Lang.Object
  {
    private readonly Dictionary<int, View> _views = new Dictionary<int, View>();
    private readonly Dictionary<int, object> _otherItems = new Dictionary<int, object>();
    private readonly Dictionary<int, EventHandler> _clickHandlers = new Dictionary<int, EventHandler>();
    private bool _isDisposed;

    public void AddView(View containerView, int id)
    {
      // Views can come from different containers. A lookup that fails stores null under the id.
      _views[id] = containerView.FindViewById(id);
    }

    public T GetView<T>(int id) where T : View
    {
      // Throws KeyNotFoundException for an id that was never added.
      return (T)_views[id];
    }

    public  void AddItem(object item, int id)
    {
      if (_otherItems.TryGetValue(id, out var existingItem))
      {
        if (existingItem is IDisposable ie)
          ie.Dispose();
      }

      // Any disposable value previously stored under this id is disposed before it is replaced.
      _otherItems[id] = item;
    }

    public T GetItem<T>(int id)
    {
      if (_otherItems.TryGetValue(id, out var item))
        return (T)item;
      // An unknown id returns default(T) rather than throwing.
      return default(T);
    }

    protected override void Dispose(bool disposing)
    {
      if (!_isDisposed)
      {
        foreach (var item in _otherItems.Values)
        {
          if (item is IDisposable ie)
            ie.Dispose();
        }

        foreach (var view in _views.Values)
        {
          view?.Dispose();
        }

        _otherItems.Clear();
        _views.Clear();
        // Cleared handlers are not unsubscribed from their views.
        _clickHandlers.Clear();
        _isDisposed = true;
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Unsubscribes the handler this method last attached to the view, then attaches and records
    /// the new one. Ids that were never added are ignored.
    /// </summary>
    public void RotateEventHandler(int viewId, EventHandler clickHandler)
    {
      if (_views.TryGetValue(viewId, out var view))
      {
        // remove previously added click handler
        if (_clickHandlers.TryGetValue(viewId, out var eventHandler))
        {
          view.Click -= eventHandler;
        }

        // add new click handler
        view.Click += clickHandler;
        _clickHandlers[viewId] = clickHandler;
      }
    }
  }
}
