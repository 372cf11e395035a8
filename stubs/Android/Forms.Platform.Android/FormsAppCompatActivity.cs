// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity (not served here): the activity that hosts a
// Forms application. It passes the activity's lifecycle to the application as Forms does (first start → OnStart,
// pause then stop → OnSleep, stop then restart → OnResume), hands view intents to the app as app links and the
// Back key to the page on top. The host drives it through Activity's Perform* methods.
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using Xamarin.Forms;
using FormsApplication = Xamarin.Forms.Application;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        enum LifecycleState
        {
            None,
            Create,
            Start,
            Resume,
            Pause,
            Stop,
            Restart,
            Destroy,
        }

        FormsApplication application;
        LifecycleState previousState;
        LifecycleState currentState;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(FormsApplication application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            FormsApplication.Current = application;
            CheckForAppLink(Intent);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetState(LifecycleState.Create);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SetState(LifecycleState.Start);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            SetState(LifecycleState.Restart);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SetState(LifecycleState.Resume);
        }

        protected override void OnPause()
        {
            base.OnPause();
            SetState(LifecycleState.Pause);
        }

        protected override void OnStop()
        {
            base.OnStop();
            SetState(LifecycleState.Stop);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SetState(LifecycleState.Destroy);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            CheckForAppLink(intent);
        }

        // Back goes to the page on top (a modal page, else the main page); unhandled, the activity finishes.
        public override void OnBackPressed()
        {
            var main = application?.MainPage;
            var top = main?.Navigation.ModalStack.LastOrDefault() ?? main;
            if (top != null && top.SendBackButtonPressed())
                return;
            base.OnBackPressed();
        }

        void SetState(LifecycleState state)
        {
            previousState = currentState;
            currentState = state;
            if (application == null)
                return;
            if (previousState == LifecycleState.Create && currentState == LifecycleState.Start)
                application.SendStart();
            else if (previousState == LifecycleState.Stop && currentState == LifecycleState.Restart)
                application.SendResume();
            else if (previousState == LifecycleState.Pause && currentState == LifecycleState.Stop)
                application.SendSleep();
        }

        void CheckForAppLink(Intent intent)
        {
            if (intent?.Action != Intent.ActionView || string.IsNullOrWhiteSpace(intent.DataString))
                return;
            if (Uri.TryCreate(intent.DataString, UriKind.Absolute, out var link))
                application?.SendOnAppLinkRequestReceived(link);
        }
    }
}
