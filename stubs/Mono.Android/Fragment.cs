// Stand-in for AndroidX.Fragment.App: FragmentActivity, Fragment, DialogFragment, FragmentManager with
// transactions and back stack, FragmentPagerAdapter.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Testing;
using Android.Views;

namespace AndroidX.Fragment.App;

public class FragmentActivity : Activity
{
    FragmentManager _manager;
    public FragmentActivity() { }
    protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    public FragmentManager SupportFragmentManager => _manager ??= new FragmentManager(this, null);

    public override void OnBackPressed()
    {
        if (!SupportFragmentManager.PopBackStackImmediate())
            base.OnBackPressed();
    }

    internal override void DispatchFragments(int state)
    {
        SupportFragmentManager.ExecPendingActions();
        SupportFragmentManager.Dispatch(state);
    }

    internal override void DispatchConfigurationChanged(Configuration config)
    {
        base.DispatchConfigurationChanged(config);
        SupportFragmentManager.ConfigurationChanged(config);
    }
}

public class Fragment : Java.Lang.Object
{
    internal int LifeState;
    internal FragmentManager Manager, Child;
    internal int ContainerId;
    internal bool InLayout, AddedFlag;

    public Fragment() { }

    public FragmentActivity Activity { get; internal set; }
    public Context Context => Activity;
    public Resources Resources => Activity?.Resources ?? throw new InvalidOperationException($"Fragment {GetType().Name} not attached to a context.");
    public View View { get; internal set; }
    public int Id { get; internal set; }
    public string Tag { get; internal set; }
    public FragmentManager FragmentManager => Manager;
    public FragmentManager ChildFragmentManager => Child ??= new FragmentManager(null, this);
    public LayoutInflater LayoutInflater => new LayoutInflater(Activity, this);
    public bool IsAdded => AddedFlag && Activity != null;
    public bool IsHidden { get; internal set; }
    public bool IsVisible => IsAdded && !IsHidden && View != null && View.IsAttachedToWindow && View.Visibility == ViewStates.Visible;

    /// <summary>
    /// This stub throws a .NET InvalidOperationException, unlike AndroidX, where the binding
    /// surfaces Java.Lang.IllegalStateException, so a catch for the Java type won't see this one.
    /// </summary>
    public FragmentActivity RequireActivity() => Activity ?? throw new InvalidOperationException($"Fragment {GetType().Name} not attached to an activity.");

    public virtual void OnCreate(Bundle savedInstanceState) { }
    public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
    public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
    public virtual void OnStart() { }
    public virtual void OnResume() { }
    public virtual void OnPause() { }
    public virtual void OnStop() { }
    public virtual void OnDestroyView() { }
    public virtual void OnDestroy() { }
    public virtual void OnHiddenChanged(bool hidden) { }
    public virtual void OnConfigurationChanged(Configuration newConfig) { }
}

public class DialogFragment : Fragment
{
    bool _dismissed, _cancelable = true;
    int _backStackId = -1;

    public Dialog Dialog { get; internal set; }
    public bool ShowsDialog { get; set; } = true;
    public bool Cancelable
    {
        get => _cancelable;
        set { _cancelable = value; Dialog?.SetCancelable(value); }
    }

    public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

    public virtual void Show(FragmentManager manager, string tag)
    {
        _dismissed = false;
        _backStackId = -1;
        manager.BeginTransaction().Add(this, tag).Commit();
    }

    public virtual int Show(FragmentTransaction transaction, string tag)
    {
        _dismissed = false;
        transaction.Add(this, tag);
        return _backStackId = transaction.Commit();
    }

    /// <summary>Closes the dialog and removes the fragment; nothing happens when it is not shown.</summary>
    public virtual void Dismiss() => DismissInternal();
    public virtual void OnDismiss(IDialogInterface dialog) => DismissInternal();
    public virtual void OnCancel(IDialogInterface dialog) { }

    void DismissInternal()
    {
        if (_dismissed || !IsAdded)
            return;
        _dismissed = true;
        Dialog?.Dismiss();
        if (_backStackId >= 0)
            Manager.PopBackStack();
        else
            Manager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
    }

