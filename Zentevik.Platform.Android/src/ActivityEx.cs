/*
 * Base activity that ties Rx subscriptions to lifecycle stages and lets other code hook the back
 * button and user interaction. Subscriptions added to OnPauseDisposables, OnStopDisposables or
 * OnDestroyDisposables are disposed when the matching callback runs. The containers themselves
 * stay usable for the next cycle. Back-press handlers are asked in order before the default
 * handling runs. FragmentEx adds its handler and its optional user-interaction action in OnResume
 * and removes them in OnPause.
 */
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Zentevik.Platform.Android;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

namespace Zentevik.Platform.Android
{
    public class ActivityEx : AppCompatActivity
    {
        protected CompositeDisposable OnDestroyDisposables { get; set; } = new CompositeDisposable();

        protected CompositeDisposable OnStopDisposables { get; set; } = new CompositeDisposable();

        protected CompositeDisposable OnPauseDisposables { get; set; } = new CompositeDisposable();

        protected List<Action> UserInteractionActions { get; } = new List<Action>();

        protected List<Func<bool>> BackButtonPressHandlers { get; } = new List<Func<bool>>();

        /// <summary>
        /// Handlers run in registration order, and the first one that returns true stops the loop,
        /// so later handlers are not called. An empty list returns false.
        /// </summary>
        protected bool IsBackButtonHandled()
        {
            foreach (Func<bool> handler in BackButtonPressHandlers)
            {
                if (handler())
                {
                    return true;
                }
            }

            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose, unlike Clear, leaves each container disposed, so anything added to it
                // afterwards is disposed at once.
                OnPauseDisposables.Dispose();
                OnStopDisposables.Dispose();
                OnDestroyDisposables.Dispose();
            }

            base.Dispose(disposing);
        }

        protected override void OnPause()
        {
            // Clear disposes the current subscriptions but keeps the container open for
            // subscriptions added after the next resume.
            OnPauseDisposables.Clear();
            base.OnPause();
        }

        protected override void OnStop()
        {
            OnStopDisposables.Clear();
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            OnDestroyDisposables.Clear();
            base.OnDestroy();
        }

        public override void OnUserInteraction()
        {
            UserInteractionActions.ForEach((action) => action());

            base.OnUserInteraction();
        }

        public override void OnBackPressed()
        {
            // When any handler claims the press, the base back handling is skipped entirely.
            if (IsBackButtonHandled())
            {
                return;
            }

            base.OnBackPressed();
        }

        public void AddBackPressAction(Func<bool> backPressAction)
        {
            BackButtonPressHandlers.Add(backPressAction);
        }

        public void RemoveBackPressAction(Func<bool> backPressAction)
        {
            BackButtonPressHandlers.Remove(backPressAction);
        }

        /// <summary>
        /// This adds rather than replaces, so several actions can be registered and all of them run
        /// on each interaction. Removal matches by delegate equality.
        /// </summary>
        public void SetUserInteractionAction(Action userInteractionAction)
        {
            UserInteractionActions.Add(userInteractionAction);
        }

        public void RemoveUserInteractionAction(Action userInteractionAction)
        {
            UserInteractionActions.Remove(userInteractionAction);
        }
    }
}
