/*
 * Asks the Google Directions API for a driving route, decodes the route's overview polyline, and
 * redraws the map with that line, a marker at each end and the camera on the start. The first
 * leg's distance, duration and HTML step instructions go into the "userinfo" preferences, where
 * GetSteps later reads the steps back. DrawRoute returns false when the response status is not
 * "OK" or when anything throws, and it tracks the exception. The map is cleared only after the
 * route has been read, so a failed request leaves the old drawing in place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ExpressDriver.Helpers
{
    /// <summary>
    /// Asks Google Directions for the route between two points, draws it on the map and keeps its
    /// distance, duration and steps in the "userinfo" preferences under the AppConstant.KEY_* names.
    /// The endpoint is AppConstant.DIRECTIONS_API_URL unless the DIRECTIONS_API_URL setting
    /// (environment variable) names another.
    /// </summary>
    public static class DirectionsHelper
    {
        public static async Task<bool> DrawRoute(GoogleMap map, LatLng from, LatLng to, string fromTitle, string toTitle)
        {
            try
            {
                // Point formats the coordinates invariantly, so a culture that writes decimal
                // commas cannot corrupt the query.
                string url = (Environment.GetEnvironmentVariable(nameof(AppConstant.DIRECTIONS_API_URL)) ?? AppConstant.DIRECTIONS_API_URL)
                    + "?origin=" + Point(from) + "&destination=" + Point(to) + "&mode=driving&key=" + AppConstant.GOOGLE_MAPS_API_KEY;
                string json;
                using (var client = new HttpClient())
                {
                    json = await client.GetStringAsync(url);
                }

                var result = JObject.Parse(json);
                // Any other status, such as ZERO_RESULTS, returns false before the map is touched.
                if ((string)result["status"] != "OK")
                {
                    return false;
                }

                // Only the first route and its first leg are used; with no waypoints in the
                // request, a route has one leg.
                var leg = result["routes"][0]["legs"][0];
                var line = new PolylineOptions().InvokeWidth(AppConstant.MAP_LINE_WIDTH);
                foreach (var point in Decode((string)result["routes"][0]["overview_polyline"]["points"]))
                {
                    line.Add(point);
                }

                // Clearing first removes the earlier line and markers, so redrawing after a
                // destination change does not stack routes.
                map.Clear();
                map.AddPolyline(line);
                map.AddMarker(new MarkerOptions().SetPosition(from).SetTitle(fromTitle));
                map.AddMarker(new MarkerOptions().SetPosition(to).SetTitle(toTitle));
                map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(from, AppConstant.ZOOM_DRIVERLOC_PICKUPLOC));

                // The instructions are HTML fragments, kept in order and saved below as one JSON
                // array.
                var steps = leg["steps"].Select(step => (string)step["html_instructions"]).ToList();
                // Casting a numeric token to string keeps its text, so a distance value of 5230
                // metres is stored as "5230".
                Application.Context.GetSharedPreferences("userinfo", FileCreationMode.Private).Edit()
                    .PutString(AppConstant.KEY_DISTANCE_TEXT, (string)leg["distance"]["text"])
                    .PutString(AppConstant.KEY_DISTANCE_VALUE, (string)leg["distance"]["value"])
                    .PutString(AppConstant.KEY_DURATION_TEXT, (string)leg["duration"]["text"])
                    .PutString(AppConstant.KEY_DURATION_VALUE, (string)leg["duration"]["value"])
                    .PutString(AppConstant.KEY_NAVSTEPS, JsonConvert.SerializeObject(steps))
                    .Apply();
                return true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        public static List<string> GetSteps()
        {
            string steps = Application.Context.GetSharedPreferences("userinfo", FileCreationMode.Private).GetString(AppConstant.KEY_NAVSTEPS, null);
            // Gives an empty list when no route has been saved yet.
            return steps == null ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(steps);
        }

        private static string Point(LatLng point)
        {
            // An example result is "30.05,31.23"; invariant culture keeps the dot whatever the
            // device's culture.
            return point.Latitude.ToString(CultureInfo.InvariantCulture) + "," + point.Longitude.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The encoded polyline format of the Google Maps APIs.
        /// </summary>
        private static IEnumerable<LatLng> Decode(string encoded)
        {
            // Each point is stored as a difference from the previous one in units of 1e-5 degrees,
            // so lat and lng accumulate. Values 3005000 and 3123000 give (30.05, 31.23), and a
            // next pair of 100 and -200 gives (30.051, 31.228).
            int index = 0, lat = 0, lng = 0;
            while (index < encoded.Length)
            {
                lat += Next(encoded, ref index);
                lng += Next(encoded, ref index);
                yield return new LatLng(lat / 1e5, lng / 1e5);
            }
        }

        private static int Next(string encoded, ref int index)
        {
            int result = 0, shift = 0, b;
            do
            {
                // Each character minus 63 is a 6-bit group: its low 5 bits are data, least
                // significant group first, and bit 0x20 says another group follows.
                b = encoded[index++] - 63;
                result |= (b & 0x1f) << shift;
                shift += 5;
            }
            while (b >= 0x20);
            // The lowest bit marks a negative number: 2 gives 1, and 3 gives ~1, which is -2.
            return (result & 1) != 0 ? ~(result >> 1) : result >> 1;
        }
    }
}
