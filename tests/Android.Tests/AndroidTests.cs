/*
 * Runs Android dialog, view holder and Imprivata tests against in-process platform objects. Dialog
 * tests start an activity with StartActivity, find the shown dialog through
 * PlatformHost.ShowingDialogs, press its buttons and check the dismissal status it reports. Test
 * parallelization is turned off for the whole assembly because PlatformHost.Resources and
 * PlatformHost.ShowingDialogs are static and every test shares them. The Imprivata tests call
 * IMdaIdentityServiceStub.Proxy against one of two remotes: an in-process stub that only opens
 * sessions, or a raw Binder that records the parcel it is sent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Com.Imprivata.Imda.Sdk.Aidl;
using AndroidX.AppCompat.App;
using Xunit;
using Zentevik.CareTouch.Android.Imprivata;
using Zentevik.Platform.Android;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Android.Tests
{
    public class DialogTests
    {
        /// <summary>
        /// Sets the layout resources before the activity exists, then moves the activity through
        /// create, start and resume so dialogs and fragments can be shown on it. Each call makes a
        /// new activity.
        /// </summary>
        private static AppCompatActivity StartActivity()
        {
            PlatformHost.Resources = new LayoutFiles();
            var activity = new AppCompatActivity();
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            return activity;
        }

        [Fact]
        public void ProgressDialogExReportsCancelWhenItsCancelButtonIsTapped()
        {
            using var dialog = new ProgressDialogEx(StartActivity());
            DismissedStatusEventArgs dismissed = null;
            dialog.Dismissed += (sender, args) => dismissed = args;
            dialog.SetCancelButton("Cancel");
            dialog.Start();

            // The dialog that Start put up is the last entry of ShowingDialogs, and its cancel
            // button is found by id in that window's view tree.
            var cancelButton = (Button)PlatformHost.ShowingDialogs[^1].Window.DecorView.FindViewById(Zentevik.Platform.Android.Resource.Id.ProgressDialogExButtonCancel);
            cancelButton.PerformClick();

            // This line assumes Dismissed was raised inside PerformClick. If it was not, dismissed
            // is still null here.
            Assert.Equal(DialogDismissStatuses.Cancel, dismissed.Status);
            Assert.False(dialog.IsShowing);
        }

        [Fact]
        public async Task ProgressDialogExReportsTimeoutWhenNoAnswerComes()
        {
            // The second argument, 100, is small enough that the dismissal should come well inside
            // the five-second wait below.
            using var dialog = new ProgressDialogEx(StartActivity(), 100);
            // A TaskCompletionSource lets the test await the event. TrySetResult, unlike
            // SetResult, does not throw if Dismissed is raised a second time.
            var dismissed = new TaskCompletionSource<DismissedStatusEventArgs>();
            dialog.Dismissed += (sender, args) => dismissed.TrySetResult(args);
            dialog.Start();

            var args = await dismissed.Task.WaitAsync(TimeSpan.FromSeconds(5));

            Assert.Equal(DialogDismissStatuses.Timeout, args.Status);
        }

        [Fact]
        public void ProgressDialogExTakesItsDialogOffTheScreenWhenRestartedOrDisposed()
        {
            // Not wrapped in using, because the explicit Dispose below is one of the steps under
            // test.
            var dialog = new ProgressDialogEx(StartActivity());
            dialog.Start();
            var first = PlatformHost.ShowingDialogs[^1];
            // Starting again has to replace the first dialog rather than stack a second one on top
            // of it.
            dialog.Start();
            var second = PlatformHost.ShowingDialogs[^1];

            Assert.False(first.IsShowing);
            dialog.Dispose();
            Assert.False(second.IsShowing);
            // Dispose also has to remove the dialog from the shared list. Otherwise a later test
            // would pick it up as ShowingDialogs[^1].
            Assert.DoesNotContain(second, PlatformHost.ShowingDialogs);
        }

        [Fact]
        public void SimpleDialogFragmentExRunsTheTappedButtonsHandlerAndReportsDismissal()
        {
            var activity = StartActivity();
            var fragment = new SimpleDialogFragmentEx("Title", "Message", "OK");
            bool positiveTapped = false;
            bool dismissed = false;
            // The handler records true only when it is called for the positive button.
            fragment.SetPositiveHandler((sender, args) => positiveTapped = args.Which == (int)DialogButtonType.Positive);
            fragment.Dismissed += (sender, args) => dismissed = true;
            fragment.Show(activity.SupportFragmentManager, "SimpleDialogFragmentEx");
            // Show only schedules the fragment transaction. Running the transaction now creates
            // fragment.Dialog, which the click below needs.
            activity.SupportFragmentManager.ExecutePendingTransactions();

            ((AlertDialog)fragment.Dialog).GetButton((int)DialogButtonType.Positive).PerformClick();
            // Runs the dismissal's transaction so that IsAdded reflects the removal.
            activity.SupportFragmentManager.ExecutePendingTransactions();

            Assert.True(positiveTapped);
            Assert.True(dismissed);
            Assert.False(fragment.IsAdded);
        }
    }

    public class ViewHolderTests
    {
        [Fact]
        public void ViewHoldersCanBeDisposedAfterAddingAnIdTheLayoutLacks()
        {
            // The id 12345 is added to holders whose layouts contain no such view. The test passes
            // if neither Dispose throws.
            var context = new AppCompatActivity();
            var recyclerHolder = new GenericRecyclerViewHolder(new LinearLayout(context));
            recyclerHolder.AddView(12345);
            var holder = new GenericViewHolder();
            holder.AddView(new LinearLayout(context), 12345);

            recyclerHolder.Dispose();
            holder.Dispose();
        }
    }

    public class ImprivataTests
    {
        [Fact]
        public async Task InitWithoutTheIdentityAppLeavesTheApiUnavailableWithEmptyCredentials()
        {
            using var api = new ImprivataApi();

            api.Init();
            using var credentials = await api.GetCurrentUserInfo();

            Assert.False(api.IsAvailable);
            // The credentials must be empty rather than null, because their lengths are read
            // directly.
            Assert.Equal(0, credentials.Username.Length);
            Assert.Equal(0, credentials.Password.Length);
        }

        [Fact]
        public void OpenCriticalAlarmSessionHandsTheServicesSessionBackToTheCaller()
        {
            // The proxy wraps an in-process stub, so the call reaches SessionService, which fills
            // the output bundle.
            var proxy = new IMdaIdentityServiceStub.Proxy(new SessionService());
            var output = new Bundle();

            long result = proxy.OpenCriticalAlarmSession(output);

            Assert.Equal(0, result);
            Assert.Equal("session-1", output.GetString("sessionUuid"));
        }

        [Fact]
        public void GetUserCredentialsBundleSendsThePlainJavaListsFieldNames()
        {
            var remote = new FieldsBinder();
            var proxy = new IMdaIdentityServiceStub.Proxy(remote);

            // A null bundle is passed in. The 0 that comes back is the long that FieldsBinder
            // writes into its reply.
            Assert.Equal(0, proxy.GetUserCredentialsBundle(new JavaList { "username" }, null));
            Assert.Equal(new[] { "username" }, remote.Fields);
        }

        /// <summary>
        /// A remote identity service that keeps the field names asked for and returns no bundle.
        /// </summary>
        private sealed class FieldsBinder : Binder
        {
            public IList<string> Fields { get; private set; }

            /// <summary>
            /// Writes the reply in the order an AIDL proxy reads it: the no-exception header, then
            /// the method's long result, then an int 0 where the Bundle would go, which is AIDL's
            /// marker for a null parcelable.
            /// </summary>
            protected override bool OnTransact(int code, Parcel data, Parcel reply, int flags)
            {
                // Throws if the caller's interface token differs, so the test also checks that the
                // proxy writes the expected descriptor.
                data.EnforceInterface("com.imprivata.imda.sdk.aidl.IMdaIdentityService");
                Fields = data.CreateStringArrayList();
                reply.WriteNoException();
                reply.WriteLong(0);
                reply.WriteInt(0);
                return true;
            }
        }

        /// <summary>
        /// An identity service in this process that only opens sessions.
        /// </summary>
        private sealed class SessionService : IMdaIdentityServiceStub
        {
            public override long OpenCriticalAlarmSession(Bundle output)
            {
                output.PutString("sessionUuid", "session-1");
                return 0;
            }

            /// <summary>
            /// Every member other than OpenCriticalAlarmSession throws, so any call routed
            /// elsewhere fails the test.
            /// </summary>
            public override long GetServerApiVersion() => throw new NotSupportedException();
            public override void Log(int severityId, string message) => throw new NotSupportedException();
            public override long GetMdaState() => throw new NotSupportedException();
            public override JavaDictionary GetUserIdentity() => throw new NotSupportedException();
            public override long SubscribeForMdaEvents(IMdaEventCallback callback) => throw new NotSupportedException();
            public override long UnsubscribeFromMdaEvents(IMdaEventCallback callback) => throw new NotSupportedException();
            public override long GetUserCredentials(JavaList credentialFields, JavaDictionary credentials) => throw new NotSupportedException();
            public override long CheckCanSetUserCredentials() => throw new NotSupportedException();
            public override long SetUserCredentials(JavaDictionary credentials) => throw new NotSupportedException();
            public override long GetUserCredentialsBundle(JavaList credentialFields, Bundle credentials) => throw new NotSupportedException();
            public override long ActivateCriticalAlarmSession(string sessionUuid) => throw new NotSupportedException();
            public override long CloseCriticalAlarmSession(string sessionUuid) => throw new NotSupportedException();
        }
    }
}
