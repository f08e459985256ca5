/*
 * Shows the fare summary a driver sees at the end of a trip and works out how much cash to
 * collect. OnCreateView fills the labels from the RideDetails given to the constructor and
 * recomputes the tax when a rate is set. It then adds up the fare parts, subtracts the discount
 * and applies the driver's cash referral credit read from AppDataHelper. The result is written
 * back into RideDetail.TripTotalFare and TripTaxFare. The total before credit and the credit left
 * over stay in the public TripFare and CashReferralBalance properties for the host to read. The
 * back and done buttons only raise CollectPaymentCancelled and CollectPaymentDone, and closing the
 * dialog is left to whoever handles them.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using ExpressDriver.DataModels;
using ExpressDriver.Helpers;
using System;

namespace ExpressDriver.Fragments
{
    public class ExpressCollectPaymentFragment : DialogFragment
    {
        /// <summary>
        /// Ride data that is read to fill the screen and written to (TripTaxFare, TripTotalFare)
        /// while the view is built; it is null when the parameterless constructor was used.
        /// </summary>
        private RideDetails RideDetail;
        /// <summary>
        /// Total before the referral credit is taken off, set in OnCreateView; this is a different
        /// value from RideDetail.TripFare, which is only the base fare part of it.
        /// </summary>
        public double TripFare { get; set; }
        /// <summary>
        /// Credit left after this trip; it stays null when the stored balance is zero or less, and
        /// it is 0 when the total used all of it.
        /// </summary>
        public double? CashReferralBalance { get; set; }

        /// <summary>
        /// The system recreates the fragment through this constructor after a rotation or a
        /// process restore; OnCreate then closes it.
        /// </summary>
        public ExpressCollectPaymentFragment() : this(null)
        {
        }

        public ExpressCollectPaymentFragment(RideDetails rideDetails)
        {
            RideDetail = rideDetails;
        }

        public event EventHandler CollectPaymentDone;
        public event EventHandler CollectPaymentCancelled;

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

        /// <summary>
        /// Stretches the dialog window to fill the screen each time the fragment starts; Dialog or
        /// its Window can be null, and the null-conditional calls then do nothing.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            // safety check
            Dialog?.Window?.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        /// <summary>
        /// Builds the view and does all the fare work. Any exception, such as RideDetail being
        /// null, is reported to App Center and does not reach the host. The view inflated so far,
        /// or null if inflation failed, is returned.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = null;

            try
            {
                decimal tripsDistance = 0;
                // The referral balance is read once, when the view is built; a change to it while
                // the dialog is open does not show here.
                double cashReferralBalance = AppDataHelper.GetCashReferralBalance();

                view = inflater.Inflate(Resource.Layout.CollectPaymentLayout, container, false);

                ImageView btnCollectPaymentHeaderBack = view.FindViewById<ImageView>(Resource.Id.btnCollectPaymentHeaderBack);
                btnCollectPaymentHeaderBack.Click += CollectPayBackBtn_Click;

                TextView lblCollectPaymentTripDistanceValue = view.FindViewById<TextView>(Resource.Id.lblCollectPaymentTripDistanceValue);

                // A positive distance is divided by 1000 and rounded to one decimal with the km
                // label, so 2345 shows as 2.3 km; zero or less shows a bare 0 with no unit.
                if (RideDetail.DistanceValue > 0)
                {
                    lblCollectPaymentTripDistanceValue.Text = (Convert.ToString(Math.Round(RideDetail.DistanceValue / 1000, 1)) + " " + Resources.GetString(Resource.String.lblKm));
                }
                else
                {
                    lblCollectPaymentTripDistanceValue.Text = tripsDistance.ToString("0.##");
                }

                TextView lblCollectPaymentPickUpLocation = view.FindViewById<TextView>(Resource.Id.lblCollectPaymentPickUpLocation);

                lblCollectPaymentPickUpLocation.Text = RideDetail.PickupAddress;
                TextView lblCollectPaymentDestinationLocation = view.FindViewById<TextView>(Resource.Id.lblCollectPaymentDestinationLocation);
                lblCollectPaymentDestinationLocation.Text = RideDetail.DestinationAddress;

                LinearLayout linearLayoutCollectPaymentStop1 = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutCollectPaymentStop1);
                TextView lblCollectPaymentStop1 = view.FindViewById<TextView>(Resource.Id.lblCollectPaymentStop1);
                LinearLayout linearLayoutCollectPaymentStop2 = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutCollectPaymentStop2);
                TextView lblCollectPaymentStop2 = view.FindViewById<TextView>(Resource.Id.lblCollectPaymentStop2);

                if (RideDetail.HasStop1)
                {
                    // Show the stop1 line
                    linearLayoutCollectPaymentStop1.Visibility = ViewStates.Visible;
                    lblCollectPaymentStop1.Text = RideDetail.Stop1Address;
                }

                if (RideDetail.HasStop2)
                {
                    // Show the stop2 line
                    linearLayoutCollectPaymentStop2.Visibility = ViewStates.Visible;
                    lblCollectPaymentStop2.Text = RideDetail.Stop2Address;
                }

                TextView lblCollectPaymentFareValue = view.FindViewById<TextView>(Resource.Id.lblCollectPaymentFareValue);
                // The "0.##" format prints at most two decimals and drops trailing zeros, so 12.50
                // shows as 12.5 and 12 as 12; every amount below uses the same format.
                lblCollectPaymentFareValue.Text = RideDetail.TripFare.ToString("0.##") + " " + Android.App.Application.Context.Resources.GetString(Resource.String.lblCurrency);

                TextView lblCollectPaymentTollsFareValue = view.FindViewById<TextView>(Resource.Id.lblCollectPaymentTollsFareValue);
                lblCollectPaymentTollsFareValue.Text = RideDetail.TripTollsFare.ToString("0.##") + " " + Android.App.Application.Context.Resources.GetString(Resource.String.lblCurrency);

                TextView lblCollectPaymentStopFareValue = view.FindViewById<TextView>(Resource.Id.lblCollectPaymentStopFareValue);
                // Both stop fares are shown summed on one line, and they are added even when the
                // stop lines above stay hidden.
                lblCollectPaymentStopFareValue.Text = (RideDetail.Stop1TotalFare + RideDetail.Stop2TotalFare).ToString("0.##") + " " + Android.App.Application.Context.Resources.GetString(Resource.String.lblCurrency);

                TextView lblCollectPaymentDiscountValue = view.FindViewById<TextView>(Resource.Id.lblCollectPaymentDiscountValue);
                lblCollectPaymentDiscountValue.Text = RideDetail.TripRiderDiscount.ToString("0.##") + " " + Android.App.Application.Context.Resources.GetString(Resource.String.lblCurrency);

                TextView lblCollectPaymentOutstandingBalanceValue = view.FindViewById<TextView>(Resource.Id.lblCollectPaymentOutstandingBalanceValue);

                lblCollectPaymentOutstandingBalanceValue.Text = RideDetail.TripOutstandingBalance.ToString("0.##") + " " + Android.App.Application.Context.Resources.GetString(Resource.String.lblCurrency);

                TextView lblCollectPaymentTaxValue = view.FindViewById<TextView>(Resource.Id.lblCollectPaymentTaxValue);

                // When a tax rate is set, TripTaxFare is recomputed as that percentage of the base
                // TripFare and stored back in RideDetail, replacing any earlier value; with no
                // rate, the stored TripTaxFare is shown and used unchanged.
                if (RideDetail.TripTaxValue > 0)
                {
                    RideDetail.TripTaxFare = RideDetail.TripFare * (RideDetail.TripTaxValue / 100);
                }

                lblCollectPaymentTaxValue.Text = RideDetail.TripTaxFare.ToString("0.##") + " " + Android.App.Application.Context.Resources.GetString(Resource.String.lblCurrency);

                TextView lblCollectPaymentTripTotalFareValue = view.FindViewById<TextView>(Resource.Id.lblCollectPaymentTripTotalFareValue);

                // Every part is added and the rider discount subtracted: fare 40, tolls 5,
                // outstanding 0, tax 4 and stops 3 and 0, less a discount of 2, gives 50. A
                // discount larger than the rest makes this negative.
                var finalTotal = RideDetail.TripFare + RideDetail.TripTollsFare + RideDetail.TripOutstandingBalance + RideDetail.TripTaxFare + RideDetail.Stop1TotalFare + RideDetail.Stop2TotalFare
                    - RideDetail.TripRiderDiscount;

                TripFare = finalTotal;

                // The referral credit is used up to the total. For example, a total of 30 with a
                // balance of 50 leaves 0 to collect and 20 of credit. A total of 80 with a balance
                // of 50 leaves 30 to collect and 0 of credit. A total below zero uses none of it.
                if (cashReferralBalance > 0)
                {
                    if (finalTotal >= cashReferralBalance)
                    {
                        finalTotal = finalTotal - cashReferralBalance;
                        CashReferralBalance = 0;
                    }
                    else
                    {
                        CashReferralBalance = cashReferralBalance - Math.Max(finalTotal, 0);
                        finalTotal = 0;
                    }
                }

                // When the balance is not positive, the total is stored as computed, including a
                // negative one. It is stored back so that the rating screen, which shows
                // RideDetail.TripTotalFare, displays the amount after credit.
                RideDetail.TripTotalFare = finalTotal;

                lblCollectPaymentTripTotalFareValue.Text = RideDetail.TripTotalFare.ToString("0.##") + " " + Android.App.Application.Context.Resources.GetString(Resource.String.lblCurrency);

                TextView lblCollectPaymentCashToCollect = view.FindViewById<TextView>(Resource.Id.lblCollectPaymentCashToCollect);
                // Cash to collect is the same after-credit total as the label above.
                lblCollectPaymentCashToCollect.Text = RideDetail.TripTotalFare.ToString("0.##") + " " + Android.App.Application.Context.Resources.GetString(Resource.String.lblCurrency);

                Button btnCollectPaymentDone = view.FindViewById<Button>(Resource.Id.btnCollectPaymentDone);
                btnCollectPaymentDone.Click += BtnCollectPaymentDone_Click;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return view;
        }

        /// <summary>
        /// Only raises the event; the dialog stays open until a handler closes it.
        /// </summary>
        private void BtnCollectPaymentDone_Click(object sender, EventArgs e)
        {
            CollectPaymentDone?.Invoke(this, new EventArgs());
        }

        private void CollectPayBackBtn_Click(object sender, EventArgs e)
        {
            // Same as the done button: the event is raised and nothing is dismissed here.
            CollectPaymentCancelled?.Invoke(this, new EventArgs());
        }
    }
}
