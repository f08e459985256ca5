/*
 * Shows the signed-in driver's average rating, number of raters, profile picture and list of
 * individual ratings. OnCreate sets up the crash context, the error title and an empty rateList.
 * ConnectUIControl then finds the views, binds ExpressDriverRateViewAdapter to rateList and starts
 * a DriverDetailEventListener for the current user's Uid. Each DataChange builds a DriverModel
 * from the snapshot, refills rateList in place from its DriverRateList and calls SetUIFromModel to
 * update the summary views, then notifies the adapter. Errors go to a dialog through ShowError and
 * to App Center Crashes, with errorProperties naming the class and the latest failing method.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Maps;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Widget;
using AndroidX.AppCompat.App;
using Android.Views;
using ExpressDriver.DataModels;
using ExpressDriver.EventListeners;
using Firebase.Auth;
using Firebase.Database;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Crashes.Ingestion.Models;
using Firebase.Storage;
using Java.IO;
using Exception = System.Exception;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using ExpressDriver.Helpers;
using Firebase.Messaging;
using Android.Runtime;
using Java.Lang;
using Android.Net;
using static Android.Provider.Settings;
using System.Net.Http;
using Newtonsoft.Json;
using System.Text;
using static Android.Graphics.ImageDecoder;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using ExpressDriver.Adapter;

namespace ExpressDriver.Activities
{
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/ExpressTheme", MainLauncher = false, NoHistory = false)]
    public class ExpressDriverRatingActivity : AppCompatActivity
    {
        private const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";

        /// <summary>
        /// Assigned in OnCreate before ConnectUIControl runs, so dialogs raised from setup and from
        /// the listener handlers have a title.
        /// </summary>
        string errorTitle;
        /// <summary>
        /// Crash-report context. ClassName is added once, while MethodName is set through the
        /// indexer, so each report carries the name of the most recent method that failed.
        /// </summary>
        Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        ImageView rateDriverBackBtn;
        ImageView imgtRateDriverProfile;

        /// <summary>
        /// Paired with alert: alert is the builder and alertDialog the dialog it showed;
        /// ShowProgressDialogue sets both and CloseProgressDialogue clears both.
        /// </summary>
        AlertDialog alertDialog;
        AlertDialog.Builder alert;

        DriverDetailEventListener driverEventListener;


        FirebaseAuth firebaseAuth;
        FirebaseDatabase firebaseDatabase;
        FirebaseUser currentUser;

        /// <summary>
        /// Model built by the latest DriverEventListener_DataChange; SetUIFromModel reads only from
        /// this field.
        /// </summary>
        DriverModel CurrentDriverModel;
        /// <summary>
        /// Shared with driverRateViewAdapter, which is built on this instance, so it must be
        /// refilled in place and never replaced.
        /// </summary>
        List<RateDriverModel> rateList;
        ListView rateDriverRatingList;
        ExpressDriverRateViewAdapter driverRateViewAdapter;
        TextView txtRateDriverRateValue;
        TextView txtRateDriverTotalRateValue;
        RatingBar rateBarDriverRate;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                if (errorProperties != null && !errorProperties.ContainsKey("ClassName"))
                {
                    errorProperties.Add("ClassName", "ExpressDriverRatingActivity");
                }
                errorTitle = Resources.GetString(Resource.String.dialog_error_title);
                // Created here, before ConnectUIControl, because the adapter is constructed on
                // this list there.
                rateList = new List<RateDriverModel>();

                SetContentView(Resource.Layout.ExpressRateDriverActivity_Layout);
                ConnectUIControl();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "OnCreate";
                }
                Crashes.TrackError(ex, errorProperties);
            }

        }
        /// <summary>
        /// Finds the views and binds the adapter, then initializes Firebase and starts the
        /// listener. The adapter has to exist first, because DataChange notifies it.
        /// </summary>
        private void ConnectUIControl()
        {
            try
            {

                rateDriverBackBtn = FindViewById<ImageView>(Resource.Id.rateDriverBackBtn);
                rateDriverBackBtn.Click += RateDriverBackBtn_Click;

                imgtRateDriverProfile = FindViewById<ImageView>(Resource.Id.imgtRateDriverProfile);
                txtRateDriverRateValue = FindViewById<TextView>(Resource.Id.txtRateDriverRateValue);
                txtRateDriverTotalRateValue = FindViewById<TextView>(Resource.Id.txtRateDriverTotalRateValue);
                rateBarDriverRate = FindViewById<RatingBar>(Resource.Id.rateBarDriverRate);


                driverRateViewAdapter = new ExpressDriverRateViewAdapter(this, rateList);
                rateDriverRatingList = FindViewById<ListView>(Resource.Id.rateDriverRatingList);
                rateDriverRatingList.Adapter = driverRateViewAdapter;


                InitializeFirebase();
                InitDriverEventListener();

            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "ConnectUIControl";
                }
                Crashes.TrackError(ex, errorProperties);
            }




        }

        private void InitializeFirebase()
        {
            try
            {
                firebaseDatabase = AppDataHelper.GetDatabase();
                firebaseAuth = FirebaseAuth.Instance;
                currentUser = firebaseAuth.CurrentUser;
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Attaches the listener only when online and a user is signed in; offline, it shows the
        /// connectivity message and returns with no listener.
        /// </summary>
        private void InitDriverEventListener()
        {
            if (!UtilityHelper.CheckInternetConnection(ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.dialog_error_title), Resources.GetString(Resource.String.error_internet_disabled));
                return;
            }
            // Re-reads the user through AppDataHelper, replacing the value InitializeFirebase took
            // from FirebaseAuth.
            currentUser = AppDataHelper.GetCurrentUser();
            if (currentUser != null)
            {
                driverEventListener = new DriverDetailEventListener();
                driverEventListener.DataChange += DriverEventListener_DataChange;
                driverEventListener.Cancelled += DriverEventListener_Cancelled;
                // Queries by the signed-in user's Uid; the result arrives in
                // DriverEventListener_DataChange, or a failure in DriverEventListener_Cancelled.
                driverEventListener.Create(AppDataHelper.GetCurrentUser().Uid, false);
            }

        }

        private void DriverEventListener_Cancelled(object sender, EventArgs e)
        {
            if (sender != null && sender is DriverDetailEventListener)
            {
                DriverDetailEventListener capturedDriverDetailEventListener = sender as DriverDetailEventListener;

                // A null Error leaves the detail part of the message empty.
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, capturedDriverDetailEventListener.Error?.Message));

            }
        }

        /// <summary>
        /// Clears rateList and, when the snapshot has data, builds a DriverModel, copies its
        /// DriverRateList into rateList and refreshes the summary views. The adapter is notified in
        /// every case. An empty snapshot therefore shows an empty list, while the summary views
        /// keep their previous values.
        /// </summary>
        private void DriverEventListener_DataChange(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender is DriverDetailEventListener)
                {
                    DriverDetailEventListener eventListener = sender as DriverDetailEventListener;
                    // Cleared only when the sender is the expected listener type; otherwise the
                    // list keeps its rows.
                    rateList.Clear();
                    if (eventListener.Snapshot != null && eventListener.Snapshot.Value != null && eventListener.Snapshot.HasChildren)
                    {
                        CurrentDriverModel = new DriverModel(eventListener.Snapshot);
                        if(CurrentDriverModel != null && CurrentDriverModel.DriverRateList !=null)
                        {
                            // A null DriverRateList leaves the list empty instead of failing.
                            rateList.AddRange(CurrentDriverModel.DriverRateList);
                        }
                    

                        // Runs even when the model has no ratings, so the summary then shows zero
                        // values.
                        SetUIFromModel();
                    }

                }

                driverRateViewAdapter.NotifyDataSetChanged();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "DriverEventListener_DataChange";
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }


        /// <summary>
        /// Writes the average rating, rater count and profile image from CurrentDriverModel, and
        /// does nothing when it is null.
        /// </summary>
        private void SetUIFromModel()
        {
            float rateVal = 0;
            if (CurrentDriverModel != null)
            {
                if (CurrentDriverModel.TotalRating > 0 && CurrentDriverModel.NumRatings > 0)
                {
                    // Average is TotalRating / NumRatings rounded to one decimal; for example, a
                    // total of 23 from 5 raters gives 4.6, shown both as text and on the
                    // RatingBar.
                    rateVal = Convert.ToSingle(System.Math.Round((CurrentDriverModel.TotalRating / CurrentDriverModel.NumRatings), 1));
                    txtRateDriverRateValue.Text = Convert.ToString(rateVal);
                    rateBarDriverRate.Rating = rateVal;
                }
                else
                {
                    // When the total or the count is zero or below, the summary shows 0 and no
                    // division takes place.
                    txtRateDriverRateValue.Text =  "0";
                    rateBarDriverRate.Rating = 0;
                }
                // This label shows NumRatings, the number of raters.
                txtRateDriverTotalRateValue.Text = Resources.GetString(Resource.String.rate_driver_by) + " " + Convert.ToString(CurrentDriverModel.NumRatings);

                // ProfileUrl is passed to ConvertBase64ToImage, so it is treated as Base64 image
                // data; an empty or whitespace-only value skips decoding and keeps the current
                // image.
                if (!string.IsNullOrEmpty(CurrentDriverModel.ProfileUrl) && !string.IsNullOrWhiteSpace(CurrentDriverModel.ProfileUrl))
                {
                    Bitmap bit = UtilityHelper.ConvertBase64ToImage(CurrentDriverModel.ProfileUrl);

                    // A null bitmap leaves the image view unchanged.
                    if (bit != null)
                    {
                        imgtRateDriverProfile.SetImageBitmap(bit);
                    }

                }
            }
        }


        /// <summary>
        /// Returns to MainActivity and finishes this activity so it leaves the back stack.
        /// </summary>
        private void RateDriverBackBtn_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(MainActivity));
            Finish();

        }
        /// <summary>
        /// Shows a one-button dialog; any exception while building or showing it is only reported
        /// to Crashes, so calls from catch blocks can't raise a second error.
        /// </summary>
        public void ShowError(string title, string errorMessage)
        {
            try
            {
                string dialog_canceled = Resources.GetString(Resource.String.dialog_canceled);
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                alert.SetNegativeButton(dialog_canceled, (senderAlert, args) =>
                {
                    alert.Dispose();

                    return;

                });
                alert.Show();
            }
            catch (Exception ex)
            {
                if (errorProperties != null)
                {
                    errorProperties["MethodName"] = "ShowError";
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }
        /// <summary>
        /// Shows a loading dialog and keeps both the builder and the dialog in fields so
        /// CloseProgressDialogue can dismiss it.
        /// </summary>
        private void ShowProgressDialogue()
        {
            alert = new AlertDialog.Builder(this);
            alert.SetView(Resource.Layout.Loading_Diolog);
            // The user can't dismiss it with back or an outside tap; only CloseProgressDialogue
            // closes it.
            alert.SetCancelable(false);

            alertDialog = alert.Show();

        }
        /// <summary>
        /// Dismisses the loading dialog and clears both fields so a later ShowProgressDialogue
        /// starts fresh; it does nothing when no builder is stored.
        /// </summary>
        private void CloseProgressDialogue()
        {
            if (alert != null)
            {
                alertDialog.Dismiss();
                alertDialog = null;
                alert = null;
            }
        }
    }
}
