using System;
using Android.Content;
using AndroidX.RecyclerView.Widget;

namespace Presentation.Utils
{
    /// <summary>
    /// The lists' row separator.
    /// </summary>
    public class DefaultItemDecoration : RecyclerView.ItemDecoration
    {
        public DefaultItemDecoration(Context context)
        {
        }
    }

    /// <summary>
    /// Asks for more rows once a list is scrolled down to its end.
    /// </summary>
    public class ScrollListener : RecyclerView.OnScrollListener
    {
        private readonly Action loadMore;

        public ScrollListener(Action loadMore)
        {
            this.loadMore = loadMore;
        }

        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            var layout = recyclerView.GetLayoutManager() as LinearLayoutManager;
            if (dy > 0 && layout != null && layout.FindLastVisibleItemPosition() >= layout.ItemCount - 1)
            {
                loadMore();
            }
        }
    }
}
