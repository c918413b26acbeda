/*
 * Launcher activity that shows the splash theme and then opens the login screen; NoHistory removes
 * it from the back stack, and back presses are ignored.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using Zentevik.CareTouch.Business;
using ReactiveUI;
using System.Threading.Tasks;
using Rx = System.Reactive;


namespace Zentevik.CareTouch.Android
{
    [Activity(Theme = "@style/CareEventThemeSplash", MainLauncher = true, NoHistory = true)]
    public class SplashScreenActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The command is created on a thread-pool thread and discarded; nothing waits for it,
            // so login starts at once.
            Task.Run(() => ReactiveCommand.Create(() => { }));

            StartActivity(new Intent(Application.Context, typeof(UserLoginActivity)));
        }
        public override void OnBackPressed()
        {
            // Disable back.
        }
    }
}
