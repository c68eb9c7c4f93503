// Stands in for AndroidX.Fragment.App (Fragment, FragmentManager, FragmentTransaction, FragmentActivity, pager adapters): fragments that follow their host's lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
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
        public FragmentManager FragmentManager => Manager;
        public FragmentManager ParentFragmentManager => Manager;
        public FragmentManager ChildFragmentManager => childManager ??= new FragmentManager(null, this);
        public Fragment ParentFragment => Manager?.ParentFragment;
        public string Tag { get; internal set; }
        public int Id { get; internal set; }
        public bool IsAdded => Manager != null && Manager.Added.Contains(this);
        public bool IsResumed => State == 4;
        public bool IsHidden { get; internal set; }
        public bool IsVisible => IsAdded && !IsHidden && View != null && View.IsShown;
        public Resources Resources => RequireContext().Resources;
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
        public string GetString(int resId, params object[] formatArgs) => RequireContext().GetString(resId, formatArgs);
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
        public virtual void OnHiddenChanged(bool hidden) { }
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
                            if (IsHidden)
                                View.Visibility = ViewStates.Gone;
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
        readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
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

        public IList<Fragment> Fragments => Added.ToList();
        public int BackStackEntryCount => backStack.Count;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentByTag(string tag) => Added.LastOrDefault(f => f.Tag == tag) ?? backStack.SelectMany(t => t.Fragments).LastOrDefault(f => f.Tag == tag && f.Manager == this);
        public Fragment FindFragmentById(int id) => Added.LastOrDefault(f => f.Id == id);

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

        internal void PushBackStack(FragmentTransaction transaction) => backStack.Add(transaction);

        public void PopBackStack() => Device.Current.Post(() => PopBackStackImmediate());

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            if (backStack.Count == 0)
                return false;
            var transaction = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            transaction.Reverse();
            return true;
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

        internal void RemoveFragment(Fragment fragment, bool keep)
        {
            Added.Remove(fragment);
            fragment.MoveToState(keep ? Math.Min(1, fragment.State) : 0);
            if (!keep)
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
        enum Op { Add, Replace, Remove, Show, Hide, Attach, Detach }

        readonly FragmentManager manager;
        readonly List<(Op Op, int ContainerId, Fragment Fragment, string Tag, List<Fragment> Removed)> ops = new List<(Op, int, Fragment, string, List<Fragment>)>();
        bool addToBackStack;
        bool committed;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        internal IEnumerable<Fragment> Fragments => ops.Select(o => o.Fragment).Concat(ops.Where(o => o.Removed != null).SelectMany(o => o.Removed));

        FragmentTransaction Do(Op op, int containerId, Fragment fragment, string tag)
        {
            ops.Add((op, containerId, fragment, tag, null));
            return this;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Do(Op.Add, containerViewId, fragment, null);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Do(Op.Add, containerViewId, fragment, tag);
        public FragmentTransaction Add(Fragment fragment, string tag) => Do(Op.Add, 0, fragment, tag);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Do(Op.Replace, containerViewId, fragment, null);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Do(Op.Replace, containerViewId, fragment, tag);
        public FragmentTransaction Remove(Fragment fragment) => Do(Op.Remove, 0, fragment, null);
        public FragmentTransaction Show(Fragment fragment) => Do(Op.Show, 0, fragment, null);
        public FragmentTransaction Hide(Fragment fragment) => Do(Op.Hide, 0, fragment, null);
        public FragmentTransaction Attach(Fragment fragment) => Do(Op.Attach, 0, fragment, null);
        public FragmentTransaction Detach(Fragment fragment) => Do(Op.Detach, 0, fragment, null);
        public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;
        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;
        public FragmentTransaction SetTransition(int transit) => this;

        public FragmentTransaction AddToBackStack(string name)
        {
            addToBackStack = true;
            return this;
        }

        /// <summary>Schedules the transaction on the main thread, as Android does.</summary>
        public int Commit()
        {
            if (committed)
                throw new InvalidOperationException("commit already called");
            committed = true;
            manager.Enqueue(this);
            return 0;
        }

        public int CommitAllowingStateLoss() => Commit();

        public void CommitNow()
        {
            committed = true;
            Run();
        }

        public void CommitNowAllowingStateLoss() => CommitNow();

        internal void Run()
        {
            for (int i = 0; i < ops.Count; i++)
            {
                var (op, containerId, fragment, tag, _) = ops[i];
                switch (op)
                {
                    case Op.Add:
                        fragment.Id = containerId;
                        fragment.Tag = tag ?? fragment.Tag;
                        manager.AddFragment(fragment);
                        break;
                    case Op.Replace:
                        var removed = manager.Added.Where(f => f.Id == containerId && f != fragment).ToList();
                        ops[i] = (op, containerId, fragment, tag, removed);
                        foreach (var old in removed)
                            manager.RemoveFragment(old, addToBackStack);
                        fragment.Id = containerId;
                        fragment.Tag = tag ?? fragment.Tag;
                        manager.AddFragment(fragment);
                        break;
                    case Op.Remove:
                    case Op.Detach:
                        manager.RemoveFragment(fragment, addToBackStack || op == Op.Detach);
                        break;
                    case Op.Attach:
                        manager.AddFragment(fragment);
                        break;
                    case Op.Show:
                    case Op.Hide:
                        SetHidden(fragment, op == Op.Hide);
                        break;
                }
            }
            if (addToBackStack)
                manager.PushBackStack(this);
        }

        /// <summary>Undoes the transaction (back stack pop).</summary>
        internal void Reverse()
        {
            for (int i = ops.Count - 1; i >= 0; i--)
            {
                var (op, _, fragment, _, removed) = ops[i];
                switch (op)
                {
                    case Op.Add:
                    case Op.Attach:
                        manager.RemoveFragment(fragment, op == Op.Attach);
                        break;
                    case Op.Replace:
                        manager.RemoveFragment(fragment, false);
                        foreach (var old in removed)
                            manager.AddFragment(old);
                        break;
                    case Op.Remove:
                    case Op.Detach:
                        manager.AddFragment(fragment);
                        break;
                    case Op.Show:
                    case Op.Hide:
                        SetHidden(fragment, op == Op.Show);
                        break;
                }
            }
        }

        static void SetHidden(Fragment fragment, bool hidden)
        {
            fragment.IsHidden = hidden;
            if (fragment.View != null)
                fragment.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            fragment.OnHiddenChanged(hidden);
        }
    }

    public partial class FragmentActivity : Activity
    {
        FragmentManager fragmentManager;

        public FragmentManager SupportFragmentManager => fragmentManager ??= new FragmentManager(this, null);

        internal override void DispatchState(int state) => SupportFragmentManager.Dispatch(state);

        /// <summary>Back pops the fragment back stack first, then finishes.</summary>
        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate())
                base.OnBackPressed();
        }

        internal override void CreateFragmentMenus(IMenu menu)
        {
            foreach (var fragment in SupportFragmentManager.AllFragments())
                if (fragment.HasOptionsMenu && !fragment.IsHidden && fragment.State >= 2)
                {
                    fragment.OnCreateOptionsMenu(menu, MenuInflater);
                    fragment.OnPrepareOptionsMenu(menu);
                }
        }

        internal override bool FragmentsItemSelected(IMenuItem item)
        {
            foreach (var fragment in SupportFragmentManager.AllFragments())
                if (fragment.HasOptionsMenu && !fragment.IsHidden && fragment.State >= 2 && fragment.OnOptionsItemSelected(item))
                    return true;
            return false;
        }
    }

    /// <summary>Pages that are fragments, added to the pager's container by the given fragment manager.</summary>
    public abstract partial class FragmentPagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        public const int BehaviorSetUserVisibleHint = 0;
        public const int BehaviorResumeOnlyCurrentFragment = 1;

        readonly FragmentManager manager;
        FragmentTransaction transaction;

        protected FragmentPagerAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        protected FragmentPagerAdapter(FragmentManager fm) : this(fm, BehaviorSetUserVisibleHint) { }

        protected FragmentPagerAdapter(FragmentManager fm, int behavior)
        {
            manager = fm;
        }

        public abstract Fragment GetItem(int position);

        public virtual long GetItemId(int position) => position;

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            transaction ??= manager.BeginTransaction();
            string tag = "android:switcher:" + container.Id + ":" + GetItemId(position);
            var fragment = manager.FindFragmentByTag(tag);
            if (fragment != null)
                transaction.Attach(fragment);
            else
            {
                fragment = GetItem(position);
                transaction.Add(container.Id, fragment, tag);
            }
            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            transaction ??= manager.BeginTransaction();
            transaction.Detach((Fragment)@object);
        }

        public override void FinishUpdate(ViewGroup container)
        {
            transaction?.CommitNowAllowingStateLoss();
            transaction = null;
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
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        internal ViewPager Pager;

        public abstract int Count { get; }
        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new NotSupportedException("Required method InstantiateItem was not overridden");
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) { }
        public virtual void StartUpdate(ViewGroup container) { }
        public virtual void FinishUpdate(ViewGroup container) { }
        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }
        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public string GetPageTitle(int position) => GetPageTitleFormatted(position)?.ToString();

        public void NotifyDataSetChanged() => Pager?.Populate(true);
    }

    /// <summary>Shows one page of its adapter at a time; the tree printed is the current page's.</summary>
    public partial class ViewPager : ViewGroup
    {
        PagerAdapter adapter;
        int current;
        readonly Dictionary<int, Java.Lang.Object> pages = new Dictionary<int, Java.Lang.Object>();

        public ViewPager(Context context) : base(context) { }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                {
                    adapter.StartUpdate(this);
                    foreach (var page in pages)
                        adapter.DestroyItem(this, page.Key, page.Value);
                    adapter.FinishUpdate(this);
                    adapter.Pager = null;
                }
                pages.Clear();
                adapter = value;
                current = 0;
                if (adapter != null)
                    adapter.Pager = this;
                Populate(false);
            }
        }

        public int CurrentItem
        {
            get => current;
            set => SetCurrentItem(value, false);
        }

        public int OffscreenPageLimit { get; set; } = 1;

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || adapter.Count == 0)
                return;
            item = Math.Max(0, Math.Min(item, adapter.Count - 1));
            bool changed = item != current;
            current = item;
            Populate(false);
            if (changed)
                PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
        }

        internal void Populate(bool dataChanged)
        {
            if (adapter == null)
                return;
            adapter.StartUpdate(this);
            if (dataChanged)
                foreach (var page in pages.Where(p => p.Key >= adapter.Count || adapter.GetItemPosition(p.Value) == PagerAdapter.PositionNone).ToList())
                {
                    adapter.DestroyItem(this, page.Key, page.Value);
                    pages.Remove(page.Key);
                }
            if (adapter.Count > 0)
            {
                current = Math.Min(current, adapter.Count - 1);
                if (!pages.ContainsKey(current))
                    pages[current] = adapter.InstantiateItem(this, current);
                adapter.SetPrimaryItem(this, current, pages[current]);
            }
            adapter.FinishUpdate(this);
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

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }
}