    internal void CreateDialog()
    {
        _dismissed = false;
        ShowsDialog = ContainerId == 0;
        if (!ShowsDialog)
            return;
        Dialog = OnCreateDialog(null);
        Dialog.Fragment = this;
    }

    internal void ShowDialog()
    {
        if (!ShowsDialog || Dialog == null)
            return;
        if (View != null && View.ParentGroup == null)
            Dialog.SetContentView(View);
        Dialog.SetCancelable(_cancelable);
        Dialog.Show();
    }

    internal void DestroyDialog()
    {
        Dialog?.Hide();
        Dialog?.Root.RemoveAllViews();
        Dialog = null;
    }
}

public class FragmentManager : Java.Lang.Object
{
    readonly FragmentActivity _activity;
    readonly Fragment _parent;
    internal int State;
    internal readonly List<Fragment> Added = new List<Fragment>();
    readonly List<FragmentTransaction> _backStack = new List<FragmentTransaction>();
    readonly List<FragmentTransaction> _pending = new List<FragmentTransaction>();

    internal FragmentManager(FragmentActivity activity, Fragment parent)
    {
        _activity = activity;
        _parent = parent;
    }

    FragmentActivity Host => _activity ?? _parent.Activity;

    public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
    public Fragment FindFragmentById(int id) => Added.LastOrDefault(f => f.Id == id);
    public Fragment FindFragmentByTag(string tag) => Added.LastOrDefault(f => f.Tag == tag);
    public IList<Fragment> Fragments => Added.ToList();
    public int BackStackEntryCount => _backStack.Count;
    public IBackStackEntry GetBackStackEntryAt(int index) => _backStack[index];
    public void PopBackStack() => Device.Post(() => PopBackStackImmediate());
    public bool ExecutePendingTransactions() => ExecPendingActions();

    public bool PopBackStackImmediate()
    {
        ExecPendingActions();
        if (_backStack.Count == 0)
            return false;
        var last = _backStack[_backStack.Count - 1];
        _backStack.RemoveAt(_backStack.Count - 1);
        last.Revert();
        return true;
    }

    internal bool ExecPendingActions()
    {
        var any = false;
        while (_pending.Count > 0)
        {
            var t = _pending[0];
            _pending.RemoveAt(0);
            t.Run();
            any = true;
        }
        return any;
    }

    internal int Enqueue(FragmentTransaction t, bool now)
    {
        if (t.AddToBack)
            t.Index = _backStack.Count + _pending.Count(p => p.AddToBack);
        if (now)
            t.Run();
        else
        {
            _pending.Add(t);
            Device.Post(() => ExecPendingActions());
        }
        return t.Index;
    }

    internal void BackStackAdd(FragmentTransaction t) => _backStack.Add(t);

    internal void AddFragment(Fragment f, int containerId, string tag)
    {
        if (Added.Contains(f))
            throw new InvalidOperationException("Fragment already added: " + f.GetType().Name);
        f.ContainerId = containerId;
        f.Id = containerId;
        if (tag != null)
            f.Tag = tag;
        f.Manager = this;
        f.AddedFlag = true;
        Added.Add(f);
        Move(f, Target(f));
    }

    internal void RemoveFragment(Fragment f, bool keepInstance)
    {
        if (!Added.Remove(f))
            return;
        f.AddedFlag = false;
        Move(f, keepInstance ? 1 : 0);
    }

    internal void SetHidden(Fragment f, bool hidden)
    {
        if (f.IsHidden == hidden)
            return;
        f.IsHidden = hidden;
        if (f.View != null)
            f.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
        f.OnHiddenChanged(hidden);
    }

    /// <summary>A fragment declared by a &lt;fragment&gt; tag: added and given its view at once.</summary>
    internal View AddFromLayout(Fragment f, int id, string tag, ViewGroup parent)
    {
        if (!Added.Contains(f))
        {
            f.InLayout = true;
            f.ContainerId = parent?.Id ?? 0;
            f.Manager = this;
            f.AddedFlag = true;
            Added.Add(f);
        }
        f.Id = id;
        f.Tag = tag;
        Move(f, 1);
        if (f.LifeState == 1)
        {
            f.View = f.OnCreateView(f.LayoutInflater, parent, null);
            if (f.View != null)
                f.OnViewCreated(f.View, null);
            f.LifeState = 2;
            f.Child?.Dispatch(2);
        }
        if (State > 0)
            Move(f, Target(f));
        return f.View;
    }

