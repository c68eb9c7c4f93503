// Stands in for an Android phone running the app: starts the manifest's launcher activity and takes a user's touches as typed commands.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Stubs;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace AndroidHost
{
    /// <summary>
    /// The phone: Start opens the app's launcher screen; Execute runs one command and returns what the
    /// phone then shows (messages, the screen and any dialog over it).
    /// Commands: screen | tap &lt;id|text&gt; | type &lt;id&gt; &lt;text&gt; | row &lt;list id&gt; &lt;n&gt; [&lt;id|text&gt;] |
    /// menu &lt;item id|title|home&gt; | back | scan &lt;barcode&gt;
    /// </summary>
    public class Phone
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public Phone() : this(null) { }

        /// <summary>A phone whose data (preferences) lives in dataDir (default: $ANDROID_DATA_DIR, else data/ beside the host).</summary>
        public Phone(string dataDir)
        {
            Device = new Device(dataDir);
        }

        public Device Device { get; }

        /// <summary>Reads the manifest beside the app, starts its MAIN/LAUNCHER activity and returns the screen.</summary>
        public string Start()
        {
            Device.Current = Device;
            string baseDir = AppContext.BaseDirectory;
            var app = Assembly.Load("Presentation");
            ResourceTable.Load(app.GetType("Presentation.Resource"), Path.Combine(baseDir, "Resources"));
            var manifest = XDocument.Load(Path.Combine(baseDir, "AndroidManifest.xml")).Root;
            ResourceTable.PackageName = (string)manifest.Attribute("package") ?? ResourceTable.PackageName;
            var application = manifest.Element("application");
            string appLabel = ResourceTable.Text((string)application?.Attribute(AndroidNs + "label"));
            Type launcher = null;
            foreach (var activity in application?.Elements("activity") ?? Enumerable.Empty<XElement>())
            {
                var type = FindType(app, (string)activity.Attribute(AndroidNs + "name"));
                if (type == null)
                    continue;
                string label = ResourceTable.Text((string)activity.Attribute(AndroidNs + "label")) ?? appLabel;
                if (label != null)
                    Device.Labels[type] = label;
                bool main = activity.Elements("intent-filter").Any(f =>
                    f.Elements("action").Any(a => (string)a.Attribute(AndroidNs + "name") == "android.intent.action.MAIN")
                    && f.Elements("category").Any(c => (string)c.Attribute(AndroidNs + "name") == "android.intent.category.LAUNCHER"));
                // Only the first MAIN/LAUNCHER activity in manifest order is started, while
                // Android gives each such activity its own launcher entry.
                if (main && launcher == null)
                    launcher = type;
            }
            if (launcher == null)
                throw new InvalidOperationException("The manifest names no MAIN/LAUNCHER activity that the app defines");
            var applicationType = FindType(app, (string)application.Attribute(AndroidNs + "name"));
            Device.Run(() =>
            {
                Device.Application = applicationType == null ? new Application() : (Application)Activator.CreateInstance(applicationType, true);
                Device.Application.OnCreate();
                var intent = new Intent(Device.Application, launcher).SetAction("android.intent.action.MAIN").AddFlags(ActivityFlags.NewTask);
                Device.StartActivity(Device.Application, intent);
            });
            return Output(null);
        }

        static Type FindType(Assembly app, string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            // A name starting with '.' is completed with the app assembly's name here, while
            // Android completes it with the manifest's package name.
            if (name.StartsWith("."))
                name = app.GetName().Name + name;
            // If the exact name is not found, a type whose full name differs only in letter case
            // is taken; Android's class lookup is case-sensitive and would not find it.
            return app.GetType(name, false)
                ?? app.GetTypes().FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Runs one command on the phone's main thread and returns what the phone shows after it.</summary>
        public string Execute(string commandLine)
        {
            Device.Current = Device;
            Device.RunUntilIdle();
            var words = (commandLine ?? "").Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0].ToLowerInvariant() : "screen";
            string rest = words.Length > 1 ? words[1].Trim() : "";
            string reply = null;
            Device.Run(() => reply = Run(command, rest));
            return Output(reply);
        }

        string Run(string command, string rest)
        {
            switch (command)
            {
                case "screen":
                    return null;
                case "tap":
                    return Tap(rest);
                case "type":
                    var parts = rest.Split(' ', 2);
                    return Type(parts[0], parts.Length > 1 ? parts[1].Replace("\\n", "\n") : "");
                case "row":
                    return Row(rest.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries));
                case "menu":
                    return Menu(rest);
                case "back":
                    Device.Back();
                    return null;
                case "scan":
                    return Device.Scan(rest);
                default:
                    return "unknown command '" + command + "' (screen, tap, type, row, menu, back, scan)";
            }
        }

        string Output(string reply)
        {
            var text = new StringBuilder();
            if (!string.IsNullOrEmpty(reply))
                text.Append(reply).Append('\n');
            foreach (var message in Device.Messages)
                text.Append(message).Append('\n');
            Device.Messages.Clear();
            text.Append(Device.Render());
            return text.ToString();
        }

        /// <summary>The shown view in the touchable window whose id name or text is the given one.</summary>
        View Find(View root, string idOrText)
        {
            var shown = root.Descendants().Where(v => v.IsShown || IsShownUnder(v, root)).ToList();
            return shown.FirstOrDefault(v => v.Id != View.NoId && ResourceTable.NameOf(v.Id) == idOrText)
                ?? shown.FirstOrDefault(v => v is TextView t && t.Text == idOrText)
                ?? shown.FirstOrDefault(v => v is TextView t && string.Equals(t.Text?.Trim(), idOrText, StringComparison.OrdinalIgnoreCase));
        }

        static bool IsShownUnder(View view, View root)
        {
            for (var v = view; v != null; v = v.Parent)
            {
                if (v.Visibility != ViewStates.Visible)
                    return false;
                if (v == root)
                    return true;
            }
            return false;
        }

        string Tap(string target)
        {
            // While a popup menu is open, every tap names one of its items. On Android, a touch
            // outside the popup dismisses it and does not reach the item or view.
            if (Device.Popup != null)
                return Menu(target);
            var root = Device.TopWindowView;
            if (root == null)
                return "no screen is shown";
            var view = Find(root, target);
            if (view == null)
                return "nothing shown is '" + target + "'";
            return Touch(view, target);
        }

        /// <summary>A touch goes to the view, or to the nearest parent that listens for clicks (a list row).</summary>
        static string Touch(View view, string name)
        {
            var target = view;
            while (target != null && !target.HasOnClickListeners && !(target is CompoundButton) && !(target is EditText) && !(target is AndroidX.AppCompat.Widget.SearchView))
                target = target.Parent;
            if (target == null)
            {
                var child = view.Descendants().FirstOrDefault(v => v.HasOnClickListeners && v.IsShown);
                if (child == null)
                    return "'" + name + "' does not react to a tap";
                target = child;
            }
            if (!target.Enabled)
                return "'" + name + "' is disabled";
            target.PerformClick();
            return null;
        }

        string Type(string id, string text)
        {
            var root = Device.TopWindowView;
            var view = root == null ? null : Find(root, id);
            if (view is Google.Android.Material.TextField.TextInputLayout layout)
                view = layout.EditText;
            switch (view)
            {
                case AndroidX.AppCompat.Widget.SearchView search:
                    search.RequestFocus();
                    search.SetQuery(text, true);
                    return null;
                case EditText field:
                    if (!field.Enabled)
                        return "'" + id + "' is disabled";
                    field.RequestFocus();
                    // The field's whole text is replaced at once, while typing on an Android
                    // keyboard inserts characters at the cursor.
                    field.Text = text;
                    return null;
                default:
                    return "no text field '" + id + "' is shown";
            }
        }

        string Row(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[1], out int position))
                return "usage: row <list id> <n> [<id|text>]";
            var root = Device.TopWindowView;
            var list = root == null ? null : Find(root, args[0]) as RecyclerView;
            if (list == null)
                return "no list '" + args[0] + "' is shown";
            list.ScrollToPosition(position);
            var holder = list.FindViewHolderForAdapterPosition(position);
            if (holder == null)
                return "list '" + args[0] + "' has no row " + position;
            if (args.Length < 3)
                return Touch(holder.ItemView, "row " + position);
            var view = Find(holder.ItemView, args[2]);
            return view == null ? "row " + position + " shows no '" + args[2] + "'" : Touch(view, args[2]);
        }

        string Menu(string name)
        {
            if (Device.Popup != null)
            {
                var popup = Device.Popup;
                var popupItem = ((Android.Views.Menu)popup.Menu).Find(name);
                if (popupItem == null)
                    return "the popup menu has no '" + name + "'";
                popup.PerformItemClick(popupItem);
                return null;
            }
            var activity = Device.TopActivity;
            if (activity == null)
                return "no screen is shown";
            IMenuItem item;
            if (name == "home" || name == "up")
                item = new Android.Views.Menu(activity).Add(0, Android.Resource.Id.Home, 0, "Up");
            else
                item = ((Android.Views.Menu)activity.OptionsMenu).Find(name);
            if (item == null)
                return "the menu has no '" + name + "'";
            if (!item.IsEnabled)
                return "'" + name + "' is disabled";
            activity.PerformOptionsItemSelected(item);
            return null;
        }
    }
}
