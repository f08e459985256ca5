// Stand-in for Android.Graphics, Android.Provider.MediaStore, Android.Net, Android.Locations and
// Java.IO of Xamarin.Android. Bitmaps hand on to StbImageSharp and StbImageWriteSharp, so a
// picked JPEG or PNG really decodes and Compress really encodes.
using System;
using System.IO;
using Android.Content;
using StandIn;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        private readonly byte[] pixels;
        internal Bitmap(int width, int height, byte[] rgba) { Width = width; Height = height; pixels = rgba; }
        public int Width { get; }
        public int Height { get; }

        public enum CompressFormat { Jpeg, Png, Webp }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var writer = new StbImageWriteSharp.ImageWriter();
            if (format == CompressFormat.Png)
                writer.WritePng(pixels, Width, Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            else
                writer.WriteJpg(pixels, Width, Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
            return true;
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeStream(Stream stream)
        {
            try
            {
                var image = StbImageSharp.ImageResult.FromStream(stream, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                return new Bitmap(image.Width, image.Height, image.Data);
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeStream(new MemoryStream(data, offset, length));
    }

    public static class ImageDecoder
    {
        public class Source : Java.Lang.Object
        {
            internal Android.Net.Uri Uri;
        }
        public static Source CreateSource(ContentResolver resolver, Android.Net.Uri uri) => new Source { Uri = uri };
        public static Bitmap DecodeBitmap(Source source)
        {
            using var stream = StandIn.Device.Current.OpenFile(source.Uri);
            return BitmapFactory.DecodeStream(stream) ?? throw new IOException("Failed to decode " + source.Uri);
        }
    }

    public struct Color
    {
        public Color(int argb) { Argb = argb; }
        public int Argb { get; }
        public static Color ParseColor(string text)
        {
            // Android's ParseColor reads hex only after a leading #, looks other strings up as
            // color names such as "red", and throws for an unknown name; here names are never
            // looked up and throw, and a string without # is read as hex.
            var hex = text.TrimStart('#');
            if (hex.Length == 6) hex = "FF" + hex;
            if (hex.Length != 8) throw new Java.Lang.IllegalArgumentException("Unknown color");
            return new Color(unchecked((int)Convert.ToUInt32(hex, 16)));
        }
        public static implicit operator int(Color color) => color.Argb;
        public override string ToString() => "#" + Argb.ToString("X8");
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public static class Images
        {
            public static class Media
            {
                public static Android.Graphics.Bitmap GetBitmap(ContentResolver resolver, Android.Net.Uri uri)
                {
                    using var stream = resolver.OpenInputStream(uri);
                    return Android.Graphics.BitmapFactory.DecodeStream(stream) ?? throw new IOException("Failed to decode " + uri);
                }
            }
        }
    }

    /// <summary>The app imports it statically and calls nothing on it.</summary>
    public static class Settings
    {
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;
        private Uri(string text) { this.text = text; }
        public static Uri Parse(string text) => new Uri(text);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        /// <summary>
        /// Android's Uri.getPath returns the path percent-decoded, while System.Uri.AbsolutePath
        /// keeps the escapes, and a relative string makes System.Uri throw here.
        /// </summary>
        public string Path => text.StartsWith("file://") ? text.Substring(7) : new System.Uri(text).AbsolutePath;
        public override string ToString() => text;
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1 }
    public enum TransportType { Cellular = 0, Wifi = 1, Bluetooth = 2, Ethernet = 3 }

    public class Network : Java.Lang.Object { }

    public class NetworkCapabilities : Java.Lang.Object
    {
        public bool HasTransport(TransportType type) => type == TransportType.Wifi;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public enum State { Connected, Disconnected }
        private readonly State state;
        internal NetworkInfo(State state) { this.state = state; }
        public State GetState() => state;
        public bool IsConnected => state == State.Connected;
    }

    /// <summary>The stand-in device is always on Wi-Fi.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public Network ActiveNetwork => new Network();
        public NetworkCapabilities GetNetworkCapabilities(Network network) => new NetworkCapabilities();
        public NetworkInfo GetNetworkInfo(ConnectivityType type) => new NetworkInfo(type == ConnectivityType.Wifi ? NetworkInfo.State.Connected : NetworkInfo.State.Disconnected);
    }
}

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        /// <summary>
        /// Always true in this stub, while Android reports whether the user has the provider
        /// switched on.
        /// </summary>
        public bool IsProviderEnabled(string provider) => true;
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public string AbsolutePath { get; }
        /// <summary>
        /// Java's File keeps the path as given and getPath returns it unchanged; here a relative
        /// path is resolved against the current directory at construction and Path returns that
        /// absolute form.
        /// </summary>
        public string Path => AbsolutePath;
        public bool Exists() => System.IO.File.Exists(AbsolutePath);
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }
}
