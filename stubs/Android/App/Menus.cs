// Stands in for Android menus (IMenu, IMenuItem, MenuInflater, PopupMenu): options and popup menus inflated from the app's menu XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Stubs;
using Android.Views;

namespace Android.Views
{
    [Flags]
    public enum ShowAsAction
    {
        Never = 0,
        IfRoom = 1,
        Always = 2,
        WithText = 4,
        CollapseActionView = 8,
    }

    public interface IMenu
    {
        IMenuItem Add(string title);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(int groupId, int itemId, int order, int titleRes);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
        void Clear();
        void RemoveItem(int id);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        int GroupId { get; }
        string Title { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        bool IsChecked { get; }
        View ActionView { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetTitle(int titleRes);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetChecked(bool isChecked);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetActionView(View view);
        void SetShowAsAction(ShowAsAction actionEnum);
    }

    /// <summary>The menu kept behind IMenu.</summary>
    public partial class Menu : Java.Lang.Object, IMenu
    {
        readonly Context context;
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        public Menu(Context context)
        {
            this.context = context;
        }

        public IMenuItem Add(string title) => Add(0, 0, 0, title);
        public IMenuItem Add(int groupId, int itemId, int order, int titleRes) => Add(groupId, itemId, order, context.GetString(titleRes));

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(context) { ItemId = itemId, GroupId = groupId, Title = title };
            Items.Add(item);
            return item;
        }

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
        public IMenuItem GetItem(int index) => Items[index];
        public int Size() => Items.Count;
        public void Clear() => Items.Clear();
        public void RemoveItem(int id) => Items.RemoveAll(i => i.ItemId == id);

        /// <summary>The visible item whose id name or title is the given text.</summary>
        public IMenuItem Find(string idOrTitle)
        {
            return Items.FirstOrDefault(i => i.IsVisible && ResourceTable.NameOf(i.ItemId) == idOrTitle)
                ?? Items.FirstOrDefault(i => i.IsVisible && string.Equals(i.Title, idOrTitle, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The visible items as the host prints them.</summary>
        public string Describe()
        {
            return string.Join(" | ", Items.Where(i => i.IsVisible).Select(i =>
                (ResourceTable.NameOf(i.ItemId) ?? i.ItemId.ToString()) + " " + View.Quote(i.Title) + (i.IsEnabled ? "" : " (disabled)") + (i.IsChecked ? " (checked)" : "")));
        }
    }

    public partial class MenuItem : Java.Lang.Object, IMenuItem
    {
        readonly Context context;

        internal MenuItem(Context context)
        {
            this.context = context;
        }

        public int ItemId { get; internal set; }
        public int GroupId { get; internal set; }
        public string Title { get; internal set; }
        public Java.Lang.ICharSequence TitleFormatted => new Java.Lang.String(Title);
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public bool IsCheckable { get; internal set; }
        public bool IsChecked { get; private set; }
        public View ActionView { get; private set; }
        public int IconRes { get; private set; }
        public ShowAsAction ShowAsAction { get; private set; }

        public IMenuItem SetTitle(string title) { Title = title; return this; }
        public IMenuItem SetTitle(int titleRes) { Title = context.GetString(titleRes); return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public IMenuItem SetChecked(bool isChecked) { IsChecked = isChecked; return this; }
        public IMenuItem SetIcon(int iconRes) { IconRes = iconRes; return this; }
        public IMenuItem SetActionView(View view) { ActionView = view; return this; }
        public void SetShowAsAction(ShowAsAction actionEnum) { ShowAsAction = actionEnum; }
    }

    public partial class MenuInflater : Java.Lang.Object
    {
        readonly Context context;

        public MenuInflater(Context context)
        {
            this.context = context;
        }

        /// <summary>Adds the items of the menu XML resource to the menu.</summary>
        public void Inflate(int menuRes, IMenu menu)
        {
            AddItems(ResourceTable.LoadXml("menu", menuRes), menu, 0);
        }

        void AddItems(XElement element, IMenu menu, int groupId)
        {
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName == "group")
                {
                    AddItems(child, menu, ResourceTable.IdOfReference(LayoutInflater.Attr(child, "id"), create: true));
                    continue;
                }
                if (child.Name.LocalName != "item")
                    continue;
                int id = ResourceTable.IdOfReference(LayoutInflater.Attr(child, "id"), create: true);
                var item = menu.Add(groupId, id, 0, ResourceTable.Text(LayoutInflater.Attr(child, "title")) ?? "");
                if (LayoutInflater.Attr(child, "visible") == "false")
                    item.SetVisible(false);
                if (LayoutInflater.Attr(child, "enabled") == "false")
                    item.SetEnabled(false);
                if (LayoutInflater.Attr(child, "checked") == "true")
                    item.SetChecked(true);
            }
        }
    }
}

namespace Android.Widget
{
    /// <summary>A menu shown over an anchor view until an item is picked or it is dismissed.</summary>
    public partial class PopupMenu : Java.Lang.Object
    {
        IOnMenuItemClickListener listener;

        public PopupMenu(Context context, View anchor)
        {
            Context = context;
            Anchor = anchor;
            Menu = new Android.Views.Menu(context);
        }

        public Context Context { get; }
        public View Anchor { get; }
        public IMenu Menu { get; }
        public MenuInflater MenuInflater => new MenuInflater(Context);
        internal Android.App.Activity Owner { get; private set; }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public void Inflate(int menuRes) => MenuInflater.Inflate(menuRes, Menu);

        public void SetOnMenuItemClickListener(IOnMenuItemClickListener listener)
        {
            this.listener = listener;
        }

        public void Show()
        {
            var device = Device.Current;
            Owner = Context as Android.App.Activity ?? device.TopActivity;
            device.Popup = this;
        }

        public void Dismiss()
        {
            var device = Device.Current;
            if (device.Popup == this)
                device.Popup = null;
        }

        /// <summary>Picks an item, as a touch does: the popup closes and the listener gets the item.</summary>
        public bool PerformItemClick(IMenuItem item)
        {
            Dismiss();
            if (listener != null)
                return listener.OnMenuItemClick(item);
            var args = new MenuItemClickEventArgs(item);
            MenuItemClick?.Invoke(this, args);
            return args.Handled;
        }

        public interface IOnMenuItemClickListener
        {
            bool OnMenuItemClick(IMenuItem item);
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(IMenuItem item)
            {
                Item = item;
            }

            public IMenuItem Item { get; }
            public bool Handled { get; set; } = true;
        }
    }
}
