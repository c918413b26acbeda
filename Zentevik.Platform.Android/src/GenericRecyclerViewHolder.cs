/*
 * Holds the views and extra objects of one RecyclerView row in maps keyed by int id, so binding
 * code can look them up without searching again. Call AddView first, then GetView and the
 * click-rotation methods, which silently do nothing for ids that were never added. Objects stored
 * with AddItem are owned by the holder. Replacing or disposing the holder disposes the stored
 * objects that are IDisposable, along with every stored view.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace Zentevik.Platform.Android
{
  public class GenericRecyclerViewHolder : RecyclerView.ViewHolder
  {
    public GenericRecyclerViewHolder(View mainView)
      : base(mainView)
    {
      _mainView = mainView;
      // The main view is stored under its own Id, so GetView(mainView.Id) works and Dispose also
      // disposes it.
      _views[_mainView.Id] = _mainView;
    }

    public View MainView => _mainView;

    public void AddView(int id)
    {
      // FindViewById may return null, and that null is stored as is. This is why Dispose uses a
      // null-conditional call.
      _views[id] = _mainView.FindViewById(id);
    }

    public T GetView<T>(int id) where T : View
    {
      // Throws KeyNotFoundException for an id that was never added, and InvalidCastException if
      // the stored view is not a T.
      return (T)_views[id];
    }

    public void AddItem(object item, int id)
    {
      // The old value under this id is disposed before it is overwritten, so the holder owns at
      // most one object per id.
      if (_otherItems.TryGetValue(id, out var existingItem))
      {
        if (existingItem is IDisposable ie)
          ie.Dispose();
      }

      _otherItems[id] = item;
    }

    public T GetItem<T>(int id)
    {
      if (_otherItems.TryGetValue(id, out var item))
        return (T)item;
      // A missing id yields null or zero, not an exception. A stored value of the wrong type still
      // fails the cast.
      return default(T);
    }

    protected override void Dispose(bool disposing)
    {
      // The flag makes the cleanup run only once, however many times Dispose is called.
      // base.Dispose is still called every time.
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
        // The handler maps are only cleared. Handlers stay attached to views until the views
        // themselves are disposed.
        _clickHandlers.Clear();
        _longClickHandlers.Clear();
        _isDisposed = true;
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Keeps at most one handler per view that is added through this method. Calling it with h1 and
    /// then h2 leaves only h2 subscribed, so a rebound row does not fire its earlier handler.
    /// Handlers attached elsewhere are left alone.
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

    /// <summary>
    /// Uses the same one-handler-per-view rotation as RotateEventHandler, but for LongClick and
    /// tracked in its own map.
    /// </summary>
    public void RotateLongClickHandler(int viewId, EventHandler<View.LongClickEventArgs> clickHandler)
    {
      if (_views.TryGetValue(viewId, out var view))
      {
        // remove previously added click handler
        if (_longClickHandlers.TryGetValue(viewId, out var eventHandler))
        {
          view.LongClick -= eventHandler;
        }

        // add new click handler
        view.LongClick += clickHandler;
        _longClickHandlers[viewId] = clickHandler;
      }
    }

    private readonly Dictionary<int, View> _views = new Dictionary<int, View>();
    private readonly Dictionary<int, object> _otherItems = new Dictionary<int, object>();
    private readonly Dictionary<int, EventHandler> _clickHandlers = new Dictionary<int, EventHandler>();
    private readonly Dictionary<int, EventHandler<View.LongClickEventArgs>> _longClickHandlers = new Dictionary<int, EventHandler<View.LongClickEventArgs>>();
    private readonly View _mainView;
    private bool _isDisposed;
  }
}