    int Target(Fragment f) => f.InLayout ? (State == 0 ? 0 : Math.Max(State, 2)) : State;

    internal void Dispatch(int state)
    {
        State = state;
        foreach (var f in Added.ToList())
            Move(f, Target(f));
    }

    internal void ConfigurationChanged(Configuration config)
    {
        foreach (var f in Added.ToList())
        {
            f.OnConfigurationChanged(config);
            f.Child?.ConfigurationChanged(config);
        }
    }

    void Move(Fragment f, int target)
    {
        while (f.LifeState < target)
        {
            switch (f.LifeState)
            {
                case 0:
                    f.Manager = this;
                    f.Activity = Host;
                    (f as DialogFragment)?.CreateDialog();
                    // Every lifecycle call in this stub gets a null savedInstanceState, unlike
                    // AndroidX, which hands on the saved state when a fragment is recreated.
                    f.OnCreate(null);
                    break;
                case 1:
                    if (f.View == null)
                        CreateView(f);
                    break;
                case 2:
                    f.OnStart();
                    (f as DialogFragment)?.ShowDialog();
                    break;
                case 3:
                    f.OnResume();
                    break;
            }
            f.LifeState++;
            f.Child?.Dispatch(f.LifeState);
        }
        while (f.LifeState > target)
        {
            f.Child?.Dispatch(f.LifeState - 1);
            switch (f.LifeState)
            {
                case 4:
                    f.OnPause();
                    break;
                case 3:
                    f.OnStop();
                    (f as DialogFragment)?.Dialog?.Hide();
                    break;
                case 2:
                    f.OnDestroyView();
                    (f as DialogFragment)?.DestroyDialog();
                    f.View?.ParentGroup?.RemoveView(f.View);
                    f.View = null;
                    break;
                case 1:
                    f.OnDestroy();
                    f.Activity = null;
                    f.Child = null;
                    break;
            }
            f.LifeState--;
        }
    }

    void CreateView(Fragment f)
    {
        ViewGroup container = null;
        if (f.ContainerId != 0)
        {
            var root = _parent != null ? _parent.View : Host.Decor;
            container = root?.FindViewById(f.ContainerId) as ViewGroup
                ?? throw new InvalidOperationException($"No view found for id {Device.IdName(f.ContainerId)} for fragment {f.GetType().Name}");
        }
        var view = f.OnCreateView(f.LayoutInflater, container, null);
        f.View = view;
        if (view == null)
            return;
        if (f.IsHidden)
            view.Visibility = ViewStates.Gone;
        container?.AddView(view);
        f.OnViewCreated(view, null);
    }

    public interface IBackStackEntry
    {
        int Id { get; }
        string Name { get; }
    }
}

public class FragmentTransaction : Java.Lang.Object, FragmentManager.IBackStackEntry
{
    enum Kind { Add, Remove, Replace, Hide, Show }

    sealed class Op
    {
        public Kind Kind;
        public Fragment Fragment;
        public int Container;
        public string Tag;
        public List<Fragment> Replaced;
    }

    readonly FragmentManager _manager;
    readonly List<Op> _ops = new List<Op>();
    internal bool AddToBack;
    internal int Index = -1;

    internal FragmentTransaction(FragmentManager manager) { _manager = manager; }

    public int Id => Index;
    public string Name { get; private set; }

    FragmentTransaction With(Kind kind, Fragment f, int container = 0, string tag = null)
    {
        _ops.Add(new Op { Kind = kind, Fragment = f, Container = container, Tag = tag });
        return this;
    }

