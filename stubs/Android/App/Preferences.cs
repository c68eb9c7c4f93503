// Stands in for Android's SharedPreferences: key/value settings kept in a file under the phone's data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Stubs;

namespace Android.Content
{
    public partial interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    public partial interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        void Apply();
    }

    /// <summary>One preferences file: DataDir/shared_prefs/name.xml in Android's own format.</summary>
    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly string path;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        SharedPreferences(string path)
        {
            this.path = path;
            if (!File.Exists(path))
                return;
            foreach (var element in XDocument.Load(path).Root.Elements())
            {
                string key = (string)element.Attribute("name");
                string value = (string)element.Attribute("value");
                // Only int elements are parsed as numbers; any other element, such as a boolean or
                // long, which Android stores in a value attribute, is read as its text, a string.
                values[key] = element.Name.LocalName == "int" ? int.Parse(value, CultureInfo.InvariantCulture) : element.Value;
            }
        }

        public static SharedPreferences Open(string name)
        {
            string path = Path.Combine(Device.Current.DataDir, "shared_prefs", name + ".xml");
            lock (open)
            {
                if (!open.TryGetValue(path, out var prefs))
                    open[path] = prefs = new SharedPreferences(path);
                return prefs;
            }
        }

        object Get(string key)
        {
            lock (values)
                return values.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>
        /// A key holding the other type gives defValue in this stub, whereas Android throws
        /// ClassCastException.
        /// </summary>
        public string GetString(string key, string defValue) => Get(key) as string ?? defValue;
        public int GetInt(string key, int defValue) => Get(key) is int v ? v : defValue;
        public ISharedPreferencesEditor Edit() => new Editor(this);

        void Write(Dictionary<string, object> changes)
        {
            lock (values)
            {
                foreach (var change in changes)
                {
                    if (change.Value == null)
                        values.Remove(change.Key);
                    else
                        values[change.Key] = change.Value;
                }
                var root = new XElement("map", values.Select(pair => pair.Value is string s
                    ? new XElement("string", new XAttribute("name", pair.Key), s)
                    : new XElement("int", new XAttribute("name", pair.Key), new XAttribute("value", Convert.ToString(pair.Value, CultureInfo.InvariantCulture)))));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                new XDocument(root).Save(path);
            }
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();

            public Editor(SharedPreferences prefs)
            {
                this.prefs = prefs;
            }

            ISharedPreferencesEditor Put(string key, object value)
            {
                changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            /// <summary>
            /// Updates memory and writes the file at once on the calling thread, whereas Android's
            /// apply writes to disk in the background.
            /// </summary>
            public void Apply() => prefs.Write(changes);
        }
    }
}
