/*
 * Presents an incoming ride request so the driver can accept or reject it. It shows the duration,
 * pickup and destination, up to two stops, the estimated fare and a small map centred on the
 * pickup point. OnCreateView fills the labels from the RideDetails given to the constructor,
 * starts the embedded MapView and asks for the GoogleMap, which later arrives in OnMapReady to
 * place the marker. The fragment passes its own resume, pause, low-memory and destroy callbacks on
 * to the MapView. Accept and reject only raise RideAccepted and RideRejected, and failures are
 * sent to App Center with the entries in errorProperties.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using ExpressDriver.DataModels;
using System;
using System.Collections.Generic;

namespace ExpressDriver.Fragments
{
    public class ExpressPickupRequestFragment : DialogFragment, IOnMapReadyCallback
    {
        private RideDetails RideDetail;
        /// <summary>
        /// Set in OnCreateView; it is null before then or when finding it fails, which is why each
        /// lifecycle override checks it.
        /// </summary>
        private MapView pickupRequestPickupAddressMapView;
        /// <summary>
        /// Kept from OnMapReady and used only there, to add the marker and move the camera.
        /// </summary>
        private GoogleMap pickupRequestPickupAddressMap;

        public event EventHandler RideAccepted;
        public event EventHandler RideRejected;

        /// <summary>
        /// Extra data sent with each App Center error report: ClassName from the constructor and
        /// MethodName from the first method that fails.
        /// </summary>
        Dictionary<string, string> errorProperties = new Dictionary<string, string>();

        /// <summary>
        /// The system recreates the fragment through this constructor after a rotation or a
        /// process restore; OnCreate then closes it.
        /// </summary>
        public ExpressPickupRequestFragment() : this(null)
        {
        }

        public ExpressPickupRequestFragment(RideDetails rideDetails)
        {
            RideDetail = rideDetails;

            // The field initializer creates the dictionary before this body runs, so the ClassName
            // entry is added once per instance.
            if (errorProperties != null && !errorProperties.ContainsKey("ClassName"))
            {
                errorProperties.Add("ClassName", "ExpressPickupRequestFragment");
            }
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

        public override void OnStart()
        {
            base.OnStart();
            // safety check
            Dialog?.Window?.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = null;

            try
            {
                view = inflater.Inflate(Resource.Layout.PickupRequestLayout, container, false);

                TextView lblPickupRequestTripDurationValue = view.FindViewById<TextView>(Resource.Id.lblPickupRequestTripDurationValue);
                TextView lblPickupRequestEstFareValue = view.FindViewById<TextView>(Resource.Id.lblPickupRequestEstFareValue);
                TextView lblPickupRequestPickupAddress = view.FindViewById<TextView>(Resource.Id.lblPickupRequestPickupAddress);
                TextView lblPickupRequestDestinationAdress = view.FindViewById<TextView>(Resource.Id.lblPickupRequestDestinationAdress);

                LinearLayout linearLayoutPickupRequestStop1 = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutPickupRequestStop1);
                TextView lblPickupRequestStop1 = view.FindViewById<TextView>(Resource.Id.lblPickupRequestStop1);
                LinearLayout linearLayoutPickupRequestStop2 = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutPickupRequestStop2);
                TextView lblPickupRequestStop2 = view.FindViewById<TextView>(Resource.Id.lblPickupRequestStop2);

                lblPickupRequestTripDurationValue.Text = RideDetail.DurationString;
                lblPickupRequestPickupAddress.Text = RideDetail.PickupAddress;
                lblPickupRequestDestinationAdress.Text = RideDetail.DestinationAddress;

                if (RideDetail.HasStop1)
                {
                    // Show the stop1 line
                    linearLayoutPickupRequestStop1.Visibility = ViewStates.Visible;
                    lblPickupRequestStop1.Text = RideDetail.Stop1Address;
                }

                if (RideDetail.HasStop2)
                {
                    // Show the stop2 line
                    linearLayoutPickupRequestStop2.Visibility = ViewStates.Visible;
                    lblPickupRequestStop2.Text = RideDetail.Stop2Address;
                }

                // Shows the estimate rather than a final fare, with at most two decimals and the
                // currency label.
                lblPickupRequestEstFareValue.Text = RideDetail.EstimateFare.ToString("0.##") + " " + Android.App.Application.Context.Resources.GetString(Resource.String.lblCurrency);

                Button btnPickupRequestRejectPickup = view.FindViewById<Button>(Resource.Id.btnPickupRequestRejectPickup);
                Button btnPickupRequestAcceptPickup = view.FindViewById<Button>(Resource.Id.btnPickupRequestAcceptPickup);

                btnPickupRequestAcceptPickup.Click += AcceptRideButton_Click;
                btnPickupRequestRejectPickup.Click += RejectRideButton_Click;

                pickupRequestPickupAddressMapView = (MapView)view.FindViewById(Resource.Id.pickupRequestPickupAddressMapView);
                // The MapView needs OnCreate before any other call; it gets the fragment's bundle,
                // which is non-null only on a recreation that OnCreate already dismisses.
                pickupRequestPickupAddressMapView.OnCreate(savedInstanceState);

                // Resumed straight away so the map draws while the dialog shows; the fragment's
                // own OnResume later calls OnResume on it again.
                pickupRequestPickupAddressMapView.OnResume();

                // Set the map ready callback to receive the GoogleMap object
                pickupRequestPickupAddressMapView.GetMapAsync(this);
            }
            catch (Exception ex)
            {
                // MethodName is added only when absent, so the dictionary keeps the first method
                // name recorded for this instance.
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "OnCreateView");
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, errorProperties);
            }

            return view;
        }

        private void AcceptRideButton_Click(object sender, EventArgs e)
        {
            RideAccepted?.Invoke(this, new EventArgs());
        }

        private void RejectRideButton_Click(object sender, EventArgs e)
        {
            RideRejected?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Called once the map is ready after GetMapAsync. It places a red default marker (hue 0)
        /// with the localised title at RideDetail's pickup coordinates, then animates the camera to
        /// zoom 12 on that point.
        /// </summary>
        public void OnMapReady(GoogleMap googleMap)
        {
            try
            {
                pickupRequestPickupAddressMap = googleMap;

                MarkerOptions myPos = new MarkerOptions();
                LatLng latLng = new LatLng(RideDetail.PickupLat, RideDetail.PickupLng);
                myPos.SetPosition(latLng);
                myPos.SetTitle(Android.App.Application.Context.Resources.GetText(Resource.String.lblMyPos));
                myPos.SetIcon(BitmapDescriptorFactory.DefaultMarker(0f));
                pickupRequestPickupAddressMap.AddMarker(myPos);

                pickupRequestPickupAddressMap.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(latLng, 12f));
            }
            catch (Exception ex)
            {
                if (errorProperties != null && !errorProperties.ContainsKey("MethodName"))
                {
                    errorProperties.Add("MethodName", "OnMapReady");
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, errorProperties);
            }
        }

        /// <summary>
        /// The MapView is released when the fragment itself is destroyed, not when its view is.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            if (pickupRequestPickupAddressMapView != null)
            {
                pickupRequestPickupAddressMapView.OnDestroy();
            }
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            if (pickupRequestPickupAddressMapView != null)
            {
                pickupRequestPickupAddressMapView.OnLowMemory();
            }
        }

        /// <summary>
        /// This override, like OnPause and OnLowMemory, passes the matching lifecycle call on to
        /// the MapView once it exists.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            if (pickupRequestPickupAddressMapView != null)
            {
                pickupRequestPickupAddressMapView.OnResume();
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            if (pickupRequestPickupAddressMapView != null)
            {
                pickupRequestPickupAddressMapView.OnPause();
            }
        }
    }
}
