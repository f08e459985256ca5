// Stand-in for the Google Directions API (json), on 127.0.0.1: it answers from the request's
// origin and destination with a route of two legs along the meridian and the parallel, its
// distance, duration at 30 km/h, steps and encoded polyline, in the API's response shape.
using System;
using System.Globalization;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public class DirectionsServer : LocalServer
    {
        public string JsonUrl => BaseUrl + "maps/api/directions/json";

        protected override (int, string) Handle(HttpListenerRequest request, string body)
        {
            if (request.Url.AbsolutePath != "/maps/api/directions/json") return (404, "");
            var query = request.QueryString;
            // Any non-empty key is accepted in this stub. The real Directions API answers
            // REQUEST_DENIED for a key it does not recognise.
            if (string.IsNullOrEmpty(query["key"])) return (200, "{\"status\":\"REQUEST_DENIED\",\"error_message\":\"You must use an API key to authenticate each request to Google Maps Platform APIs.\",\"routes\":[]}");
            // Only "lat,lng" text parses here, so an address or place name gets INVALID_REQUEST.
            // The real API geocodes such text.
            if (!TryPoint(query["origin"], out var origin) || !TryPoint(query["destination"], out var destination))
                return (200, "{\"status\":\"INVALID_REQUEST\",\"routes\":[]}");

            var corner = (destination.Lat, origin.Lng);
            var northSouth = Step(origin, corner, "Head <b>" + (destination.Lat >= origin.Lat ? "north" : "south") + "</b>");
            bool east = destination.Lng >= origin.Lng, north = destination.Lat >= origin.Lat;
            var turn = (north == east) ? "right" : "left";
            var eastWest = Step(corner, destination, "Turn <b>" + turn + "</b><div>Destination will be on the " + turn + "</div>");
            double meters = (double)northSouth["distance"]["value"] + (double)eastWest["distance"]["value"];
            var route = new JObject
            {
                ["overview_polyline"] = new JObject { ["points"] = Encode(origin, corner, destination) },
                ["legs"] = new JArray
                {
                    new JObject
                    {
                        ["distance"] = Distance(meters),
                        ["duration"] = Duration(meters),
                        ["start_location"] = Location(origin),
                        ["end_location"] = Location(destination),
                        ["steps"] = new JArray { northSouth, eastWest }
                    }
                }
            };
            return (200, new JObject { ["status"] = "OK", ["routes"] = new JArray { route } }.ToString());
        }

        private static bool TryPoint(string text, out (double Lat, double Lng) point)
        {
            point = default;
            var parts = (text ?? "").Split(',');
            if (parts.Length != 2) return false;
            bool ok = double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                & double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng);
            point = (lat, lng);
            return ok;
        }

        private static JObject Step((double Lat, double Lng) from, (double Lat, double Lng) to, string instruction)
        {
            double meters = Meters(from, to);
            return new JObject
            {
                ["html_instructions"] = instruction,
                ["distance"] = Distance(meters),
                ["duration"] = Duration(meters),
                ["start_location"] = Location(from),
                ["end_location"] = Location(to),
                ["polyline"] = new JObject { ["points"] = Encode(from, to) }
            };
        }

        private static JObject Location((double Lat, double Lng) p) => new JObject { ["lat"] = p.Lat, ["lng"] = p.Lng };

        private static JObject Distance(double meters) => new JObject
        {
            ["text"] = meters >= 1000 ? (meters / 1000).ToString("0.#", CultureInfo.InvariantCulture) + " km" : Math.Round(meters) + " m",
            ["value"] = (long)Math.Round(meters)
        };

        private static JObject Duration(double meters)
        {
            long seconds = (long)Math.Round(meters / (30 / 3.6));
            return new JObject { ["text"] = Math.Max(1, (long)Math.Round(seconds / 60.0)) + " mins", ["value"] = seconds };
        }

        private static double Meters((double Lat, double Lng) a, (double Lat, double Lng) b)
        {
            const double radius = 6371000;
            double dLat = (b.Lat - a.Lat) * Math.PI / 180, dLng = (b.Lng - a.Lng) * Math.PI / 180;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(a.Lat * Math.PI / 180) * Math.Cos(b.Lat * Math.PI / 180) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 2 * radius * Math.Asin(Math.Sqrt(h));
        }

        /// <summary>The encoded polyline format of the Google Maps APIs.</summary>
        private static string Encode(params (double Lat, double Lng)[] points)
        {
            var text = new StringBuilder();
            long lastLat = 0, lastLng = 0;
            foreach (var (lat, lng) in points)
            {
                long la = (long)Math.Round(lat * 1e5), ln = (long)Math.Round(lng * 1e5);
                Write(text, la - lastLat);
                Write(text, ln - lastLng);
                lastLat = la;
                lastLng = ln;
            }
            return text.ToString();
        }

        private static void Write(StringBuilder text, long value)
        {
            value = value < 0 ? ~(value << 1) : value << 1;
            while (value >= 0x20)
            {
                text.Append((char)((0x20 | (value & 0x1f)) + 63));
                value >>= 5;
            }
            text.Append((char)(value + 63));
        }
    }
}
