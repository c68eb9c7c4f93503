// Stands in for Android dialogs (Android.App.Dialog/AlertDialog, AndroidX AlertDialog, Material BottomSheetDialog) and their listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Stubs;
using Android.Views;
using Android.Widget;

namespace Android.Content
{
    public enum DialogButtonType
    {
        Positive = -1,
    }

    public static partial class DialogInterface
    {
        public const int ButtonPositive = -1;
        public const int ButtonNegative = -2;
        public const int ButtonNeutral = -3;
    }

    public partial interface IDialogInterface
    {
    }

    public partial interface IDialogInterfaceOnShowListener
    {
        void OnShow(IDialogInterface dialog);
    }

    public partial interface IDialogInterfaceOnDismissListener
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public partial class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.App
{
    /// <summary>A window over the activity; while shown, it takes the touches.</summary>
    public partial class Dialog : Java.Lang.Object, IDialogInterface
    {
        IDialogInterfaceOnShowListener showListener;
        IDialogInterfaceOnDismissListener dismissListener;
        protected readonly LinearLayout Frame;
        internal readonly TextView TitleView;
        internal readonly FrameLayout ContentFrame;

        public Dialog(Context context)
        {
            Context = context;
            Window = new Window(context);
            Frame = new LinearLayout(context);
            TitleView = new TextView(context) { Id = Android.Resource.Id.Title, Visibility = ViewStates.Gone };
            ContentFrame = new FrameLayout(context);
            Frame.AddView(TitleView);
            Frame.AddView(ContentFrame);
            ((ViewGroup)Window.DecorView).AddView(Frame);
        }

        View focusBelow;

        public Context Context { get; }
        public Window Window { get; }
        public bool IsShowing { get; private set; }
        public bool Cancelable { get; private set; } = true;
        internal Activity OwnerActivity => Context as Activity;

        public void SetTitle(string title)
        {
            TitleView.Text = title;
            TitleView.Visibility = string.IsNullOrEmpty(title) ? ViewStates.Gone : ViewStates.Visible;
        }

        public void SetContentView(View view)
        {
            ContentFrame.RemoveAllViews();
            ContentFrame.AddView(view);
        }

        public void SetCancelable(bool flag) => Cancelable = flag;
        public void SetOnShowListener(IDialogInterfaceOnShowListener listener) => showListener = listener;
        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => dismissListener = listener;

        /// <summary>Shows the dialog; its show listener runs next on the main thread, as on a phone.</summary>
        public virtual void Show()
        {
            // This stub does not check that the owning activity's window still exists, unlike
            // Android, which throws WindowManager.BadTokenException when it shows a dialog for a
            // destroyed activity.
            if (IsShowing)
                return;
            IsShowing = true;
            var device = Device.Current;
            focusBelow = device.Focus;
            device.Dialogs.Add(this);
            device.Post(() => showListener?.OnShow(this));
        }

        public virtual void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            var device = Device.Current;
            device.Dialogs.Remove(this);
            // as on Android, the window below gets back the focus it had
            if (device.Focus == null)
                device.Focus = focusBelow;
            // The dismiss listener runs at once in this stub, unlike Android, which posts it to
            // the main thread as it does the show listener.
            dismissListener?.OnDismiss(this);
        }

        public virtual void Cancel()
        {
            Dismiss();
        }

        /// <summary>True when something in it can be touched or typed into (not a bare progress message).</summary>
        internal bool WaitsForUser => Window.DecorView.Descendants().Any(v => v.IsShown && (v.HasOnClickListeners || v is EditText));
    }

    /// <summary>What an alert dialog builder collects.</summary>
    internal sealed class AlertSpec
    {
        public string Title, Message;
        public View View;
        public string[] Items;
        public int CheckedItem = -1;
        public EventHandler<DialogClickEventArgs> ItemsHandler;
        public readonly Dictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        public bool Cancelable = true;

        public void Apply(AlertDialog dialog)
        {
            dialog.SetTitle(Title);
            if (Message != null)
                dialog.SetMessage(Message);
            if (View != null)
                dialog.SetView(View);
            if (Items != null)
                dialog.SetItems(Items, CheckedItem, ItemsHandler);
            foreach (var button in Buttons)
                dialog.SetButton(button.Key, button.Value.Text, button.Value.Handler);
            dialog.SetCancelable(Cancelable);
        }
    }

    /// <summary>A dialog row: a choice of SetSingleChoiceItems.</summary>
    internal sealed class DialogItem : TextView
    {
        public DialogItem(Context context) : base(context) { }

        public bool Checked;

        internal override string Describe() => (Checked ? "(o) " : "( ) ") + Quote(Text);
    }

