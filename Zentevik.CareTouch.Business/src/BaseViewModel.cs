/*
 * Tracks whether the bound view is shown and owns two subscription groups: HiddenStateDisposables
 * is emptied each time the view is hidden, while Disposables lasts until Dispose. The view layer
 * calls OnViewVisibleBase and OnViewHiddenBase, which update IsViewVisible before running the
 * overridable hooks.
 */
using System;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive.Disposables;

namespace Zentevik.CareTouch.Business
{
    public class BaseViewModel : ReactiveObject, IDisposable
    {
        protected virtual void Dispose( bool isCalledByUser )
        {
            // The subscription groups are disposed only on the explicit Dispose path.
            if( isCalledByUser )
            {
                HiddenStateDisposables.Dispose();
                Disposables.Dispose();
            }
        }

        [Reactive]
        public bool IsViewVisible { get; private set; }
        public IAlertHandler AlertHandler { get; set; }
        public INavigationMgr NavigationMgr { get; set; }
        public CompositeDisposable Disposables { get; } = new CompositeDisposable();
        public CompositeDisposable HiddenStateDisposables { get; } = new CompositeDisposable();

        public BaseViewModel()
        {
        }

        public void OnViewVisibleBase()
        {
            IsViewVisible = true;
            OnViewVisible();
        }

        // To be overridden by derived classes
        public virtual void OnViewVisible()
        {
        }

        public void OnViewHiddenBase()
        {
            IsViewVisible = false;
            // Clear disposes the current items but leaves the group usable, so subscriptions added
            // on the next show still work; Dispose would make later additions be disposed at once.
            HiddenStateDisposables.Clear();
            OnViewHidden();
        }

        // To be overridden by derived classes
        public virtual void OnViewHidden()
        {
        }

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }
    }
}
