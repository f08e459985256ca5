// Stand-in for Google Maps of Google Play services: the map records its markers, lines and camera,
// and the device prints them; the ready callback comes on the main queue.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using StandIn;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback : IJavaObject
    {
        void OnMapReady(GoogleMap googleMap);
    }

    [Register("com/google/android/gms/maps/MapView")]
    public class MapView : Android.Views.View, IDeviceDescribed
    {
        private readonly GoogleMap map = new GoogleMap();
        public MapView(Context context) : base(context) { }
        public void OnCreate(Bundle savedInstanceState) { }
        public void OnResume() { }
        public void OnPause() { }
        public void OnDestroy() { }
        public void OnLowMemory() { }
        public void GetMapAsync(IOnMapReadyCallback callback) => Device.Current.Post(() => callback.OnMapReady(map));
        public IEnumerable<string> Describe() => map.Describe();
    }

    public class GoogleMap : Java.Lang.Object
    {
        private readonly List<Model.MarkerOptions> markers = new List<Model.MarkerOptions>();
        private readonly List<Model.PolylineOptions> lines = new List<Model.PolylineOptions>();
        private CameraUpdate camera;

        public Model.Marker AddMarker(Model.MarkerOptions options) { markers.Add(options); return new Model.Marker(options); }
        public Model.Polyline AddPolyline(Model.PolylineOptions options) { lines.Add(options); return new Model.Polyline(); }
        public void AnimateCamera(CameraUpdate update) => camera = update;
        public void MoveCamera(CameraUpdate update) => camera = update;
        public void Clear() { markers.Clear(); lines.Clear(); }

        internal IEnumerable<string> Describe()
        {
            foreach (var marker in markers) yield return "marker \"" + marker.Title + "\" at " + marker.Position;
            foreach (var line in lines) yield return "line of " + line.Points.Count + " points, width " + line.Width;
            if (camera != null) yield return "camera " + camera;
        }
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal string Text;
        public override string ToString() => Text;
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngZoom(Model.LatLng latLng, float zoom) => new CameraUpdate { Text = "on " + latLng + " zoom " + zoom };
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        /// <summary>
        /// Latitude and longitude are stored as given, unlike Google Maps' LatLng, which clamps
        /// latitude to -90..90 and wraps longitude into -180..180.
        /// </summary>
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
        public override string ToString() => FormattableString.Invariant($"{Latitude:0.######},{Longitude:0.######}");
    }

    public class BitmapDescriptor : Java.Lang.Object { }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor DefaultMarker(float hue) => new BitmapDescriptor();
        public static BitmapDescriptor DefaultMarker() => new BitmapDescriptor();
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        /// <summary>
        /// The icon is dropped here, while Google Maps draws the marker with it.
        /// </summary>
        public MarkerOptions SetIcon(BitmapDescriptor icon) => this;
    }

    public class Marker : Java.Lang.Object
    {
        internal Marker(MarkerOptions options) { Options = options; }
        internal MarkerOptions Options { get; }
        /// <summary>
        /// Does nothing in this stub, so the marker stays in the map's list and its description; in
        /// Google Maps, Remove takes it off the map.
        /// </summary>
        public void Remove() { }
    }

    public class PolylineOptions : Java.Lang.Object
    {
        public List<LatLng> Points { get; } = new List<LatLng>();
        public float Width { get; private set; }
        public PolylineOptions Add(LatLng point) { Points.Add(point); return this; }
        public PolylineOptions InvokeWidth(float width) { Width = width; return this; }
    }

    public class Polyline : Java.Lang.Object
    {
        public void Remove() { }
    }
}