    public partial class AlertDialog : Dialog
    {
        readonly TextView messageView;
        readonly LinearLayout itemsView;
        readonly LinearLayout buttonBar;
        readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();

        protected internal AlertDialog(Context context) : base(context)
        {
            messageView = new TextView(context) { Id = Android.Resource.Id.Message, Visibility = ViewStates.Gone };
            itemsView = new LinearLayout(context);
            buttonBar = new LinearLayout(context);
            Frame.AddView(messageView, 1);
            Frame.AddView(itemsView);
            Frame.AddView(buttonBar);
            foreach (int which in new[] { DialogInterface.ButtonNeutral, DialogInterface.ButtonNegative, DialogInterface.ButtonPositive })
            {
                var button = new Button(context) { Id = Android.Resource.Id.Button1 - 1 - which, Visibility = ViewStates.Gone };
                buttons[which] = button;
                buttonBar.AddView(button);
            }
        }

        /// <summary>
        /// Buttons exist from construction here, so this returns them even before Show; on Android,
        /// GetButton returns null until the dialog has been shown.
        /// </summary>
        public Button GetButton(int whichButton) => buttons.TryGetValue(whichButton, out var button) ? button : null;

        public void SetMessage(string message)
        {
            messageView.Text = message;
            messageView.Visibility = message == null ? ViewStates.Gone : ViewStates.Visible;
        }

        public void SetView(View view) => SetContentView(view);

        /// <summary>Sets a button; a touch runs the handler and closes the dialog unless the app sets its own click listener.</summary>
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            // An unknown whichButton throws KeyNotFoundException in this stub, where Android
            // throws IllegalArgumentException.
            var button = buttons[whichButton];
            button.Text = text;
            button.Visibility = ViewStates.Visible;
            button.Click += (sender, e) =>
            {
                handler?.Invoke(this, new DialogClickEventArgs(whichButton));
                Dismiss();
            };
        }

        internal void SetItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
        {
            itemsView.RemoveAllViews();
            for (int i = 0; i < items.Length; i++)
            {
                int which = i;
                var row = new DialogItem(Context) { Text = items[i], Checked = i == checkedItem };
                row.Click += (sender, e) =>
                {
                    foreach (var item in itemsView.Descendants().OfType<DialogItem>())
                        item.Checked = item == row;
                    handler?.Invoke(this, new DialogClickEventArgs(which));
                };
                itemsView.AddView(row);
            }
        }

        public partial class Builder : AlertBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context) { }

            protected override AlertDialog NewDialog() => new AlertDialog(Context);
        }
    }

    // The builder shared by the Android and AndroidX alert dialogs.
    public abstract class AlertBuilder<TBuilder, TDialog> : Java.Lang.Object
        where TBuilder : AlertBuilder<TBuilder, TDialog> where TDialog : AlertDialog
    {
        readonly AlertSpec spec = new AlertSpec();

        protected AlertBuilder(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public TBuilder SetTitle(string title) { spec.Title = title; return (TBuilder)this; }
        public TBuilder SetMessage(string message) { spec.Message = message; return (TBuilder)this; }
        public TBuilder SetMessage(int messageId) => SetMessage(Context.GetString(messageId));
        public TBuilder SetView(View view) { spec.View = view; return (TBuilder)this; }
        public TBuilder SetCancelable(bool cancelable) { spec.Cancelable = cancelable; return (TBuilder)this; }
        public TBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { spec.Buttons[DialogInterface.ButtonPositive] = (text, handler); return (TBuilder)this; }
        public TBuilder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(Context.GetString(textId), handler);
        public TBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { spec.Buttons[DialogInterface.ButtonNegative] = (text, handler); return (TBuilder)this; }
        public TBuilder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(Context.GetString(textId), handler);
        public TBuilder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler) { spec.Items = items; spec.CheckedItem = checkedItem; spec.ItemsHandler = handler; return (TBuilder)this; }

        protected abstract TDialog NewDialog();

        public TDialog Create()
        {
            var dialog = NewDialog();
            spec.Apply(dialog);
            return dialog;
        }

        public TDialog Show()
        {
            var dialog = Create();
            dialog.Show();
            return dialog;
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public partial class AlertDialog : Android.App.AlertDialog
    {
        protected internal AlertDialog(Context context) : base(context) { }

        public new partial class Builder : Android.App.AlertBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context) { }

            protected override AlertDialog NewDialog() => new AlertDialog(Context);
        }
    }
}

namespace Google.Android.Material.BottomSheet
{
    public partial class BottomSheetDialog : global::Android.App.Dialog
    {
        public BottomSheetDialog(Context context) : base(context) { }
    }
}
