// Part of the stand-in device: the text commands a user or a test gives it, and the printed screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public partial class Device
    {
        /// <summary>Reads commands, one a line, and prints the screen after each.</summary>
        public static void Run(System.Reflection.Assembly app, TextReader input, TextWriter output)
        {
            var device = new Device(app);
            device.Start();
            output.WriteLine(device.Screen());
            string line;
            while ((line = input.ReadLine()) != null)
            {
                // The text after "type <id> " is kept as given; other commands are trimmed.
                line = line.TrimStart();
                if (!line.StartsWith("type ")) line = line.TrimEnd();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line == "quit") break;
                output.WriteLine("> " + line);
                output.WriteLine(device.Do(line));
            }
        }

        /// <summary>Runs one command, drains the main queue and returns the screen (or the command's answer).</summary>
        public string Do(string command)
        {
            string answerText = null;
            var parts = command.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string verb = parts[0], rest = parts.Length > 1 ? parts[1] : "";
            Queue.Run(() =>
            {
                try { answerText = Execute(verb, rest); }
                catch (CommandException ex) { answerText = "error: " + ex.Message; }
            });
            Drain();
            return answerText ?? Screen();
        }

        private string Execute(string verb, string rest)
        {
            switch (verb)
            {
                case "screen": return null;
                case "tap": Tap(rest); return null;
                case "type":
                    {
                        var args = rest.Split(' ', 2);
                        var view = FindTarget(args[0]);
                        if (view is RatingBar ratingBar)
                        {
                            ratingBar.Rating = float.Parse(args.Length > 1 ? args[1] : "", System.Globalization.CultureInfo.InvariantCulture);
                            return null;
                        }
                        var edit = view as EditText ?? (view as Google.Android.Material.TextField.TextInputLayout)?.EditText
                            ?? throw new CommandException(args[0] + " takes no text");
                        edit.Text = args.Length > 1 ? args[1] : "";
                        return null;
                    }
                case "check":
                    {
                        var view = FindTarget(rest) as CompoundButton ?? throw new CommandException(rest + " is not a check box");
                        view.PerformClick();
                        return null;
                    }
                case "select":
                    {
                        var args = rest.Split(' ');
                        var view = FindTarget(args[0]) as IDeviceList ?? throw new CommandException(args[0] + " is not a list");
                        int position = int.Parse(args[1]);
                        if (position < 0 || position >= (view.DeviceAdapter?.Count ?? 0)) throw new CommandException(args[0] + " has no item " + position);
                        view.DeviceSelect(position);
                        return null;
                    }
                case "page":
                    {
                        var pager = AllViews(CurrentRoot()).OfType<AndroidX.ViewPager.Widget.ViewPager>().FirstOrDefault()
                            ?? throw new CommandException("no pages on this screen");
                        pager.CurrentItem = int.Parse(rest);
                        return null;
                    }
                case "back": Back(); return null;
                case "home": Home(); return null;
                case "resume": Resume(); return null;
                case "relaunch": Relaunch(); return null;
                case "install": Install(rest); return null;
                case "notification": OpenNotification(int.Parse(rest)); return null;
                case "grant":
                case "deny":
                case "result":
                case "date":
                case "color":
                case "country":
                    {
                        var dialogAnswer = TopDialog?.PickerAnswer;
                        if (dialogAnswer != null && (verb == "date" || verb == "color" || verb == "country"))
                        {
                            dialogAnswer(rest);
                            return null;
                        }
                        if (answer == null) throw new CommandException("nothing waits for an answer");
                        var handler = answer;
                        answer = null;
                        waitingFor = null;
                        handler(verb == "grant" || verb == "deny" ? verb : rest);
                        return null;
                    }
                case "db": return Firebase.Database.DatabaseServer.Command(rest);
                case "auth": return Firebase.Auth.AuthServer.Command(rest);
                default: throw new CommandException("unknown command " + verb);
            }
        }

        private void Back()
        {
            var dialog = TopDialog;
            if (dialog != null)
            {
                if (dialog.Cancelable) dialog.Cancel();
                return;
            }
            TopActivity?.OnBackPressed();
        }

        private void OpenNotification(int index)
        {
            if (index < 0 || index >= notifications.Count) throw new CommandException("no notification " + index);
            var (id, notification) = notifications[index];
            if (notification.AutoCancel) notifications.RemoveAt(index);
            atHome = false;
            var pending = notification.ContentIntent;
            if (pending != null) StartActivity(pending.Context, pending.Intent, -1);
        }

        private void Tap(string target)
        {
            var dialog = TopDialog;
            if (dialog != null)
            {
                var button = dialog.Buttons.FirstOrDefault(b => string.Equals(b.Text, target, StringComparison.OrdinalIgnoreCase));
                if (button != null)
                {
                    // Android's AlertDialog runs the button listener first and dismisses the
                    // dialog after. Here the dialog is dismissed before the handler runs, so a
                    // handler sees it already off the screen.
                    dialog.Dismiss();
                    button.Handler?.Invoke(dialog, new Android.Content.DialogClickEventArgs(button.Which));
                    return;
                }
            }
            var view = FindTarget(target);
            if (!view.Enabled) throw new CommandException(target + " is disabled");
            if (!view.PerformClick()) throw new CommandException(target + " does nothing when tapped");
        }

        private View CurrentRoot()
        {
            var dialog = TopDialog;
            if (dialog != null) return dialog.ContentView;
            return TopActivity?.ContentView;
        }

        /// <summary>The visible view on the top window with this id name, or else this text.</summary>
        public View FindTarget(string target)
        {
            var views = AllViews(CurrentRoot()).ToList();
            return views.FirstOrDefault(v => v.Id != 0 && ResourceTable.NameOf(v.Id) == target)
                ?? views.FirstOrDefault(v => v is TextView t && string.Equals(t.Text, target, StringComparison.OrdinalIgnoreCase))
                ?? throw new CommandException("no view " + target + " on the screen");
        }

        /// <summary>Visible views under a root, list items as last rendered included.</summary>
        private IEnumerable<View> AllViews(View root)
        {
            if (root == null || root.Visibility != ViewStates.Visible) yield break;
            yield return root;
            var children = root is IDeviceList list ? list.RenderedItems : root.DeviceChildren;
            foreach (var child in children)
                foreach (var view in AllViews(child)) yield return view;
        }

        public string Screen()
        {
            var text = new StringBuilder();
            var activity = TopActivity;
            if (activity == null) text.AppendLine("[home screen: the app is closed]");
            else if (atHome) text.AppendLine("[home screen: " + activity.GetType().Name + " in the background]");
            else
            {
                text.AppendLine("[" + activity.GetType().Name + "]");
                var dialog = TopDialog;
                if (dialog != null)
                {
                    PrintView(activity.ContentView, text, 1, brief: true);
                    text.AppendLine("  [dialog" + (dialog.Title != null ? ": " + dialog.Title : "") + "]");
                    if (dialog.Message != null) text.AppendLine("    message: " + dialog.Message);
                    if (dialog.Description != null) text.AppendLine("    " + dialog.Description);
                    PrintView(dialog.ContentView, text, 2, brief: false);
                    foreach (var button in dialog.Buttons) text.AppendLine("    button: " + button.Text);
                }
                else PrintView(activity.ContentView, text, 1, brief: false);
            }
            for (int i = 0; i < notifications.Count; i++)
                text.AppendLine("notification " + i + ": " + notifications[i].Notification.Title + ": " + notifications[i].Notification.Text);
            foreach (var message in messages) text.AppendLine(message);
            messages.Clear();
            if (waitingFor != null) text.AppendLine("waiting for: " + waitingFor);
            lock (log)
            {
                foreach (var line in log.Skip(printedLog)) text.AppendLine("log: " + line);
                printedLog = log.Count;
            }
            return text.ToString().TrimEnd();
        }

        private void PrintView(View view, StringBuilder text, int depth, bool brief)
        {
            if (view == null || view.Visibility != ViewStates.Visible) return;
            if (brief) { text.AppendLine(new string(' ', depth * 2) + "(under the dialog)"); return; }
            string line = Describe(view);
            if (line != null) text.AppendLine(new string(' ', depth * 2) + line);
            int childDepth = line != null ? depth + 1 : depth;
            if (view is IDeviceList list) RenderItems(list);
            var children = view is IDeviceList adapterView ? adapterView.RenderedItems : view.DeviceChildren;
            int index = 0;
            foreach (var child in children)
            {
                if (view is IDeviceList) text.AppendLine(new string(' ', childDepth * 2) + "item " + index++ + ":");
                PrintView(child, text, view is IDeviceList ? childDepth + 1 : childDepth, false);
            }
        }

        private void RenderItems(IDeviceList list)
        {
            list.RenderedItems.Clear();
            var adapter = list.DeviceAdapter;
            if (adapter == null) return;
            // Each print asks the adapter for every item with a null convertView, so no row view
            // is ever reused. Android's ListView builds only the visible rows and passes recycled
            // views back to GetView.
            for (int i = 0; i < adapter.Count; i++) list.RenderedItems.Add(adapter.GetView(i, null, list as ViewGroup));
        }

        private string Describe(View view)
        {
            var parts = new List<string>();
            string name = view.Id != 0 ? ResourceTable.NameOf(view.Id) : null;
            if (name != null) parts.Add(name);
            switch (view)
            {
                case TextView t:
                    if (!string.IsNullOrEmpty(t.Text)) parts.Add("\"" + t.Text + "\"");
                    if (!string.IsNullOrEmpty(t.Hint) && string.IsNullOrEmpty(t.Text)) parts.Add("hint \"" + t.Hint + "\"");
                    if (!string.IsNullOrEmpty(t.Error)) parts.Add("error \"" + t.Error + "\"");
                    if (t is CompoundButton c && c.Checked) parts.Add("checked");
                    break;
                case Google.Android.Material.TextField.TextInputLayout l:
                    if (!string.IsNullOrEmpty(l.Hint)) parts.Add("hint \"" + l.Hint + "\"");
                    if (!string.IsNullOrEmpty(l.Error)) parts.Add("error \"" + l.Error + "\"");
                    break;
                case ImageView i:
                    if (i.ImageDescription != null) parts.Add("shows " + i.ImageDescription);
                    break;
                case RatingBar r:
                    parts.Add("rating " + r.Rating);
                    break;
                case Spinner s:
                    if (s.SelectedItemPosition >= 0) parts.Add("selected " + s.SelectedItemPosition);
                    break;
            }
            if (view is IDeviceDescribed described) parts.AddRange(described.Describe());
            if (parts.Count == 0 || (name == null && parts.Count == 0)) return null;
            if (name == null && !(view is TextView) && !(view is IDeviceDescribed)) return null;
            if (!view.Enabled) parts.Add("disabled");
            return view.GetType().Name + " " + string.Join(" ", parts);
        }
    }

    /// <summary>A command the device cannot carry out (no such view, nothing waiting); not a crash of the app.</summary>
    public class CommandException : Exception
    {
        public CommandException(string message) : base(message) { }
    }

    /// <summary>A view that tells the device what to print for it (maps, pagers).</summary>
    public interface IDeviceDescribed
    {
        IEnumerable<string> Describe();
    }
}
