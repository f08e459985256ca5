using AndroidX.Fragment.App;
using System;

namespace ExpressDriver.Fragments
{
    public class CollectPaymentFragment : DialogFragment
    {
        double mfares;
        public double TripTotalFare { get; set; }

        Android.Widget.TextView totalfaresText;
        Android.Widget.Button collectPayButton;
        public event EventHandler PaymentCollected;
        /// <summary>
        /// The system recreates the fragment through this constructor after a rotation or a
        /// process restore; OnCreate then closes it.
        /// </summary>
        public CollectPaymentFragment() : this(0)
        {
        }

        /// <summary>
        /// The displayed amount is taken from this argument.
        /// </summary>
        public CollectPaymentFragment(double fares)
        {
            mfares = fares;
        }
        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // A recreated dialog has lost what its constructor was given and the host's
            // handlers, so it closes.
            if (savedInstanceState != null)
            {
                Dismiss();
            }
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // The inflated view is not attached to the container, because the dialog fragment adds
            // the returned view itself.
            var view = inflater.Inflate(Resource.Layout.CollectPaymentFragmentLayout, container, false);

            totalfaresText = (Android.Widget.TextView)view.FindViewById(Resource.Id.totalFaresText);
            collectPayButton = (Android.Widget.Button)view.FindViewById(Resource.Id.collectPayButton);
            // The label is followed by one space and the fare, formatted with the current
            // culture's default double formatting, so 12.5 shows as the label, then "12.5", with
            // no rounding or currency symbol.
            totalfaresText.Text = Android.App.Application.Context.Resources.GetString(Resource.String.trip_fare) + " " + mfares;
            collectPayButton.Click += CollectPayButton_Click;
            return view;
        }

        void CollectPayButton_Click(object sender, EventArgs e)
        {
            // Subscribers receive this fragment as the sender.
            PaymentCollected(this, new EventArgs());
        }
    }
}