    public FragmentTransaction Add(int containerViewId, Fragment fragment) => With(Kind.Add, fragment, containerViewId);
    public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => With(Kind.Add, fragment, containerViewId, tag);
    public FragmentTransaction Add(Fragment fragment, string tag) => With(Kind.Add, fragment, 0, tag);
    public FragmentTransaction Replace(int containerViewId, Fragment fragment) => With(Kind.Replace, fragment, containerViewId);
    public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => With(Kind.Replace, fragment, containerViewId, tag);
    public FragmentTransaction Remove(Fragment fragment) => With(Kind.Remove, fragment);
    public FragmentTransaction Hide(Fragment fragment) => With(Kind.Hide, fragment);
    public FragmentTransaction Show(Fragment fragment) => With(Kind.Show, fragment);
    /// <summary>
    /// Both animation ids are ignored in this stub, unlike AndroidX, which plays them as fragments
    /// enter and leave their containers.
    /// </summary>
    public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;

    public FragmentTransaction AddToBackStack(string name)
    {
        AddToBack = true;
        Name = name;
        return this;
    }

    /// <summary>Runs on the next turn of the UI queue (or when the activity starts); returns the back stack id or -1.</summary>
    public int Commit() => _manager.Enqueue(this, false);
    /// <summary>
    /// There is no saved-state check in this stub, so this call and Commit behave alike, unlike
    /// AndroidX, where Commit throws IllegalStateException once the activity has saved its state.
    /// </summary>
    public int CommitAllowingStateLoss() => Commit();
    /// <summary>
    /// A transaction marked by AddToBackStack is still run and pushed here, unlike AndroidX, where
    /// CommitNow on such a transaction throws IllegalStateException.
    /// </summary>
    public void CommitNow() => _manager.Enqueue(this, true);
    public void CommitNowAllowingStateLoss() => CommitNow();

    internal void Run()
    {
        foreach (var op in _ops)
            switch (op.Kind)
            {
                case Kind.Add:
                    _manager.AddFragment(op.Fragment, op.Container, op.Tag);
                    break;
                case Kind.Replace:
                    op.Replaced = _manager.Added.Where(f => f.ContainerId == op.Container && f != op.Fragment).ToList();
                    foreach (var f in op.Replaced)
                        _manager.RemoveFragment(f, AddToBack);
                    _manager.AddFragment(op.Fragment, op.Container, op.Tag);
                    break;
                case Kind.Remove:
                    _manager.RemoveFragment(op.Fragment, AddToBack);
                    break;
                case Kind.Hide:
                    _manager.SetHidden(op.Fragment, true);
                    break;
                case Kind.Show:
                    _manager.SetHidden(op.Fragment, false);
                    break;
            }
        if (AddToBack)
            _manager.BackStackAdd(this);
    }

    internal void Revert()
    {
        foreach (var op in Enumerable.Reverse(_ops))
            switch (op.Kind)
            {
                case Kind.Add:
                    _manager.RemoveFragment(op.Fragment, false);
                    break;
                case Kind.Replace:
                    _manager.RemoveFragment(op.Fragment, false);
                    foreach (var f in op.Replaced)
                        _manager.AddFragment(f, f.ContainerId, f.Tag);
                    break;
                case Kind.Remove:
                    _manager.AddFragment(op.Fragment, op.Fragment.ContainerId, op.Fragment.Tag);
                    break;
                case Kind.Hide:
                    _manager.SetHidden(op.Fragment, false);
                    break;
                case Kind.Show:
                    _manager.SetHidden(op.Fragment, true);
                    break;
            }
    }
}

/// <summary>Adds each page's fragment to the manager the first time the pager shows it.</summary>
public abstract class FragmentPagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
{
    readonly FragmentManager _manager;
    protected FragmentPagerAdapter(FragmentManager fm) { _manager = fm; }

    public abstract Fragment GetItem(int position);

    internal override View Page(AndroidX.ViewPager.Widget.ViewPager pager, int position)
    {
        var tag = "android:switcher:" + pager.Id + ":" + position;
        var f = _manager.FindFragmentByTag(tag);
        if (f == null)
            _manager.BeginTransaction().Add(pager.Id, f = GetItem(position), tag).CommitNow();
        return f.View;
    }
}
