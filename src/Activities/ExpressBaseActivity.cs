/*
 * A base activity that writes a debug log line for the destroy, pause and resume callbacks, each
 * time after calling the base implementation; OnCreate only forwards to the base.
 */
using Android.App;
using Android.Content;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;

namespace ExpressDriver.Activities
{
    public class ExpressBaseActivity : AppCompatActivity
    {
        /// <summary>
        /// This tag is the one passed to Android.Util.Log, so these lifecycle lines can be filtered
        /// together in logcat.
        /// </summary>
        private const string TAG = "ExpressBaseActivity";
        #region Activity Life Cycle
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Android.Util.Log.Debug(TAG, "OnDestroy:is called");
        }

        protected override void OnPause()
        {
            base.OnPause();
            Android.Util.Log.Debug(TAG, "OnPause:is called");
        }

        protected override void OnResume()
        {
            base.OnResume();
            Android.Util.Log.Debug(TAG, "OnResume:is called");
        }


        #endregion
    }
}
