/*
 * Lists the signed-in driver's past trips. OnCreate inflates the layout and calls
 * ConnectUIControl, which sets the error title and crash context, binds ExpressHistoryViewAdapter
 * to an empty tripDetailsList and wires the back button. It then reads the Firebase user and, when
 * online and signed in, starts a TripDetailEventListener queried by that user's Uid. Each
 * DataChange clears the list, adds one TripDetailModel per child that has non-empty status and
 * rider_id values, and notifies the adapter. Errors are shown through ShowError and reported to
 * App Center Crashes.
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
using static Android.Content.ClipData;

namespace ExpressDriver.Activities
{
    [Activity(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/ExpressTheme", MainLauncher = false, NoHistory = false)]
    public class ExpressHistoryListActivity : AppCompatActivity
    {
        private const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";

        string errorTitle;
        /// <summary>
        /// Shared with historyViewAdapter, which is built on this instance, so DataChange refills
        /// it in place.
        /// </summary>
        List<TripDetailModel> tripDetailsList;
        /// <summary>
        /// Crash-report context; keys are added only when absent, so Add never throws on a
        /// duplicate key and a stored value is not replaced.
        /// </summary>
        Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        ImageView tripHistoryBackBtn;
        ListView tripHistoryTripList;
        TripDetailEventListener tripDetailEventListener;
        ExpressHistoryViewAdapter historyViewAdapter;
        



        FirebaseAuth firebaseAuth;
        FirebaseDatabase firebaseDatabase;
        FirebaseUser currentUser;
        /// <summary>
        /// Set only when a user is signed in; InitTripEventListener requires it before querying.
        /// </summary>
        string CurrentUserId;

        /// <summary>
        /// Any exception from inflation or control setup ends in the catch below, so the activity
        /// stays open with an error dialog.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);


                // Create your application here
                SetContentView(Resource.Layout.ExpressTripHistory_Layout);
                ConnectUIControl();

            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "OnCreate");
                }
                Crashes.TrackError(ex, errorProperties);
            }

        }
        /// <summary>
        /// The list and adapter are created before InitializeFirebase and InitTripEventListener,
        /// since the listener's DataChange writes to the list and notifies the adapter.
        /// InitializeFirebase must also run before the listener to supply currentUser and
        /// CurrentUserId.
        /// </summary>
        private void ConnectUIControl()
        {
            try
            {
                errorTitle = Resources.GetString(Resource.String.dialog_error_title);
                if (errorProperties != null && !errorProperties.ContainsKey("className"))
                {
                    errorProperties.Add("className", "ExpressHistoryListActivity");
                }

                tripDetailsList = new List<TripDetailModel>();

              


                // The back arrow opens MainActivity and finishes this one, rather than only
                // closing this screen.
                tripHistoryBackBtn = FindViewById<ImageView>(Resource.Id.tripHistoryBackBtn);
                tripHistoryBackBtn.Click += TripHistoryBackBtn_Click;

                historyViewAdapter = new ExpressHistoryViewAdapter(this, tripDetailsList);
                tripHistoryTripList = FindViewById<ListView>(Resource.Id.tripHistoryTripList);
                tripHistoryTripList.Adapter = historyViewAdapter;

                InitializeFirebase();
                InitTripEventListener();

            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "ConnectUIControl");
                }
                Crashes.TrackError(ex, errorProperties);
            }




        }
        /// <summary>
        /// Starts the trip query only when online and a user with a Uid is known; otherwise no
        /// listener is attached and the list stays empty.
        /// </summary>
        private void InitTripEventListener()
        {
            if (!UtilityHelper.CheckInternetConnection(ApplicationContext))
            {
                ShowError(Resources.GetString(Resource.String.dialog_error_title), Resources.GetString(Resource.String.error_internet_disabled));
                return;
            }

            if (currentUser != null && !string.IsNullOrEmpty(CurrentUserId))
            {
                tripDetailEventListener = new TripDetailEventListener();
                tripDetailEventListener.DataChange += TripDetailEventListener_DataChange;
                tripDetailEventListener.Cancelled += TripDetailEventListener_Cancelled;
                // Results arrive in TripDetailEventListener_DataChange and failures in
                // TripDetailEventListener_Cancelled.
                tripDetailEventListener.CreateQueryByDriverId(CurrentUserId);
            }

        }
        /// <summary>
        /// Reads the database, auth instance and current user; CurrentUserId stays null when nobody
        /// is signed in, which stops InitTripEventListener from querying.
        /// </summary>
        private void InitializeFirebase()
        {
            try
            {
                firebaseDatabase = AppDataHelper.GetDatabase();
                firebaseAuth = FirebaseAuth.Instance;
                currentUser = firebaseAuth.CurrentUser;

                if (currentUser != null)
                {
                    CurrentUserId = currentUser.Uid;
                }

            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Shows a one-button dialog; exceptions while building or showing it are only reported to
        /// Crashes, never rethrown.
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
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "ShowError");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }
        private void TripDetailEventListener_Cancelled(object sender, EventArgs e)
        {
            if (sender != null && sender is TripDetailEventListener)
            {
                TripDetailEventListener eventListener = sender as TripDetailEventListener;

                // A null Error leaves the detail part of the message empty.
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, eventListener.Error?.Message));

            }
        }

        /// <summary>
        /// Rebuilds tripDetailsList on every callback and always notifies the adapter, so an empty
        /// snapshot shows no rows.
        /// </summary>
        private void TripDetailEventListener_DataChange(object sender, EventArgs e)
        {

            TripDetailModel capturedtripDetail = null;
            try
            {
                tripDetailsList.Clear();
                if (sender != null && sender is TripDetailEventListener)
                {
                    TripDetailEventListener eventListener = sender as TripDetailEventListener;
                    if (eventListener.Snapshot.Value != null && eventListener.Snapshot.HasChildren)
                    {
                        IEnumerable<DataSnapshot> dataSnapshotList = eventListener.Snapshot.Children.ToEnumerable<DataSnapshot>();
                        foreach (DataSnapshot snapshot in dataSnapshotList)
                        {
                            // Skips children whose status or rider_id is missing or empty.
                            // Convert.ToString turns a null value into an empty string, so null
                            // values are skipped too; for example, a child with a status but no
                            // rider_id is not listed.
                            if (snapshot.HasChild("status") && !string.IsNullOrEmpty(Convert.ToString(snapshot.Child("status").Value)) &&
                                snapshot.HasChild("rider_id") && !string.IsNullOrEmpty(Convert.ToString(snapshot.Child("rider_id").Value)))
                            {
                                // Each qualifying child becomes one row, in the order the
                                // snapshot's children are enumerated.
                                capturedtripDetail = new TripDetailModel(snapshot);
                                tripDetailsList.Add(capturedtripDetail);
                            }          
                        }
                       
                    }
                }
                // Runs after the clear even when no rows were added, so old rows disappear from
                // the view.
                historyViewAdapter.NotifyDataSetChanged();
            }
            catch (Exception ex)
            {
                ShowError(errorTitle, string.Format(ERROR_TEMPLATE, ex.Message));
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "TripDetailEventListener_DataChange");
                }
                Crashes.TrackError(ex, errorProperties);
            }
        }

        
        private void TripHistoryBackBtn_Click(object sender, EventArgs e)
        {
            StartMainActivity();

        }
        /// <summary>
        /// Opens MainActivity and finishes this activity, removing it from the back stack.
        /// </summary>
        private void StartMainActivity()
        {
            StartActivity(typeof(MainActivity));
            Finish();
        }
    }
}
