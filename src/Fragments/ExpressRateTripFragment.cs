/*
 * Shows the finished trip's fare, distance and rider, and lets the driver rate the rider with
 * stars and a comment. OnCreateView fills the screen from the RideDetails passed in, showing the
 * rider's photo decoded from a base64 string or a blank placeholder. It keeps the comment box and
 * rating bar in fields. The rate button copies the current driver, the rider, a UTC timestamp, the
 * comment and the rating into a RateRiderModel. It passes that model to RateRiderEventListener to
 * create the record and then raises RateTripDone. Cancel only raises RateTripCancelled.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using System;
using ExpressDriver.DataModels;
using ExpressDriver.Helpers;
using System.Collections.Generic;
using Android.Widget;
using Refractored.Controls;

namespace ExpressDriver.Fragments
{
    public class ExpressRateTripFragment : DialogFragment
    {
        private RideDetails RideDetail;

        /// <summary>
        /// Kept, with the rating bar below, so the rate button handler can read the typed comment
        /// and the chosen rating.
        /// </summary>
        private EditText txtRateTripTripComment;
        private RatingBar rateBarRateTripRiderRateValue;

        /// <summary>
        /// Created on the first rate click that passes the user check, then reused on later clicks
        /// with every field overwritten.
        /// </summary>
        private ExpressDriver.DataModels.RateRiderModel rateRiderModel;

        public event EventHandler RateTripDone;
        public event EventHandler RateTripCancelled;

        /// <summary>
        /// Entries sent with App Center reports: ClassName from the constructor and MethodName from
        /// the first method that fails.
        /// </summary>
        Dictionary<string, string> errorProperties = new Dictionary<string, string>();

        /// <summary>
        /// The system recreates the fragment through this constructor after a rotation or a
        /// process restore; OnCreate then closes it.
        /// </summary>
        public ExpressRateTripFragment() : this(null)
        {
        }

        public ExpressRateTripFragment(RideDetails rideDetails)
        {
            RideDetail = rideDetails;
            if (errorProperties != null && !errorProperties.ContainsKey("ClassName"))
            {
                errorProperties.Add("ClassName", "ExpressRateTripFragment");
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            // safety check
            Dialog?.Window?.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // A recreated dialog has lost what its constructor was given and the host's
            // handlers, so it closes.
            if (savedInstanceState != null)
            {
                Dismiss();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = null;

            try
            {
                view = inflater.Inflate(Resource.Layout.RateTripLayout, container, false);

                decimal tripsDistance = 0;

                TextView lblRateTripTripTotalFareValue = view.FindViewById<TextView>(Resource.Id.lblRateTripTripTotalFareValue);

                // Recomputes the tax as a percentage of TripFare and stores it, as the payment
                // screen does; this screen does not display it.
                if (RideDetail.TripTaxValue > 0)
                {
                    RideDetail.TripTaxFare = RideDetail.TripFare * (RideDetail.TripTaxValue / 100);
                }

                // The total is the one the payment screen stored, with the stop fares and after the
                // referral credit.
                lblRateTripTripTotalFareValue.Text = RideDetail.TripTotalFare.ToString("0.##") + " " + Android.App.Application.Context.Resources.GetString(Resource.String.lblCurrency);

                TextView lblRateTripTripDistanceValue = view.FindViewById<TextView>(Resource.Id.lblRateTripTripDistanceValue);

                if (RideDetail.DistanceValue > 0)
                {
                    // Same distance display as the payment screen: a positive value is divided by
                    // 1000, rounded to one decimal and shown with the km label; otherwise a bare 0
                    // is shown.
                    lblRateTripTripDistanceValue.Text = (Convert.ToString(Math.Round(RideDetail.DistanceValue / 1000, 1)) + " " + Resources.GetString(Resource.String.lblKm));
                }
                else
                {
                    lblRateTripTripDistanceValue.Text = tripsDistance.ToString("0.##");
                }

                CircleImageView imageViewRateTripRiderProfile = view.FindViewById<CircleImageView>(Resource.Id.imageViewRateTripRiderProfile);

                // A null, empty or whitespace-only string gets the placeholder. Otherwise the
                // base64 text is decoded, and if that gives no bitmap the image view keeps
                // whatever the layout set.
                if (string.IsNullOrEmpty(RideDetail.RiderProfile) || string.IsNullOrWhiteSpace(RideDetail.RiderProfile))
                {
                    imageViewRateTripRiderProfile.SetImageResource(Resource.Drawable.blank_profile);
                }
                else if (!string.IsNullOrEmpty(RideDetail.RiderProfile) && !string.IsNullOrWhiteSpace(RideDetail.RiderProfile))
                {
                    var imageBitmap = UtilityHelper.ConvertBase64ToImage(RideDetail.RiderProfile);
                    if (imageBitmap != null)
                    {
                        imageViewRateTripRiderProfile.SetImageBitmap(imageBitmap);
                    }
                }

                rateBarRateTripRiderRateValue = view.FindViewById<RatingBar>(Resource.Id.rateBarRateTripRiderRateValue);

                TextView lblRateTripRiderName = view.FindViewById<TextView>(Resource.Id.lblRateTripRiderName);
                lblRateTripRiderName.Text = RideDetail.RiderName;

                TextView lblRateTripRiderPhone = view.FindViewById<TextView>(Resource.Id.lblRateTripRiderPhone);
                lblRateTripRiderPhone.Text = RideDetail.RiderPhone;

                txtRateTripTripComment = view.FindViewById<EditText>(Resource.Id.txtRateTripTripComment);

                Button btnRateTripRateTrip = view.FindViewById<Button>(Resource.Id.btnRateTripRateTrip);
                btnRateTripRateTrip.Click += BtnRateTripRateTrip_Click;

                Button btnRateTripCancel = view.FindViewById<Button>(Resource.Id.btnRateTripCancel);
                btnRateTripCancel.Click += BtnRateTripCancel_Click;
            }
            catch (Exception ex)
            {
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "OnCreateView");
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, errorProperties);
            }

            return view;
        }

        /// <summary>
        /// Only raises the event; nothing is saved and the dialog is not dismissed here.
        /// </summary>
        private void BtnRateTripCancel_Click(object sender, EventArgs e)
        {
            RateTripCancelled?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Sends the rating only when there is a current user with a non-empty Uid and RideDetail
        /// is set. Otherwise the click does nothing and no event is raised.
        /// </summary>
        private void BtnRateTripRateTrip_Click(object sender, EventArgs e)
        {
            try
            {
                var currUser = AppDataHelper.GetCurrentUser();

                if (currUser != null && !string.IsNullOrEmpty(currUser.Uid) && RideDetail != null)
                {
                    if (rateRiderModel == null)
                    {
                        rateRiderModel = new ExpressDriver.DataModels.RateRiderModel();
                    }

                    rateRiderModel.DriverID = currUser.Uid;
                    rateRiderModel.DriverName = AppDataHelper.GetFullname();
                    rateRiderModel.RiderID = RideDetail.RiderId;
                    rateRiderModel.RiderName = RideDetail.RiderName;
                    rateRiderModel.RiderProfile = RideDetail.RiderProfile;
                    // The timestamp is taken in UTC at the moment of the click.
                    rateRiderModel.Timestamp = DateTime.UtcNow;
                    rateRiderModel.RateDetail = txtRateTripTripComment.Text;
                    rateRiderModel.RatingValue = rateBarRateTripRiderRateValue.Rating;

                    // A new listener is made on each click. CreateNewRiderRate is called before
                    // RemoveEventListener, and RateTripDone is raised only after both return.
                    var rateRiderListener = new ExpressDriver.EventListeners.RateRiderEventListener(rateRiderModel);
                    rateRiderListener.CreateNewRiderRate();
                    rateRiderListener.RemoveEventListener();

                    RateTripDone?.Invoke(this, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                // An exception here skips RateTripDone, so the host is not told, and the error
                // goes to App Center.
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "BtnRateTripRateTrip_Click");
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, errorProperties);
            }
        }
    }
}
