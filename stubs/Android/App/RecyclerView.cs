// Stands in for AndroidX.RecyclerView.Widget: a list that asks its adapter for the row count, view holders and their binding.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public partial class RecyclerView : ViewGroup
    {
        /// <summary>How many rows a screen shows; scrolling moves this window.</summary>
        public const int RowsPerScreen = 10;

        Adapter adapter;
        LayoutManager layoutManager;
        readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();
        readonly List<ViewHolder> rows = new List<ViewHolder>();
        bool dirty;
        internal int FirstVisible;

        public RecyclerView(Context context) : base(context) { }

        public bool HasFixedSize { get; set; }

        public void SetAdapter(Adapter adapter)
        {
            if (this.adapter != null)
                this.adapter.Lists.Remove(this);
            this.adapter = adapter;
            adapter?.Lists.Add(this);
            FirstVisible = 0;
            MarkDirty();
        }

        public Adapter GetAdapter() => adapter;

        public void SetLayoutManager(LayoutManager layout)
        {
            layoutManager = layout;
            if (layout != null)
                layout.List = this;
        }

        public LayoutManager GetLayoutManager() => layoutManager;

        /// <summary>
        /// Empty in this stub, so decorations are dropped and never drawn, unlike RecyclerView.
        /// </summary>
        public void AddItemDecoration(ItemDecoration decor) { }
        public void AddOnScrollListener(OnScrollListener listener) => scrollListeners.Add(listener);
        public void RemoveOnScrollListener(OnScrollListener listener) => scrollListeners.Remove(listener);

        internal void MarkDirty() => dirty = true;

        /// <summary>Scrolls so the position is on screen; scroll listeners hear of the move.</summary>
        public void ScrollToPosition(int position)
        {
            int count = adapter?.ItemCount ?? 0;
            int first = FirstVisible;
            if (position < first)
                first = position;
            else if (position >= first + RowsPerScreen)
                first = position - RowsPerScreen + 1;
            first = Math.Max(0, Math.Min(first, count - 1));
            if (first == FirstVisible)
                return;
            int dy = first - FirstVisible;
            FirstVisible = first;
            foreach (var listener in scrollListeners.ToList())
                listener.OnScrolled(this, 0, dy);
        }

        /// <summary>The view holder of a row, laying the list out first if its data changed.</summary>
        public ViewHolder FindViewHolderForAdapterPosition(int position)
        {
            LayoutDirty();
            // Every row has a holder here, so any position in range gives one, whereas
            // RecyclerView gives null for rows not laid out on screen.
            return position >= 0 && position < rows.Count ? rows[position] : null;
        }

        internal override bool LayoutDirty()
        {
            if (!dirty || adapter == null)
            {
                if (dirty && adapter == null)
                {
                    dirty = false;
                    ClearRows();
                    return true;
                }
                return rows.Aggregate(false, (any, row) => row.ItemView.LayoutDirty() | any);
            }
            dirty = false;
            ClearRows();
            int count = adapter.ItemCount;
            for (int position = 0; position < count; position++)
            {
                int viewType = adapter.GetItemViewType(position);
                // A new holder is created for every row on each rebuild and none is reused,
                // whereas RecyclerView creates holders only for rows it shows and recycles them.
                var holder = adapter.OnCreateViewHolder(this, viewType);
                holder.AdapterPosition = position;
                holder.ItemView.Parent?.RemoveView(holder.ItemView);
                base.AddView(holder.ItemView, -1);
                rows.Add(holder);
                adapter.OnBindViewHolder(holder, position);
            }
            return true;
        }

        void ClearRows()
        {
            foreach (var row in rows)
                row.AdapterPosition = NoPosition;
            rows.Clear();
            RemoveAllViews();
        }

        internal override string Describe() => adapter == null ? "(no adapter)" : "(" + rows.Count + " rows)";

        internal override void RenderChildren(StringBuilder text, int indent)
        {
            foreach (var row in rows)
                text.Append(' ', indent * 2).Append("row ").Append(row.AdapterPosition).Append(": ").Append(row.ItemView.Summary()).Append('\n');
        }

        public const int NoPosition = -1;
        public const long NoId = -1;

        public abstract partial class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Lists = new List<RecyclerView>();

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => NoId;

            public void NotifyDataSetChanged()
            {
                foreach (var list in Lists)
                    list.MarkDirty();
            }
        }

        public abstract partial class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new ArgumentException("itemView may not be null");
            }

            public View ItemView { get; }
            public int AdapterPosition { get; internal set; } = NoPosition;
        }

        public abstract partial class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView List;

            public int ItemCount => List?.GetAdapter()?.ItemCount ?? 0;
        }

        public abstract partial class ItemDecoration : Java.Lang.Object
        {
        }

        public abstract partial class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
        }
    }

    public partial class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }

        public int FindFirstVisibleItemPosition() => ItemCount == 0 ? RecyclerView.NoPosition : List.FirstVisible;
        public int FindLastVisibleItemPosition() => ItemCount == 0 ? RecyclerView.NoPosition : Math.Min(ItemCount, List.FirstVisible + RecyclerView.RowsPerScreen) - 1;
    }
}
