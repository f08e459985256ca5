// Plain stand-ins for small Android view libraries: CircleImageView (Refractored.Controls),
// FFImageLoading (its loader resolves the Firebase Storage stand-in's download URLs), the country
// picker (Com.Mukesh.CountryPickerLib, answered with the device's `country <ISO2>`) and the
// AmbilWarna colour picker (Yuku.AmbilWarna, answered with `color <#rrggbb>`).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using StandIn;

namespace Refractored.Controls
{
    [Register("refractored/controls/CircleImageView")]
    public class CircleImageView : ImageView
    {
        /// <summary>
        /// Draws as a plain ImageView, without the library's circular crop and border.
        /// </summary>
        public CircleImageView(Context context) : base(context) { }
    }
}

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();
        public Work.TaskParameter LoadUrl(string url) => new Work.TaskParameter(url);
    }
}

namespace FFImageLoading.Work
{
    public class TaskParameter
    {
        private readonly string url;
        internal TaskParameter(string url) { this.url = url; }
        public TaskParameter Retry(int retryCount, int millisecondDelay) => this;
        public TaskParameter DownSample(int width, int height) => this;
        /// <summary>
        /// Error and Success callbacks are dropped and never called; a failed load is only logged,
        /// where FFImageLoading calls them.
        /// </summary>
        public TaskParameter Error(Action<Exception> action) => this;
        public TaskParameter Success(Action action) => this;

        /// <summary>Shows the image behind a download URL, decoded, in the view.</summary>
        public void Into(ImageView view)
        {
            var bytes = Device.Current.Service<Firebase.Storage.StorageServer>().Resolve(url);
            var bitmap = bytes == null ? null : Android.Graphics.BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
            Device.Current.Post(() =>
            {
                if (bitmap != null) view.SetImageBitmap(bitmap);
                else if (!string.IsNullOrEmpty(url)) Device.Current.Log("W/FFImageLoading: could not load " + url);
            });
        }
    }
}

namespace Com.Mukesh.CountryPickerLib
{
    public class Country : Java.Lang.Object
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string DialCode { get; set; }
        public int Flag { get; set; }
    }

    public class CountryPicker : Java.Lang.Object
    {
        public const int SortByName = 1;

        private Listeners.IOnCountryPickerListener listener;

        /// <summary>Dial codes of the countries this stand-in knows; names come from .NET's region data.</summary>
        private static readonly Dictionary<string, string> DialCodes = new Dictionary<string, string>
        {
            { "AE", "+971" }, { "EG", "+20" }, { "JO", "+962" }, { "SA", "+966" }, { "US", "+1" }
        };

        public class Builder
        {
            private readonly CountryPicker picker = new CountryPicker();
            /// <summary>
            /// Context, theme, search and sort are ignored; the dialog lists only five countries
            /// and gives a Flag of 0.
            /// </summary>
            public Builder With(Context context) => this;
            public Builder Listener(Listeners.IOnCountryPickerListener listener) { picker.listener = listener; return this; }
            public Builder Theme(int theme) => this;
            public Builder CanSearch(bool canSearch) => this;
            public Builder SortBy(int sortBy) => this;
            public CountryPicker Build() => picker;
        }

        public static Country GetCountryByIso(string iso)
        {
            iso = iso.ToUpperInvariant();
            if (!DialCodes.TryGetValue(iso, out var dial)) return null;
            return new Country { Code = iso, Name = new RegionInfo(iso).EnglishName, DialCode = dial };
        }

        public void ShowDialog(Activity activity)
        {
            var dialog = new Dialog(activity) { Title = "Select country" };
            dialog.Description = "country picker: " + string.Join(" ", DialCodes.Keys);
            dialog.PickerAnswer = iso =>
            {
                var country = GetCountryByIso(iso) ?? throw new StandIn.CommandException("unknown country " + iso);
                dialog.Dismiss();
                listener?.OnSelectCountry(country);
            };
            dialog.Show();
        }
    }
}

namespace Com.Mukesh.CountryPickerLib.Listeners
{
    public interface IOnCountryPickerListener : IJavaObject
    {
        void OnSelectCountry(Country country);
    }
}

namespace Yuku.AmbilWarna
{
    public class AmbilWarnaDialog : Java.Lang.Object
    {
        private readonly Context context;
        private readonly int color;

        public AmbilWarnaDialog(Context context, int color, bool supportsAlpha)
        {
            this.context = context;
            this.color = color;
        }

        public event EventHandler<OnAmbilWarnaListener.OnOkEventArgs> Ok;
        public event EventHandler<OnAmbilWarnaListener.OnCancelEventArg> Cancel;

        public void Show()
        {
            var dialog = new Dialog(context) { Title = "Pick a colour" };
            dialog.Description = "colour picker on #" + ((uint)color).ToString("x8");
            dialog.PickerAnswer = text =>
            {
                dialog.Dismiss();
                Ok?.Invoke(this, new OnAmbilWarnaListener.OnOkEventArgs(Android.Graphics.Color.ParseColor(text).Argb));
            };
            dialog.CancelEvent += (s, e) => Cancel?.Invoke(this, new OnAmbilWarnaListener.OnCancelEventArg());
            dialog.Show();
        }

        public interface OnAmbilWarnaListener
        {
            public class OnOkEventArgs : EventArgs
            {
                public OnOkEventArgs(int color) { Color = color; }
                public int Color { get; }
            }

            public class OnCancelEventArg : EventArgs { }
        }
    }
}

namespace Xamarin.Essentials
{
    /// <summary>Plain stand-in for the Android-only part of Xamarin.Essentials that the served package leaves out.</summary>
    public static class Platform
    {
        /// <summary>
        /// Both do nothing, while Xamarin.Essentials tracks the current activity in Init and
        /// completes permission requests from OnRequestPermissionsResult.
        /// </summary>
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { }
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }
}
