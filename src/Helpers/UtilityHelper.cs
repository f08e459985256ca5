/*
 * Static helpers shared across the app: text-to-bool and text-to-date parsing, an image id taken
 * from a URL, JPEG and Base64 conversion for bitmaps, GPS and network checks, and a simple error
 * dialog. The methods catch their own exceptions and return a fallback value (false, null or a new
 * GUID string) instead of throwing. Most of them also report the exception to App Center through
 * Crashes.TrackError.
 */
using Android.Content;
using Android.Graphics;
using Android.Locations;
using Android.Net;
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Util;
using Java.IO;
using Microsoft.AppCenter.Crashes;
using Refractored.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ExpressDriver.Helpers
{
    public static class UtilityHelper
    {
        /// <summary>
        /// Matches case-insensitively against fixed word lists, so "Yes" or "ON" give true and "0"
        /// or "no" give false. Null and any unlisted text, such as "maybe" or " yes" with a space,
        /// also give false.
        /// </summary>
        public static bool ConvertToBool(this string value)
        {
            bool retBool = false;

            try
            {
                if (value != null)
                {
                    List<string> trueValues = new List<string>() { "true", "t", "on", "yes", "y", "1" };
                    List<string> falseVlues = new List<string>() { "false", "f", "off", "no", "n", "0" };

                    if (trueValues.Any(t => t.Equals(value, StringComparison.OrdinalIgnoreCase)))
                    {
                        retBool = true;
                    }

                    if (falseVlues.Any(t => t.Equals(value, StringComparison.OrdinalIgnoreCase)))
                    {
                        retBool = false;
                    }
                }
            }
            catch (System.Exception)
            {
                retBool = false;
            }

            return retBool;
        }

        /// <summary>
        /// Takes the text after the last "%2F" and cuts it at its first "?". For
        /// ".../o/profiles%2Fabc123.jpg?alt=media" the result is "abc123.jpg". A URL with no "%2F"
        /// yields everything before its first "?", and an empty or blank URL returns a new random
        /// GUID string.
        /// </summary>
        public static string GetImageUID(string imageUrl)
        {
            string retVal = System.Guid.NewGuid().ToString();

            string[] splitName1 = null;
            string[] splitName2 = null;
            string nameSplitter1 = "%2F";
            string nameSplitter2 = "?";

            try
            {
                if ((!string.IsNullOrEmpty(imageUrl)) &&
                    (!string.IsNullOrWhiteSpace(imageUrl)))
                {
                    splitName1 = imageUrl.Split(nameSplitter1, System.StringSplitOptions.RemoveEmptyEntries);
                    if (splitName1 != null && splitName1.Length > 0)
                    {
                        splitName2 = splitName1[splitName1.Length - 1].Split(nameSplitter2, System.StringSplitOptions.None);
                        if (splitName2 != null && splitName2.Length > 0)
                        {
                            retVal = splitName2[0];
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return retVal;
        }

        public static DateTime? ConvertToDateTime(string inputValue)
        {

            // The day-first format is tried first, so slashed text is read as day/month/year. The
            // year-first format is tried only after a FormatException. Input matching neither
            // format returns null once the second failure is logged.
            var acceptableDateFormat = "dd/MM/yyyy HH:mm:ss";
            var acceptableDateFormat1 = "yyyy-MM-dd HH:mm:ss";
            DateTime? retDate = null;

            if (!string.IsNullOrEmpty(inputValue) && (!string.IsNullOrWhiteSpace(inputValue)))
            {
                try
                {
                    retDate = DateTime.ParseExact(inputValue, acceptableDateFormat, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (System.FormatException)
                {

                    try
                    {
                        retDate = DateTime.ParseExact(inputValue, acceptableDateFormat1, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (System.Exception ex2)
                    {
                        Crashes.TrackError(ex2);
                    }


                }
                catch (System.Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }

            return retDate;
        }


        public static string ConvertImageToBase64(Bitmap bitmap)
        {

            string converteImage = null;
            try
            {

                //compressing
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                // Quality 100 is the JPEG maximum, which keeps detail at the cost of a longer
                // Base64 string.
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                byte[] image = stream.ToArray();

                //converting to base64
                converteImage = Android.Util.Base64.EncodeToString(image, Base64Flags.Default);

            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return converteImage;
        }

        public static Bitmap ConvertBase64ToImage(string base64string)
        {
            byte[] decodedString;
            Bitmap decodedByte = null;

            try
            {
                // A null or malformed string ends with a null result after logging. Bytes that are
                // not an image also give null, because DecodeByteArray returns null for them.
                decodedString = Android.Util.Base64.Decode(base64string, Base64Flags.Default);
                decodedByte = BitmapFactory.DecodeByteArray(decodedString, 0, decodedString.Length);


            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return decodedByte;
        }

        /// <summary>
        /// The result reflects only whether the GPS provider is enabled; a null context or any
        /// failure gives false.
        /// </summary>
        public static bool CheckGPS(Context applicationContext)
        {
            bool gpsEnabled = false;
            if (applicationContext == null)
            {
                return gpsEnabled;
            }

            try
            {
                LocationManager service = (LocationManager)applicationContext.GetSystemService(Context.LocationService);

                try
                {
                    gpsEnabled = service.IsProviderEnabled(Android.Locations.LocationManager.GpsProvider);
                }
                catch (System.Exception ex)
                {
                    gpsEnabled = false;
                    Crashes.TrackError(ex);
                }

                try
                {
                    service.IsProviderEnabled(Android.Locations.LocationManager.NetworkProvider);
                }
                catch (System.Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return gpsEnabled;
        }

        /// <summary>
        /// On Android 7.0 and later, the active network must report Wi-Fi, cellular or Ethernet
        /// transport. Earlier versions check whether the mobile or Wi-Fi network info is connected.
        /// Either way this confirms a link exists, not that the internet is reachable.
        /// </summary>
        public static bool CheckInternetConnection(Context applicationContext)
        {
            bool retVal = false;
            try
            {
                if (applicationContext == null)
                {
                    return retVal;
                }

                var connectivityManager = (ConnectivityManager)applicationContext.GetSystemService(Context.ConnectivityService);

                if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
                {
                    var activeNetwork = connectivityManager.ActiveNetwork;
                    if (activeNetwork != null)
                    {
                        var capabilities = connectivityManager.GetNetworkCapabilities(activeNetwork);
                        if (capabilities != null && (
                            capabilities.HasTransport(TransportType.Wifi) ||
                            capabilities.HasTransport(TransportType.Cellular) ||
                            capabilities.HasTransport(TransportType.Ethernet)))
                        {
                            retVal = true;
                        }
                    }

                }
                else
                {
                    if (connectivityManager.GetNetworkInfo(ConnectivityType.Mobile)?.GetState() == NetworkInfo.State.Connected ||
                        connectivityManager.GetNetworkInfo(ConnectivityType.Wifi)?.GetState() == NetworkInfo.State.Connected)
                    {
                        retVal = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                retVal = false;
                Crashes.TrackError(ex);
            }

            return retVal;
        }

        /// <summary>
        /// The context must be able to host a dialog, such as an activity. If building or showing
        /// the dialog fails, the error is logged and the method returns with no dialog.
        /// </summary>
        public static void ShowError(string title, string errorMessage, string okBtnLabel, Context applicationContext)
        {
            try
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(applicationContext);
                alert.SetTitle(title);
                alert.SetMessage(errorMessage);
                alert.SetNegativeButton(okBtnLabel, delegate (object senderAlert, DialogClickEventArgs args)
                {
                    // Runs when the button is tapped and disposes the builder's managed wrapper,
                    // while the button tap itself dismisses the dialog.
                    alert.Dispose();
                });

                alert.Show();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

    }
}
