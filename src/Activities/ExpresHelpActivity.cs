/*
 * Shows a help screen whose only wired control is a back image. Tapping the image opens
 * MainActivity and finishes this activity, so the help screen is not left beneath it.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using Microsoft.AppCenter.Crashes;

using Fragment = AndroidX.Fragment.App.Fragment;
using AndroidX.Fragment.App;
using AndroidX.AppCompat.App;

using ExpressDriver.Adapter;

namespace ExpressDriver.Activities
{
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/ExpressTheme", MainLauncher = false, NoHistory = false)]
    public class ExpresHelpActivity : AppCompatActivity
    {
        ImageView helpBackBtn;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.express_help_layout);
            ConnectUIControl();
        }

        private void ConnectUIControl()
        {
            // This must run after SetContentView, because FindViewById searches only the layout
            // set there.
            helpBackBtn = (ImageView)FindViewById(Resource.Id.helpBackBtn);
            helpBackBtn.Click += HelpBackBtn_Click;
        }

        private void HelpBackBtn_Click(object sender, EventArgs e)
        {
            StartMainActivity();
        }

        private void StartMainActivity()
        {
            StartActivity(typeof(MainActivity));
            Finish();
        }
    }
}
