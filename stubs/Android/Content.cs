// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res of Xamarin.Android:
// contexts, intents, preferences and resources, served by the stand-in device.
using System;
using System.Collections.Generic;
using StandIn;

namespace Android.Content
{
    /// <summary>
    /// Contexts hand resources, preferences, system services, file opening and activity starts to
    /// Device.Current. Intents keep their action, data, flags and extras in plain properties and a
    /// dictionary. Preferences are read from the device's per-name dictionary, and an editor
    /// buffers changes until Commit writes them into it.
    /// </summary>
    public enum FileCreationMode { Private = 0, Append = 32768 }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x04000000, ClearTask = 0x00008000, SingleTop = 0x20000000, NoHistory = 0x40000000 }

    public abstract class Context : Java.Lang.Object
    {
        public const string LocationService = "location";
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";

        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Current;
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual string PackageName => Device.Current.PackageName;
        public virtual ContentResolver ContentResolver => new ContentResolver();
        public virtual Android.Content.PM.PackageManager PackageManager => new Android.Content.PM.PackageManager();
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(name);
        public virtual Java.Lang.Object GetSystemService(string name) => Device.Current.GetSystemService(name);
        public virtual string GetString(int resId) => Resources.GetString(resId);
        public virtual void StartActivity(Intent intent) => Device.Current.StartActivity(this, intent, -1);
        public virtual void StartActivity(Type type) => StartActivity(new Intent(this, type));
    }

    public class ContextWrapper : Context { }

    public class ContentResolver : Java.Lang.Object
    {
        public System.IO.Stream OpenInputStream(Android.Net.Uri uri) => Device.Current.OpenFile(uri);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        /// <summary>
        /// The context is ignored and the target is kept as a Type, unlike Android, where the
        /// component is a ComponentName built from the context's package and the class.
        /// </summary>
        public Intent(Context context, Type type) { Component = type; }

        public Type Component { get; set; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public string Package { get; set; }
        public ActivityFlags Flags { get; set; }
        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetPackage(string package) { Package = package; return this; }
        public Intent SetData(Android.Net.Uri uri) { Data = uri; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, int value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, Java.Lang.Object value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, string[] value) { Extras[name] = value; return this; }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras[ExtraIntent] = target;
            chooser.Extras[ExtraTitle] = title;
            return chooser;
        }

        public override string ToString()
        {
            if (Component != null) return Component.Name;
            var parts = new List<string> { Action };
            if (Type != null) parts.Add("type=" + Type);
            if (Package != null) parts.Add("package=" + Package);
            if (Data != null) parts.Add("data=" + Data);
            foreach (var extra in Extras) parts.Add(extra.Key + "=" + (extra.Value is string[] a ? string.Join(",", a) : extra.Value));
            return string.Join(" ", parts);
        }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public interface IDialogInterface
    {
        void Dismiss();
        void Cancel();
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        bool Contains(string key);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        void Apply();
        bool Commit();
    }

    /// <summary>Preferences file kept by the running device; a handle stays bound to the file name,
    /// so a handle held in a static field reads the current device's file.</summary>
    internal class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private readonly string name;
        public SharedPreferences(string name) { this.name = name; }
        private Dictionary<string, object> File => Device.Current.Preferences(name);
        public ISharedPreferencesEditor Edit() => new Editor(this);
        /// <summary>
        /// A stored value of another type gives null here, and the default in the two getters
        /// below, whereas Android throws ClassCastException in that case.
        /// </summary>
        public string GetString(string key, string defValue) => File.TryGetValue(key, out var v) ? v as string : defValue;
        public bool GetBoolean(string key, bool defValue) => File.TryGetValue(key, out var v) && v is bool b ? b : defValue;
        public int GetInt(string key, int defValue) => File.TryGetValue(key, out var v) && v is int i ? i : defValue;
        public bool Contains(string key) => File.ContainsKey(key);

        private class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences owner;
            private readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            private bool clear;
            public Editor(SharedPreferences owner) { this.owner = owner; }
            public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutInt(string key, int value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor Remove(string key) { changes[key] = null; return this; }
            public ISharedPreferencesEditor Clear() { clear = true; return this; }
            public void Apply() => Commit();
            public bool Commit()
            {
                var file = owner.File;
                if (clear) file.Clear();
                foreach (var change in changes)
                {
                    if (change.Value == null) file.Remove(change.Key); else file[change.Key] = change.Value;
                }
                changes.Clear();
                return true;
            }
        }
    }

    public class ClipData : Java.Lang.Object
    {
        public class Item : Java.Lang.Object
        {
            public Item(Android.Net.Uri uri) { Uri = uri; }
            public Android.Net.Uri Uri { get; }
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        /// <summary>
        /// Returns a view intent that carries only the package name, whereas Android returns a
        /// main-action launcher intent naming the package's launch activity.
        /// </summary>
        public Intent GetLaunchIntentForPackage(string packageName) =>
            Device.Current.IsInstalled(packageName) ? new Intent(Intent.ActionView).SetPackage(packageName) : null;
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's resources as the device read them from the files next to the assembly.</summary>
    public class Resources : Java.Lang.Object
    {
        internal static Resources Current => new Resources();
        public string GetString(int id) => Device.Current.ResourceTable.GetString(id);
        public string GetString(int id, params Java.Lang.Object[] args) => string.Format(GetString(id), Array.ConvertAll(args, a => (object)a?.ToString()));
        public string GetText(int id) => GetString(id);
        public string[] GetStringArray(int id) => Device.Current.ResourceTable.GetStringArray(id);
        public System.IO.Stream OpenRawResource(int id) => Device.Current.ResourceTable.OpenRaw(id);

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}
