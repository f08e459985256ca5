// The stand-in device: a phone running the app. It starts the launcher activity, keeps the back
// stack and calls the lifecycle, shows dialogs, toasts and notifications, keeps preferences,
// permissions and a log, and takes text commands (see the README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public partial class Device
    {
        public static Device Current { get; private set; }

        private readonly Assembly app;
        private readonly List<Activity> stack = new List<Activity>();
        private readonly List<(Context From, Intent Intent, int RequestCode, Action<int, Result, Intent> Deliver)> pendingStarts = new List<(Context, Intent, int, Action<int, Result, Intent>)>();
        private readonly Dictionary<Activity, (int RequestCode, Action<int, Result, Intent> Deliver)> resultReceivers = new Dictionary<Activity, (int, Action<int, Result, Intent>)>();
        private readonly List<Dialog> dialogs = new List<Dialog>();
        private readonly Dictionary<string, Dictionary<string, object>> preferences = new Dictionary<string, Dictionary<string, object>>();
        private readonly HashSet<string> granted = new HashSet<string>();
        private readonly HashSet<string> installed = new HashSet<string>();
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        private readonly List<string> log = new List<string>();
        private readonly List<string> messages = new List<string>();
        private readonly List<(int Id, Notification Notification)> notifications = new List<(int, Notification)>();
        private int printedLog;
        private bool settlePosted;
        private bool atHome;

        public Device(Assembly app)
        {
            this.app = app;
            Current?.StopServers();
            Current = this;
            SendGrid = new SendGridServer(this);
            Environment.SetEnvironmentVariable("SENDGRID_SENDEMAIL_URL", SendGrid.MailUrl);
            Directions = new DirectionsServer();
            Environment.SetEnvironmentVariable("DIRECTIONS_API_URL", Directions.JsonUrl);
            Queue.OnError = ex => Log("FATAL EXCEPTION: " + ex);
            ResourceTable = new ResourceTable(app);
            PackageName = "com.expressdriver.driver";
        }

        public MainQueue Queue { get; } = new MainQueue();
        public SendGridServer SendGrid { get; }
        public DirectionsServer Directions { get; }

        private void StopServers()
        {
            SendGrid?.Dispose();
            Directions?.Dispose();
        }
        public ResourceTable ResourceTable { get; }
        public string PackageName { get; }
        public Dictionary<string, NotificationChannel> NotificationChannels { get; } = new Dictionary<string, NotificationChannel>();
        public IReadOnlyList<string> LogLines => log;
        public Activity TopActivity => stack.LastOrDefault();
        public IReadOnlyList<Activity> Activities => stack;
        public Dialog TopDialog => dialogs.LastOrDefault(d => d.Owner == null || d.Owner == TopActivity);
        /// <summary>How long a command waits for work in flight (HTTP) before the screen is printed.</summary>
        public TimeSpan WorkWait { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>State that a stand-in service (Firebase, HTTP) keeps for the life of this device.</summary>
        public T Service<T>() where T : class, new()
        {
            if (!services.TryGetValue(typeof(T), out var service)) services[typeof(T)] = service = new T();
            return (T)service;
        }

        #region Starting and the back stack

        public void Start()
        {
            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            StartActivity(Application.Context, new Intent(Application.Context, launcher), -1);
            Drain();
        }

        public void Relaunch()
        {
            Queue.Run(() =>
            {
                foreach (var activity in stack.ToArray().Reverse()) Destroy(activity);
                stack.Clear();
                dialogs.Clear();
                atHome = false;
            });
            Start();
        }

        public void Drain() => Queue.Drain(WorkWait);
        public void Post(Action action) => Queue.Enqueue(action);
        public void RunOnUiThread(Action action)
        {
            if (System.Threading.SynchronizationContext.Current == Queue) action(); else Post(action);
        }

        public void StartActivity(Context from, Intent intent, int requestCode, Action<int, Result, Intent> deliver = null)
        {
            if (intent.Component == null)
            {
                StartExternal(from, intent, requestCode, deliver);
                return;
            }
            if (deliver == null && from is Activity caller && requestCode >= 0)
                deliver = (code, result, data) => caller.OnActivityResult(code, result, data);
            pendingStarts.Add((from, intent, requestCode, deliver));
            PostSettle();
        }

        public void Finish(Activity activity)
        {
            activity.IsFinishing = true;
            PostSettle();
        }

        private void PostSettle()
        {
            if (settlePosted) return;
            settlePosted = true;
            Post(Settle);
        }

        /// <summary>Applies the starts and finishes asked for since the last settle, in Android's order.</summary>
        private void Settle()
        {
            settlePosted = false;
            var starts = pendingStarts.ToList();
            pendingStarts.Clear();
            var previousTop = TopActivity;
            if (starts.Count > 0 && previousTop != null && previousTop.State == ActivityState.Resumed && !atHome)
            {
                previousTop.OnPause();
                previousTop.State = ActivityState.Paused;
            }
            foreach (var start in starts)
            {
                var type = start.Intent.Component;
                var existing = stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
                if (existing != null && type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTask)
                {
                    foreach (var above in stack.Skip(stack.IndexOf(existing) + 1)) above.IsFinishing = true;
                    existing.Intent = start.Intent;
                    existing.OnNewIntent(start.Intent);
                    continue;
                }
                if ((start.Intent.Flags & ActivityFlags.ClearTop) != 0)
                {
                    int index = stack.FindLastIndex(a => a.GetType() == type);
                    if (index >= 0)
                        foreach (var above in stack.Skip(index)) above.IsFinishing = true;
                }
                var top = stack.LastOrDefault(a => !a.IsFinishing);
                if (top != null && top.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) top.IsFinishing = true;
                var activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = start.Intent;
                if (start.Deliver != null) resultReceivers[activity] = (start.RequestCode, start.Deliver);
                stack.Add(activity);
                activity.State = ActivityState.Created;
                Log("I/ActivityManager: Displayed " + type.Name);
                activity.OnCreate(null);
            }
            // Finishing activities are destroyed, and lower ones stopped, before Foreground starts
            // and resumes the new top. On Android the incoming activity gets onStart and onResume
            // first, and the outgoing one's onStop and onDestroy come after.
            foreach (var finishing in stack.Where(a => a.IsFinishing).Reverse().ToArray())
            {
                Destroy(finishing);
                stack.Remove(finishing);
                dialogs.RemoveAll(d => d.Owner == finishing);
                if (resultReceivers.Remove(finishing, out var receiver))
                    receiver.Deliver(receiver.RequestCode, finishing.ResultCode, finishing.ResultData);
            }
            foreach (var other in stack.Take(Math.Max(0, stack.Count - 1)))
            {
                if (other.State == ActivityState.Resumed) { other.OnPause(); other.State = ActivityState.Paused; }
                if (other.State == ActivityState.Paused || other.State == ActivityState.Started) { other.OnStop(); other.State = ActivityState.Stopped; }
            }
            if (!atHome) Foreground();
        }

        private void Foreground()
        {
            var top = TopActivity;
            if (top == null || top.IsFinishing) return;
            if (top.State == ActivityState.Stopped) top.OnRestart();
            if (top.State == ActivityState.Created || top.State == ActivityState.Stopped) { top.OnStart(); top.State = ActivityState.Started; }
            if (top.State == ActivityState.Started || top.State == ActivityState.Paused) { top.OnResume(); top.State = ActivityState.Resumed; }
        }

        private void Destroy(Activity activity)
        {
            if (activity.State == ActivityState.Resumed) { activity.OnPause(); activity.State = ActivityState.Paused; }
            if (activity.State == ActivityState.Paused || activity.State == ActivityState.Started) { activity.OnStop(); activity.State = ActivityState.Stopped; }
            if (activity.State != ActivityState.Destroyed)
            {
                activity.State = ActivityState.Destroyed;
                activity.IsDestroyed = true;
                activity.OnDestroy();
            }
        }

        public void Home()
        {
            var top = TopActivity;
            atHome = true;
            if (top == null) return;
            if (top.State == ActivityState.Resumed) { top.OnPause(); top.State = ActivityState.Paused; }
            if (top.State == ActivityState.Paused) { top.OnStop(); top.State = ActivityState.Stopped; }
        }

        public void Resume()
        {
            atHome = false;
            Foreground();
        }

        #endregion

        #region Outside the app: pickers, other apps, permissions

        /// <summary>What waits for the device user's answer: a permission request or a result.</summary>
        private string waitingFor;
        private Action<string> answer;

        public void Await(string description, Action<string> onAnswer)
        {
            waitingFor = description;
            answer = onAnswer;
        }

        private void StartExternal(Context from, Intent intent, int requestCode, Action<int, Result, Intent> deliver)
        {
            if (deliver == null && from is Activity caller)
                deliver = (code, result, data) => caller.OnActivityResult(code, result, data);
            var target = intent.Action == Intent.ActionChooser ? (Intent)intent.Extras[Intent.ExtraIntent] : intent;
            // For an intent with no component, Android throws ActivityNotFoundException when no
            // installed app handles it. Here only a target whose package is set and not installed
            // throws. Any other intent that is neither a file pick nor a Google sign-in is printed
            // and logged, and its result is never delivered.
            if (target.Package != null && !installed.Contains(target.Package))
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            if (target.Action == Intent.ActionGetContent || target.Action == Intent.ActionPick)
            {
                Await("a file for request " + requestCode + " (" + intent + ")", text =>
                {
                    if (text == "cancel") { deliver(requestCode, Result.Canceled, null); return; }
                    var path = Path.GetFullPath(text);
                    if (!File.Exists(path)) throw new CommandException("no such file " + path);
                    deliver(requestCode, Result.Ok, new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(path))));
                });
                return;
            }
            if (Android.Gms.Auth.Api.Auth.IsSignInIntent(target))
            {
                Await("a Google account for request " + requestCode + " (result <e-mail> [name] or result cancel)", text =>
                {
                    var data = Android.Gms.Auth.Api.Auth.PickAccount(text);
                    deliver(requestCode, data == null ? Result.Canceled : Result.Ok, data);
                });
                return;
            }
            ShowMessage("intent: " + intent);
            Log("I/ActivityManager: START " + intent);
        }

        /// <summary>
        /// The device always waits for a grant or deny answer, even when every permission is
        /// already granted. Android answers such a request at once without asking.
        /// </summary>
        public void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Await("permissions " + string.Join(", ", permissions.Select(p => p.Split('.').Last())) + " (grant or deny)", text =>
            {
                bool grant = text == "grant";
                if (grant) foreach (var p in permissions) granted.Add(p);
                var results = permissions.Select(p => granted.Contains(p) ? Permission.Granted : Permission.Denied).ToArray();
                activity.OnRequestPermissionsResult(requestCode, permissions, results);
            });
        }

        /// <summary>
        /// Every permission starts denied, including normal ones such as INTERNET that Android
        /// grants when the app is installed.
        /// </summary>
        public Permission CheckPermission(string permission) => granted.Contains(permission) ? Permission.Granted : Permission.Denied;
        public bool IsInstalled(string packageName) => installed.Contains(packageName);
        public void Install(string packageName) => installed.Add(packageName);

        public Stream OpenFile(Android.Net.Uri uri) => File.OpenRead(uri.Path);

        /// <summary>
        /// Each call builds a new manager, whereas Android's getSystemService returns the same
        /// instance for a name on a given context.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            Context.ConnectivityService => new Android.Net.ConnectivityManager(),
            Context.LocationService => new Android.Locations.LocationManager(),
            Context.NotificationService => new NotificationManager(),
            _ => null
        };

        #endregion

        #region Dialogs, messages, notifications, log, preferences

        public void ShowDialog(Dialog dialog) => dialogs.Add(dialog);
        public void RemoveDialog(Dialog dialog) => dialogs.Remove(dialog);
        public void ShowToast(string text) => ShowMessage("toast: " + text);
        public void ShowMessage(string text) => messages.Add(text);

        public void Notify(int id, Notification notification)
        {
            if (!NotificationChannels.ContainsKey(notification.ChannelId ?? ""))
            {
                Log("W/NotificationManager: no channel " + notification.ChannelId + "; notification dropped");
                return;
            }
            notifications.RemoveAll(n => n.Id == id);
            notifications.Add((id, notification));
            Log("I/NotificationManager: notify " + notification.Title + ": " + notification.Text);
        }

        public void CancelNotification(int id) => notifications.RemoveAll(n => n.Id == id);

        public void Log(string line)
        {
            lock (log) log.Add(line);
        }

        /// <summary>
        /// Preference files live in memory for this device only. Relaunch keeps them, but a new
        /// Device starts empty, whereas Android keeps SharedPreferences on disk across launches.
        /// </summary>
        public Dictionary<string, object> Preferences(string name)
        {
            if (!preferences.TryGetValue(name, out var file)) preferences[name] = file = new Dictionary<string, object>();
            return file;
        }

        public View Inflate(Context context, int layoutId) => ResourceTable.Inflate(context, layoutId);

        #endregion
    }
}
