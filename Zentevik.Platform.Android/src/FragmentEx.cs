/*
 * Base fragment that ties Rx subscriptions to lifecycle stages and either runs or queues work
 * depending on whether it is started. _isActive is true between OnStart and OnStop: RunOrQueue
 * runs actions at once then, and otherwise stores them for the next OnStart. While resumed inside
 * an ActivityEx host, it registers a visibility-gated back-press handler and the optional
 * user-interaction action, and removes both on pause. A stopwatch restarted in OnStart lets
 * OnResume call OnRefreshView when more than eight seconds have passed.
 */
using AndroidX.Fragment.App;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reactive.Disposables;

namespace Zentevik.Platform.Android
{
    public class FragmentEx : Fragment
    {
        private readonly List<Action> _actionsToPerformAfterLoad = new List<Action>();
        private readonly object _lock = new object();
        private readonly Stopwatch _stopwatch = new Stopwatch();
        private Action _handleUserInteractionAction;
        private bool _isActive;

        protected CompositeDisposable OnDestroyViewDisposables { get; set; } = new CompositeDisposable();

        protected CompositeDisposable OnStopDisposables { get; set; } = new CompositeDisposable();

        protected CompositeDisposable OnPauseDisposables { get; set; } = new CompositeDisposable();

        protected Action HandleUserInteractionAction
        {
            get { return _handleUserInteractionAction; }
            set { _handleUserInteractionAction = value; }
        }

        /// <summary>
        /// Only a visible fragment may claim a back press. Passing this same method group in
        /// OnResume and OnPause yields equal delegates, so Remove finds the one that was added.
        /// </summary>
        private bool HandleBackButtonIfVisible()
        {
            return IsVisible && HandleBackButtonPress();
        }

        /// <summary>
        /// The second _isActive check on the UI thread drops actions that were posted before OnStop
        /// but would run after it.
        /// </summary>
        protected void RunOnUiThread(Action action)
        {
            lock (_lock)
            {
                if (_isActive)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        lock (_lock)
                        {
                            if (_isActive)
                            {
                                action();
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Returns true if the action ran now and false if it was queued. Queued actions run in
        /// order, under _lock, on the next OnStart.
        /// </summary>
        protected bool RunOrQueue(Action action)
        {
            lock (_lock)
            {
                if (_isActive)
                {
                    action();
                    return true;
                }
                else
                {
                    _actionsToPerformAfterLoad.Add(action);
                    return false;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                OnPauseDisposables.Dispose();
                OnStopDisposables.Dispose();
                OnDestroyViewDisposables.Dispose();
            }

            base.Dispose(disposing);
        }

        protected virtual bool HandleBackButtonPress()
        {
            return false;
        }

        protected virtual void OnRefreshView()
        {
        }

        public override void OnStart()
        {
            lock (_lock)
            {
                _isActive = true;

                // Queued actions run while _lock is held and before base.OnStart, then the queue
                // is emptied.
                _actionsToPerformAfterLoad.ForEach((action) => action());
                _actionsToPerformAfterLoad.Clear();
            }
            _stopwatch.Restart();

            base.OnStart();
        }

        public override void OnResume()
        {
            var currentActivity = Activity as ActivityEx;
            if (currentActivity != null)
            {
                currentActivity.AddBackPressAction(HandleBackButtonIfVisible);
                if (_handleUserInteractionAction != null)
                {
                    currentActivity.SetUserInteractionAction(_handleUserInteractionAction);
                }
            }

            // Example: started at 0 s, paused at 3 s and resumed at 10 s gives 10000 ms, which is
            // over 8000, so the view refreshes and the stopwatch restarts. A resume right after
            // OnStart sees almost 0 ms and skips the refresh.
            if (_stopwatch.ElapsedMilliseconds > 8000)
            {
                _stopwatch.Restart();
                OnRefreshView();
            }

            base.OnResume();
        }

        public override void OnPause()
        {
            var currentActivity = Activity as ActivityEx;
            if (currentActivity != null)
            {
                currentActivity.RemoveBackPressAction(HandleBackButtonIfVisible);
                if (_handleUserInteractionAction != null)
                {
                    currentActivity.RemoveUserInteractionAction(_handleUserInteractionAction);
                }
            }

            OnPauseDisposables.Clear();
            base.OnPause();
        }

        public override void OnStop()
        {
            _actionsToPerformAfterLoad.Clear();

            OnStopDisposables.Clear();
            lock (_lock)
            {
                // Once this is false, anything passed to RunOrQueue waits in the queue for the
                // next OnStart.
                _isActive = false;
            }
            base.OnStop();
        }

        public override void OnDestroyView()
        {
            OnDestroyViewDisposables.Clear();
            base.OnDestroyView();
        }
    }
}
