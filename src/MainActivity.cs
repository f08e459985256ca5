/*
 * Runs the driver's main screen. When nobody is signed in, it opens the login or register screen
 * instead. Otherwise it wires the pages and buttons, starts the profile and fare-setting
 * listeners, and watches ride requests for one assigned to this driver. A new request is offered
 * at once in a pickup dialog; if the activity is paused, the request is parked with a notification
 * and offered in OnResume. Accepting starts rider and trip-update listeners, draws the route, and
 * lets the trip button move the status through arrived and on trip to ended, writing each step.
 * Payment, the referral balance and the rating follow, then ClearTrip returns to waiting.
 * currentRide, pendingRideRequestId and offeredRideId together keep to one trip or offer at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.ViewPager.Widget;
using ExpressDriver.Activities;
using ExpressDriver.Adapter;
using ExpressDriver.DataModels;
using ExpressDriver.EventListeners;
using ExpressDriver.Fragments;
using ExpressDriver.Helpers;
using Microsoft.AppCenter.Crashes;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace ExpressDriver
{
    /// <summary>
    /// The main screen: the earnings and account pages, a way to each of the driver's screens, the
    /// listeners that keep the local profile and the fare settings in step with the database, and
    /// the trip flow from a new ride request to the rider's rating. SingleTask, so the screens and
    /// the new-order notification that start it again come back to this instance.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/ExpressTheme", LaunchMode = LaunchMode.SingleTask)]
    public class MainActivity : AppCompatActivity, IOnMapReadyCallback
    {
        #region Variables
        private const string ERROR_TEMPLATE = "Unexpected Error while processing your request. Please contact the administrator with the following detail:{0}";
        /// <summary>
        /// Tags sent with tracked errors; a key is added only if it is absent, because
        /// Dictionary.Add throws on a duplicate.
        /// </summary>
        private Dictionary<string, string> errorProperties = new Dictionary<string, string>();
        private string errorTitle;
        private ViewPager mainViewPager;
        private ProfileEventListener profileEventListener;
        private SettingDetailEventListener settingDetailEventListener;

        private MapView mainMapView;
        private GoogleMap mainMap;
        private Button btnMainTrip;
        private Button btnMainSteps;
        /// <summary>
        /// True from OnPause to OnResume; it decides whether a new request is offered now or parked
        /// with a notification.
        /// </summary>
        private bool isBackground;
        private TripDetailEventListener rideRequestEventListener;
        /// <summary>
        /// Ids of requests already offered or parked. HashSet.Add returns false for these ids, so
        /// no request is offered twice, not even after a rejection.
        /// </summary>
        private readonly HashSet<string> handledRideRequests = new HashSet<string>();
        /// <summary>
        /// A request found while paused; OnResume offers it.
        /// </summary>
        private string pendingRideRequestId;
        /// <summary>
        /// The request whose pickup dialog is open or loading. It is set before the details arrive,
        /// so they can be matched to it.
        /// </summary>
        private string offeredRideId;
        /// <summary>
        /// The accepted trip, or null while waiting. The payment and rating dialogs get this same
        /// instance.
        /// </summary>
        private RideDetails currentRide;
        private TripUpdatesEventListener tripUpdatesEventListener;
        private ExpressPickupRequestFragment pickupRequestFragment;
        private ExpressCollectPaymentFragment collectPaymentFragment;
        private ExpressRateTripFragment rateTripFragment;
        private ExpressNavigationStepFragment navigationStepFragment;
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

                // MapView needs the activity's lifecycle forwarded; OnResume and OnPause below do
                // the same.
                mainMapView.OnCreate(savedInstanceState);
                // mainMap stays null until OnMapReady, and DrawRoute skips drawing until then.
                mainMapView.GetMapAsync(this);
                rideRequestEventListener = new TripDetailEventListener();
                // Subscribing before Create means a snapshot delivered as soon as the listener is
                // attached still reaches the handler.
                rideRequestEventListener.DataChange += RideRequestEventListener_DataChange;
                rideRequestEventListener.Create(false);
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

        protected override void OnResume()
        {
            base.OnResume();
            isBackground = false;
            PrfilePreference.UpdateIsBackground(false);
            mainMapView?.OnResume();
            // Clearing the parked id is safe because LoadRideRequest has just set offeredRideId,
            // which keeps further offers blocked.
            if (pendingRideRequestId != null)
            {
                LoadRideRequest(pendingRideRequestId);
                pendingRideRequestId = null;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The null checks cover an OnCreate that returned early for sign-in before creating
            // any listener.
            profileEventListener?.RemoveEventListener();
            settingDetailEventListener?.RemoveEventListener();
            rideRequestEventListener?.RemoveEventListener();
            tripUpdatesEventListener?.RemoveEventListener();
        }

        protected override void OnPause()
        {
            base.OnPause();
            isBackground = true;
            PrfilePreference.UpdateIsBackground(true);
            mainMapView?.OnPause();
        }

        public void OnMapReady(GoogleMap googleMap)
        {
            mainMap = googleMap;
        }

        #region Trip flow
        /// <summary>
        /// A request is new when it is for this driver, still normal and not handled yet; while a
        /// trip is on or an offer is open, new requests wait. An offer whose request is no longer
        /// normal closes.
        /// </summary>
        private void RideRequestEventListener_DataChange(object sender, EventArgs e)
        {
            // The listener's latest snapshot, whose children are single requests; it is null when
            // the sender is not that listener.
            var rideRequests = (sender as TripDetailEventListener)?.Snapshot;
            var user = AppDataHelper.GetCurrentUser();
            // This check runs before the guards below, so an open offer whose request has left
            // TRIP_STATUS_Normal closes even though no new request is taken.
            if (offeredRideId != null && rideRequests != null
                && Convert.ToString(rideRequests.Child(offeredRideId).Child("status").Value) != AppConstant.TRIP_STATUS_Normal)
            {
                CloseOffer();
            }
            // Nothing is scanned while a trip runs, a request is parked or an offer is open.
            if (rideRequests == null || user == null || currentRide != null || pendingRideRequestId != null || offeredRideId != null)
            {
                return;
            }

            foreach (var request in rideRequests.Children.ToEnumerable())
            {
                // Add comes last in the condition, so a request is marked only when it matches
                // this driver and the normal status.
                if (Convert.ToString(request.Child("driver_id").Value) == user.Uid
                    && Convert.ToString(request.Child("status").Value) == AppConstant.TRIP_STATUS_Normal
                    && handledRideRequests.Add(request.Key))
                {
                    if (isBackground)
                    {
                        // The request is parked instead of shown while the activity is paused;
                        // OnResume offers it.
                        pendingRideRequestId = request.Key;
                        PrfilePreference.UpdateNewRideAssigned(true);
                        var manager = (NotificationManager)GetSystemService(NotificationService);
                        // BuildVersionCodes.O is API 26; older versions go through the other
                        // helper method.
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                        {
                            new NotificationHelper().NotifyVersion26(this, Resources, manager);
                        }
                        else
                        {
                            new NotificationHelper().NotifyOtherVersions(this, Resources, manager);
                        }
                    }
                    else
                    {
                        LoadRideRequest(request.Key);
                    }
                    // Only the first new request is taken; later ones are found when a scan runs
                    // again after this offer or trip ends.
                    return;
                }
            }
        }

        private void LoadRideRequest(string rideId)
        {
            // Setting this before the details load blocks further scans in the meantime.
            offeredRideId = rideId;
            var rideDetailsListener = new RideDetailsListener();
            rideDetailsListener.RideDetailsFound += RideDetailsListener_RideDetailsFound;
            rideDetailsListener.Create(rideId);
        }

        private void RideDetailsListener_RideDetailsFound(object sender, RideDetailsListener.RideDetailsEventArgs e)
        {
            // The new-ride flag set for a parked request is cleared when any details arrive,
            // matched or not.
            PrfilePreference.UpdateNewRideAssigned(false);
            // Details for an offer that closed while they loaded are dropped, because CloseOffer
            // has reset offeredRideId.
            if (e.RideDetails.RideId != offeredRideId)
            {
                return;
            }
            // Not cancelable, so the dialog ends only through accepting, rejecting or CloseOffer.
            pickupRequestFragment = new ExpressPickupRequestFragment(e.RideDetails) { Cancelable = false };
            pickupRequestFragment.RideAccepted += (s, args) => AcceptRide(e.RideDetails);
            pickupRequestFragment.RideRejected += (s, args) =>
            {
                // After a rejection, the rescan can offer another waiting request; the rejected id
                // stays in handledRideRequests and is skipped.
                CloseOffer();
                ((RideDetailsListener)sender).TripRejected(AppDataHelper.GetCurrentUser().Uid);
                RideRequestEventListener_DataChange(rideRequestEventListener, EventArgs.Empty);
            };
            pickupRequestFragment.Show(SupportFragmentManager, "pickupRequest");
        }

        private void CloseOffer()
        {
            pickupRequestFragment?.Dismiss();
            pickupRequestFragment = null;
            offeredRideId = null;
        }

        private void AcceptRide(RideDetails ride)
        {
            // CloseOffer clears offeredRideId; from here on, currentRide blocks further offers.
            CloseOffer();
            currentRide = ride;
            UpdateTripStatus(AppConstant.TRIP_STATUS_ACCEPTED, ride.TripFare);

            var riderEventListener = new RiderEventListener();
            // The rider's cancel balance is kept on the ride; above 0, it is reset after payment.
            riderEventListener.DataChange += (s, e) => currentRide.TripOutstandingBalance = e.Rider.CancelBalance;
            riderEventListener.Create(ride.RiderId);

            tripUpdatesEventListener = new TripUpdatesEventListener();
            tripUpdatesEventListener.TripUpdated += TripUpdatesEventListener_TripUpdated;
            tripUpdatesEventListener.DestinationUpdated += TripUpdatesEventListener_DestinationUpdated;
            tripUpdatesEventListener.Create(ride.RideId);

            // If the map is not ready, nothing is drawn now; a later destination change draws it
            // again.
            DrawRoute();
            btnMainSteps.Visibility = ViewStates.Visible;
            btnMainTrip.Visibility = ViewStates.Visible;
            btnMainTrip.Text = Resources.GetString(Resource.String.main_trip_arrived);
        }

        private async void DrawRoute()
        {
            if (mainMap != null && currentRide != null)
            {
                await DirectionsHelper.DrawRoute(mainMap, new LatLng(currentRide.PickupLat, currentRide.PickupLng), new LatLng(currentRide.DestinationLat, currentRide.DestinationLng),
                    currentRide.PickupAddress, currentRide.DestinationAddress);
            }
        }

        private void TripUpdatesEventListener_TripUpdated(object sender, TripUpdatesEventArgs e)
        {
            if (currentRide == null)
            {
                return;
            }
            // A cancellation ends the trip locally at any step, payment included.
            if (e.Status == AppConstant.TRIP_STATUS_CANCELLED)
            {
                ClearTrip();
                return;
            }
            // Once ended, the fares hold the collected total and no longer the trip's fare.
            if (currentRide.Status != AppConstant.TRIP_STATUS_ENDED)
            {
                currentRide.TripFare = e.Fares;
            }
        }

        private void TripUpdatesEventListener_DestinationUpdated(object sender, TripUpdateDestinationEventArgs e)
        {
            if (currentRide == null)
            {
                return;
            }
            currentRide.DestinationLat = e.DestinationLat;
            currentRide.DestinationLng = e.DestinationLng;
            currentRide.DestinationAddress = e.DestinationAddress;
            DrawRoute();
        }

        /// <summary>
        /// Moves the trip through arrived, on trip and ended; once ended it opens the payment.
        /// </summary>
        private void BtnMainTrip_Click(object sender, EventArgs e)
        {
            // A null currentRide matches no case, so the button does nothing. Ended reopens
            // payment, for example after the payment dialog was cancelled.
            switch (currentRide?.Status)
            {
                case AppConstant.TRIP_STATUS_ACCEPTED:
                    // Each step writes the new status with the current fare, and the button text
                    // names the next step.
                    UpdateTripStatus(AppConstant.TRIP_STATUS_ARRIVED, currentRide.TripFare);
                    btnMainTrip.Text = Resources.GetString(Resource.String.main_trip_start);
                    break;
                case AppConstant.TRIP_STATUS_ARRIVED:
                    UpdateTripStatus(AppConstant.TRIP_STATUS_ONTRIP, currentRide.TripFare);
                    btnMainTrip.Text = Resources.GetString(Resource.String.main_trip_end);
                    break;
                case AppConstant.TRIP_STATUS_ONTRIP:
                    UpdateTripStatus(AppConstant.TRIP_STATUS_ENDED, currentRide.TripFare);
                    btnMainTrip.Text = Resources.GetString(Resource.String.main_trip_collect);
                    ShowCollectPayment();
                    break;
                case AppConstant.TRIP_STATUS_ENDED:
                    ShowCollectPayment();
                    break;
            }
        }

        private void UpdateTripStatus(string status, double fares)
        {
            // Set locally first, so the next click's switch and the TripUpdated fare check see it
            // at once.
            currentRide.Status = status;
            var tripDetailEventListener = new TripDetailEventListener();
            tripDetailEventListener.Create(currentRide.RideId);
            // The update carries only the uid, status and fare, passed to a
            // TripDetailEventListener created for this ride.
            tripDetailEventListener.Update(new TripDetailModel { UID = currentRide.RideId, Status = status, TripFare = fares });
        }

        private void ShowCollectPayment()
        {
            // A new dialog is made each time; cancelling only dismisses it, so the trip button can
            // reopen it.
            collectPaymentFragment = new ExpressCollectPaymentFragment(currentRide) { Cancelable = false };
            collectPaymentFragment.CollectPaymentDone += CollectPaymentFragment_CollectPaymentDone;
            collectPaymentFragment.CollectPaymentCancelled += (s, e) => collectPaymentFragment.Dismiss();
            collectPaymentFragment.Show(SupportFragmentManager, "collectPayment");
        }

        private void CollectPaymentFragment_CollectPaymentDone(object sender, EventArgs e)
        {
            // Dismissed first, but its TripFare and CashReferralBalance are still read below.
            collectPaymentFragment.Dismiss();
            string driverId = AppDataHelper.GetCurrentUser().Uid;
            // Ended is written again, now with the collected fare; TripUpdated keeps that fare
            // because the status is already ended.
            UpdateTripStatus(AppConstant.TRIP_STATUS_ENDED, collectPaymentFragment.TripFare);

            if (collectPaymentFragment.CashReferralBalance.HasValue)
            {
                // Written as invariant text, in the same form as the local profile stores the
                // balance.
                AppDataHelper.GetDatabase().GetReference("zenvira/drivers/" + driverId).Child("cashReferralBalance").SetValue(Convert.ToString(collectPaymentFragment.CashReferralBalance.Value, CultureInfo.InvariantCulture));
            }
            // A positive cancel balance of the rider is reset once payment is done.
            if (currentRide.TripOutstandingBalance > 0)
            {
                new RiderEventListener().ResetCancelBalance(currentRide.RiderId);
            }

            string referralDriverId = GetSharedPreferences("userinfo", FileCreationMode.Private).GetString("referralDriverID", null);
            double referralFee;
            // A missing or unparsable setting leaves referralFee at 0, since a failed TryParse
            // sets its out value to 0.
            double.TryParse(GetSharedPreferences("faresetting", FileCreationMode.Private).GetString("referralDriverCommFare", null), NumberStyles.Float, CultureInfo.InvariantCulture, out referralFee);
            // Only the constructor is called; the instance is not kept.
            new UpdateDriverReferralBalance(referralDriverId, referralFee);

            rateTripFragment = new ExpressRateTripFragment(currentRide) { Cancelable = false };
            // Finishing or cancelling the rating both end the trip.
            rateTripFragment.RateTripDone += (s, args) => ClearTrip();
            rateTripFragment.RateTripCancelled += (s, args) => ClearTrip();
            rateTripFragment.Show(SupportFragmentManager, "rateTrip");
        }

        private void BtnMainSteps_Click(object sender, EventArgs e)
        {
            // Shows the steps from the last route DirectionsHelper saved, or an empty list if none
            // was saved.
            navigationStepFragment = new ExpressNavigationStepFragment(this, DirectionsHelper.GetSteps());
            navigationStepFragment.NavigationStepCancelled += (s, args) => navigationStepFragment.Dismiss();
            navigationStepFragment.Show(SupportFragmentManager, "navigationSteps");
        }

        /// <summary>
        /// Back to waiting: the trip, its dialogs and its route go, and a request that waited is shown.
        /// </summary>
        private void ClearTrip()
        {
            // Cleared first, so trip-update callbacks arriving now hit the handlers' null checks
            // and do nothing.
            currentRide = null;
            tripUpdatesEventListener?.RemoveEventListener();
            collectPaymentFragment?.Dismiss();
            rateTripFragment?.Dismiss();
            navigationStepFragment?.Dismiss();
            mainMap?.Clear();
            btnMainTrip.Visibility = ViewStates.Gone;
            btnMainSteps.Visibility = ViewStates.Gone;
            // A rescan of the latest snapshot offers a request that arrived during the trip, which
            // was skipped while currentRide was set.
            RideRequestEventListener_DataChange(rideRequestEventListener, EventArgs.Empty);
        }
        #endregion

        #region Functions
        private void ConnectUIControl()
        {
            // Pages appear in AddFragment order: earnings first, then account.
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

            mainMapView = FindViewById<MapView>(Resource.Id.mainMapView);
            btnMainTrip = FindViewById<Button>(Resource.Id.btnMainTrip);
            btnMainTrip.Click += BtnMainTrip_Click;
            btnMainSteps = FindViewById<Button>(Resource.Id.btnMainSteps);
            btnMainSteps.Click += BtnMainSteps_Click;
        }

        /// <summary>
        /// Any failure while showing the dialog is only tracked, so a caller's catch block cannot
        /// throw from here.
        /// </summary>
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
