using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.ViewPager.Widget;
using ExpressDriver.Activities;
using ExpressDriver.Adapter;
using ExpressDriver.EventListeners;
using ExpressDriver.Fragments;
using ExpressDriver.Helpers;
using Microsoft.AppCenter.Crashes;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace ExpressDriver
{
    /// <summary>
    /// The main screen: the earnings and account pages, a way to each of the driver's screens, and
    /// the listeners that keep the local profile and the fare settings in step with the database.
    /// SingleTask, so the screens that come back here with StartActivity return to this instance.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/ExpressTheme", LaunchMode = LaunchMode.SingleTask)]
    public class MainActivity : AppCompatActivity
    {
        #region Variables
        private const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        private Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        private string errorTitle;
        private ViewPager mainViewPager;
        private ProfileEventListener profileEventListener;
        private SettingDetailEventListener settingDetailEventListener;
        #endregion

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                errorTitle = Resources.GetString(Resource.String.text_title_error);
                if (!errorProperties.ContainsKey("ClassName"))
                {
                    errorProperties.Add("ClassName", nameof(MainActivity));
                }

                // Like the splash screen, nobody signed in means the login or register screen.
                if (AppDataHelper.GetCurrentUser() == null)
                {
                    StartActivity(typeof(ExpressLoginRegisterActivity));
                    Finish();
                    return;
                }

                SetContentView(Resource.Layout.activity_main);
                ConnectUIControl();

                profileEventListener = new ProfileEventListener();
                profileEventListener.Create();
                settingDetailEventListener = new SettingDetailEventListener();
                settingDetailEventListener.Create(false);
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (!errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", nameof(OnCreate));
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        #region Functions
        private void ConnectUIControl()
        {
            var adapter = new ViewPagerAdapter(SupportFragmentManager);
            adapter.AddFragment(new EarningsFragment(), Resources.GetString(Resource.String.main_page_earnings));
            adapter.AddFragment(new AccountFragment(), Resources.GetString(Resource.String.main_page_account));
            mainViewPager = FindViewById<ViewPager>(Resource.Id.mainViewPager);
            mainViewPager.Adapter = adapter;

            FindViewById<Button>(Resource.Id.btnMainSettings).Click += (s, e) => StartActivity(typeof(ExpressSettingsActivity));
            FindViewById<Button>(Resource.Id.btnMainHistory).Click += (s, e) => StartActivity(typeof(ExpressHistoryListActivity));
            FindViewById<Button>(Resource.Id.btnMainEarning).Click += (s, e) => StartActivity(typeof(ExpressDriverEarningActivity));
            FindViewById<Button>(Resource.Id.btnMainNotification).Click += (s, e) => StartActivity(typeof(ExpressNotificationActivity));
            FindViewById<Button>(Resource.Id.btnMainHelp).Click += (s, e) => StartActivity(typeof(ExpresHelpActivity));
            FindViewById<Button>(Resource.Id.btnMainNetwork).Click += (s, e) => StartActivity(typeof(ExpressDriverNetworkListActivity));
            FindViewById<Button>(Resource.Id.btnMainRating).Click += (s, e) => StartActivity(typeof(ExpressDriverRatingActivity));
            FindViewById<Button>(Resource.Id.btnMainUpdateProfile).Click += (s, e) => StartActivity(typeof(ExpressUpdateProfileActivity));
        }

        public void ShowError(string title, string errorMessage)
        {
            try
            {
                var alert = new AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                alert.SetNegativeButton(Resources.GetString(Resource.String.text_button_ok), (senderAlert, args) =>
                {
                    alert.Dispose();
                });
                alert.Show();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, errorProperties);
            }
        }
        #endregion
    }
}
