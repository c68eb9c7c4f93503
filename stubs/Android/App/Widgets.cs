// Stands in for Android.Widget (TextView, EditText, Button, ImageView, CheckBox, layouts, Toast).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Stubs;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public partial class TextView : View
    {
        string text = "";
        readonly List<ITextWatcher> watchers = new List<ITextWatcher>();
        readonly IEditable editable;
        IOnEditorActionListener editorActionListener;

        public TextView(Context context) : base(context)
        {
            editable = new Editable(() => text);
        }

        /// <summary>Setting the text tells every watcher before, during and after, as Android does.</summary>
        public virtual string Text
        {
            get => text;
            set
            {
                value ??= "";
                var old = text;
                var sequence = new Java.Lang.String(old);
                foreach (var watcher in watchers.ToList())
                    watcher.BeforeTextChanged(sequence, 0, old.Length, value.Length);
                text = value;
                sequence = new Java.Lang.String(value);
                foreach (var watcher in watchers.ToList())
                    watcher.OnTextChanged(sequence, 0, old.Length, value.Length);
                foreach (var watcher in watchers.ToList())
                    watcher.AfterTextChanged(editable);
            }
        }

        public string Hint { get; set; }
        public IEditable EditableText => editable;
        public InputTypes InputType { get; set; }

        /// <summary>
        /// The color is ignored in this stub; Android's TextView redraws its text in the given
        /// color.
        /// </summary>
        public void SetTextColor(Color color) { }

        public void AddTextChangedListener(ITextWatcher watcher) => watchers.Add(watcher);
        public void RemoveTextChangedListener(ITextWatcher watcher) => watchers.Remove(watcher);

        public void SetOnEditorActionListener(IOnEditorActionListener listener) => editorActionListener = listener;

        /// <summary>The keyboard's action key (Done, Search…), as pressed by the user.</summary>
        public void OnEditorAction(ImeAction actionCode) => editorActionListener?.OnEditorAction(this, actionCode, null);

        internal override void ApplyAttributes(XElement element)
        {
            base.ApplyAttributes(element);
            text = ResourceTable.Text(LayoutInflater.Attr(element, "text")) ?? "";
            Hint = ResourceTable.Text(LayoutInflater.Attr(element, "hint"));
        }

        internal override string Describe()
        {
            if (string.IsNullOrEmpty(text) && Hint != null)
                return Quote(text) + " hint=" + Quote(Hint);
            return string.IsNullOrEmpty(text) && !(this is EditText) ? null : Quote(text);
        }

        public interface IOnEditorActionListener
        {
            bool OnEditorAction(TextView v, ImeAction actionId, KeyEvent e);
        }
    }

    public partial class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        public override bool PerformClick()
        {
            RequestFocus();
            return base.PerformClick();
        }
    }

    public partial class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public partial class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context) { }

        /// <summary>
        /// Setting Checked here notifies nobody, whereas Android's setChecked calls the
        /// OnCheckedChangeListener when the state changes.
        /// </summary>
        public bool Checked { get; set; }

        public void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            // This stub always reports true; Android's CompoundButton returns whether a click
            // listener handled the click.
            return true;
        }

        internal override void ApplyAttributes(XElement element)
        {
            base.ApplyAttributes(element);
            Checked = LayoutInflater.Attr(element, "checked") == "true";
        }

        internal override string Describe() => (Checked ? "[x] " : "[ ] ") + Quote(Text);
    }

    public partial class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
    }

    public partial class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        /// <summary>
        /// A new empty Drawable is always returned here, where Android's ImageView gives null until
        /// an image is set.
        /// </summary>
        public Drawable Drawable { get; } = new Drawable();
    }

    public partial class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }

    public partial class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public partial class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    /// <summary>
    /// Only Long is defined; Android's ToastLength also has Short, with value 0.
    /// </summary>
    public enum ToastLength
    {
        Long = 1,
    }

    /// <summary>A short message; the host prints it once after the command that showed it.</summary>
    public partial class Toast : Java.Lang.Object
    {
        string text;

        Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The context and duration are ignored in this stub; Android keeps the toast up for a
        /// short or long time according to duration.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show()
        {
            Device.Current.Messages.Add("toast: " + text);
        }
    }
}
