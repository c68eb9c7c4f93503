// Stands in for AndroidX.Fragment.App (Fragment, FragmentManager, FragmentTransaction, FragmentActivity, pager adapters): fragments that follow their host's lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Stubs;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public partial class Fragment : Java.Lang.Object
    {
        // 0 initializing, 1 created, 2 view created, 3 started, 4 resumed (as FragmentManager counts).
        internal int State;
        internal FragmentManager Manager;
        FragmentManager childManager;
        bool hasOptionsMenu;

        public Fragment() { }

        public Bundle Arguments { get; set; }
        public FragmentActivity Activity => Manager?.Host;
        public Context Context => Activity;
        public View View { get; private set; }
        public FragmentManager ChildFragmentManager => childManager ??= new FragmentManager(null, this);
        public string Tag { get; internal set; }
        public int Id { get; internal set; }
        public LayoutInflater LayoutInflater => LayoutInflater.From(RequireContext());

        public bool HasOptionsMenu
        {
            get => hasOptionsMenu;
            set
            {
                hasOptionsMenu = value;
                Activity?.InvalidateOptionsMenu();
            }
        }

        public FragmentActivity RequireActivity() => Activity ?? throw new InvalidOperationException("Fragment " + GetType().Name + " not attached to an activity.");
        public Context RequireContext() => RequireActivity();
        public string GetString(int resId) => RequireContext().GetString(resId);
        public void StartActivity(Intent intent) => RequireActivity().StartActivity(intent);

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual void OnPrepareOptionsMenu(IMenu menu) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        /// <summary>Moves the fragment up or down its lifecycle to the given state, its child fragments with it.</summary>
        internal void MoveToState(int target)
        {
            while (State < target)
            {
                switch (State)
                {
                    case 0:
                        OnAttach(Activity);
                        OnCreate(null);
                        State = 1;
                        childManager?.Dispatch(1);
                        break;
                    case 1:
                        var container = Manager.FindContainer(Id, this);
                        View = OnCreateView(LayoutInflater, container, null);
                        if (View != null)
                        {
                            container?.AddView(View);
                            OnViewCreated(View, null);
                        }
                        OnActivityCreated(null);
                        State = 2;
                        childManager?.Dispatch(2);
                        break;
                    case 2:
                        OnStart();
                        State = 3;
                        childManager?.Dispatch(3);
                        break;
                    case 3:
                        OnResume();
                        State = 4;
                        childManager?.Dispatch(4);
                        break;
                }
            }
            while (State > target)
            {
                switch (State)
                {
                    case 4:
                        childManager?.Dispatch(3);
                        OnPause();
                        State = 3;
                        break;
                    case 3:
                        childManager?.Dispatch(2);
                        OnStop();
                        State = 2;
                        break;
                    case 2:
                        childManager?.Dispatch(1);
                        OnDestroyView();
                        View?.Parent?.RemoveView(View);
                        View = null;
                        State = 1;
                        break;
                    case 1:
                        childManager?.Dispatch(0);
                        OnDestroy();
                        OnDetach();
                        State = 0;
                        break;
                }
            }
        }
    }

    public partial class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity host;
        internal readonly List<Fragment> Added = new List<Fragment>();
        readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();
        internal int State;

        internal FragmentManager(FragmentActivity host, Fragment parent)
        {
            this.host = host;
            ParentFragment = parent;
            if (parent != null)
                State = parent.State;
        }

        internal FragmentActivity Host => host ?? ParentFragment?.Activity;
        internal Fragment ParentFragment { get; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentByTag(string tag) => Added.LastOrDefault(f => f.Tag == tag);

        /// <summary>Runs committed transactions now.</summary>
        public bool ExecutePendingTransactions()
        {
            bool any = false;
            while (pending.Count > 0)
            {
                var transaction = pending[0];
                pending.RemoveAt(0);
                transaction.Run();
                any = true;
            }
            return any;
        }

        internal void Enqueue(FragmentTransaction transaction)
        {
            pending.Add(transaction);
            Device.Current.Post(() => ExecutePendingTransactions());
        }

        internal void Dispatch(int state)
        {
            State = state;
            foreach (var fragment in Added.ToList())
                fragment.MoveToState(state);
        }

        internal void AddFragment(Fragment fragment)
        {
            fragment.Manager = this;
            if (!Added.Contains(fragment))
                Added.Add(fragment);
            fragment.MoveToState(State);
            Host?.InvalidateOptionsMenu();
        }

        internal void RemoveFragment(Fragment fragment)
        {
            Added.Remove(fragment);
            fragment.MoveToState(0);
            fragment.Manager = null;
            Host?.InvalidateOptionsMenu();
        }

        /// <summary>The container view of a fragment: in the activity's views, or its parent fragment's.</summary>
        internal ViewGroup FindContainer(int id, Fragment fragment)
        {
            if (id == 0)
                return null;
            View root = ParentFragment != null ? ParentFragment.View : Host?.Window.DecorView;
            return root?.FindViewById(id) as ViewGroup
                ?? throw new ArgumentException("No view found for id 0x" + id.ToString("x") + " (" + ResourceTable.NameOf(id) + ") for fragment " + fragment.GetType().Name);
        }

        /// <summary>The added fragments, their children after them.</summary>
        internal IEnumerable<Fragment> AllFragments()
        {
            foreach (var fragment in Added.ToList())
            {
                yield return fragment;
                if (fragment.State > 0)
                    foreach (var child in fragment.ChildFragmentManager.AllFragments())
                        yield return child;
            }
        }
    }

    public partial class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<(int ContainerId, Fragment Fragment, string Tag)> replaces = new List<(int, Fragment, string)>();
        bool committed;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            // This stub accepts a container id of 0, unlike AndroidX, which throws
            // IllegalArgumentException; with 0 the fragment gets no container, so its view is not
            // attached to any view.
            replaces.Add((containerViewId, fragment, tag));
            return this;
        }

        /// <summary>Schedules the transaction on the main thread, as Android does.</summary>
        public int Commit()
        {
            // This stub has no saved-state check, unlike AndroidX, which throws
            // IllegalStateException when a transaction is committed after the host has saved its
            // state.
            if (committed)
                throw new InvalidOperationException("commit already called");
            committed = true;
            manager.Enqueue(this);
            // Always 0 in this stub, which has no back stack; AndroidX returns a negative number
            // for a transaction that was not added to the back stack.
            return 0;
        }

        internal void Run()
        {
            foreach (var (containerId, fragment, tag) in replaces)
            {
                foreach (var old in manager.Added.Where(f => f.Id == containerId && f != fragment).ToList())
                    manager.RemoveFragment(old);
                fragment.Id = containerId;
                fragment.Tag = tag ?? fragment.Tag;
                manager.AddFragment(fragment);
            }
        }
    }

    public partial class FragmentActivity : Activity
    {
        FragmentManager fragmentManager;

        public FragmentManager SupportFragmentManager => fragmentManager ??= new FragmentManager(this, null);

        internal override void DispatchState(int state) => SupportFragmentManager.Dispatch(state);

        internal override void CreateFragmentMenus(IMenu menu)
        {
            foreach (var fragment in SupportFragmentManager.AllFragments())
                if (fragment.HasOptionsMenu && fragment.State >= 2)
                {
                    fragment.OnCreateOptionsMenu(menu, MenuInflater);
                    fragment.OnPrepareOptionsMenu(menu);
                }
        }

        internal override bool FragmentsItemSelected(IMenuItem item)
        {
            foreach (var fragment in SupportFragmentManager.AllFragments())
                if (fragment.HasOptionsMenu && fragment.State >= 2 && fragment.OnOptionsItemSelected(item))
                    return true;
            return false;
        }
    }

    /// <summary>Pages that are fragments, added to the pager's container by the given fragment manager.</summary>
    public abstract partial class FragmentPagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        readonly FragmentManager manager;

        /// <summary>
        /// Both arguments are ignored and the manager stays null, so InstantiateItem then throws
        /// NullReferenceException; in the Android bindings this constructor wraps an existing Java
        /// object.
        /// </summary>
        protected FragmentPagerAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        protected FragmentPagerAdapter(FragmentManager fm)
        {
            manager = fm;
        }

        /// <summary>
        /// The behavior is ignored in this stub; AndroidX uses it to decide whether only the
        /// current page's fragment reaches the resumed state.
        /// </summary>
        protected FragmentPagerAdapter(FragmentManager fm, int behavior) : this(fm) { }

        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            // This stub calls GetItem each time and adds the fragment at once; AndroidX first
            // looks for an existing fragment by a tag built from the container id and item id, and
            // adds new ones in a transaction committed in FinishUpdate.
            var fragment = GetItem(position);
            fragment.Id = container.Id;
            manager.AddFragment(fragment);
            return fragment;
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;
    }

    public abstract partial class FragmentStatePagerAdapter : FragmentPagerAdapter
    {
        protected FragmentStatePagerAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        protected FragmentStatePagerAdapter(FragmentManager fm) : base(fm) { }
        protected FragmentStatePagerAdapter(FragmentManager fm, int behavior) : base(fm, behavior) { }
    }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract partial class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new NotSupportedException("Required method InstantiateItem was not overridden");
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public string GetPageTitle(int position) => GetPageTitleFormatted(position)?.ToString();
    }

    /// <summary>Shows one page of its adapter at a time; the tree printed is the current page's.</summary>
    public partial class ViewPager : ViewGroup
    {
        PagerAdapter adapter;
        int current;
        readonly Dictionary<int, Java.Lang.Object> pages = new Dictionary<int, Java.Lang.Object>();

        public ViewPager(Context context) : base(context) { }

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                Populate();
            }
        }

        public int CurrentItem
        {
            get => current;
            set
            {
                if (adapter == null || adapter.Count == 0)
                    return;
                current = Math.Max(0, Math.Min(value, adapter.Count - 1));
                Populate();
            }
        }

        void Populate()
        {
            if (adapter == null || adapter.Count == 0)
                return;
            current = Math.Min(current, adapter.Count - 1);
            // Only the current page is instantiated here, and no page is ever destroyed; Android's
            // ViewPager by default also keeps one page on each side of the current one and
            // destroys pages beyond that.
            if (!pages.ContainsKey(current))
                pages[current] = adapter.InstantiateItem(this, current);
        }

        internal override void RenderChildren(System.Text.StringBuilder text, int indent)
        {
            if (adapter == null || !pages.TryGetValue(current, out var page))
                return;
            text.Append(' ', indent * 2).Append("page ").Append(current + 1).Append('/').Append(adapter.Count);
            var title = adapter.GetPageTitle(current);
            if (title != null)
                text.Append(' ').Append(Quote(title));
            text.Append('\n');
            for (int i = 0; i < ChildCount; i++)
                if (adapter.IsViewFromObject(GetChildAt(i), page))
                    GetChildAt(i).Render(text, indent + 1);
        }
    }
}
