// Stand-in for the other AndroidX libraries the app uses: ViewPager, SwipeRefreshLayout, ConstraintLayout,
// Core (FileProvider, ContextCompat, ShareCompat) and Lifecycle (ProcessLifecycleOwner).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        internal ViewPager Pager;
        public abstract int Count { get; }
        public virtual void NotifyDataSetChanged() => Pager?.Populate();
        internal virtual View Page(ViewPager pager, int position) => null;
    }

    /// <summary>Holds the current page's view only.</summary>
    public class ViewPager : ViewGroup
    {
        PagerAdapter _adapter;
        int _current;

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                _current = 0;
                if (value != null)
                    value.Pager = this;
                Populate();
            }
        }

        public int CurrentItem
        {
            get => _current;
            set => SetCurrentItem(value, false);
        }

        /// <summary>
        /// smoothScroll is ignored and the page switches at once, where ViewPager animates the
        /// scroll when it is true.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (_adapter == null || _adapter.Count == 0)
                return;
            item = Math.Clamp(item, 0, _adapter.Count - 1);
            if (item == _current)
                return;
            _current = item;
            Populate();
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
        }

        internal void Populate()
        {
            RemoveAllViews();
            if (_adapter == null || _adapter.Count == 0)
                return;
            var page = _adapter.Page(this, _current);
            if (page != null)
            {
                page.ParentGroup?.RemoveView(page);
                AddView(page);
            }
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool Refreshing { get; set; }
        public event EventHandler Refresh;
        /// <summary>
        /// Empty in this stub, unlike SwipeRefreshLayout, which sets the colors its progress
        /// spinner cycles through.
        /// </summary>
        public void SetColorSchemeResources(params int[] colorResIds) { }

        internal void PullToRefresh()
        {
            if (!Enabled || Refreshing)
                return;
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context) : base(context) { }
        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>Constraints are not laid out here; a set is kept and applied as a no-op.</summary>
    public class ConstraintSet : Java.Lang.Object
    {
        readonly Dictionary<int, string> _ratios = new Dictionary<int, string>();
        public void Clone(ConstraintLayout constraintLayout) { }
        public void SetDimensionRatio(int viewId, string ratio) => _ratios[viewId] = ratio;
        public void ApplyTo(ConstraintLayout constraintLayout) { }
    }
}

namespace AndroidX.Core.Content
{
    public class FileProvider : Java.Lang.Object
    {
        internal static readonly Dictionary<string, string> Files = new Dictionary<string, string>();

        /// <summary>
        /// Builds the URI from the file name alone under a fixed "files" path and never checks the
        /// file, while FileProvider maps the path through the roots set in its XML meta-data and
        /// throws when the file lies outside them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var uri = Android.Net.Uri.Parse("content://" + authority + "/files/" + System.Uri.EscapeDataString(file.Name));
            lock (Files)
                Files[uri.ToString()] = file.AbsolutePath;
            return uri;
        }
    }

    public static class ContextCompat
    {
        public static Color GetColor(Context context, int id) => context.Resources.GetColor(id, null);
        public static Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id, null);
    }
}

namespace AndroidX.Core.App
{
    public static class ShareCompat
    {
        public class IntentBuilder : Java.Lang.Object
        {
            readonly Activity _activity;
            readonly Intent _intent = new Intent(Intent.ActionSend);

            public IntentBuilder(Context launchingContext) { _activity = launchingContext as Activity; }
            public static IntentBuilder From(Activity launchingActivity) => new IntentBuilder(launchingActivity);
            public IntentBuilder SetType(string mimeType) { _intent.SetType(mimeType); return this; }
            public IntentBuilder SetText(string text) { _intent.PutExtra(Intent.ExtraText, text); return this; }
            public IntentBuilder SetStream(Android.Net.Uri streamUri) { _intent.PutExtra(Intent.ExtraStream, streamUri); return this; }
            public Intent CreateChooserIntent() => Intent.CreateChooser(_intent, null);
            public void StartChooser() => _activity.StartActivity(CreateChooserIntent());
        }
    }
}

namespace AndroidX.Lifecycle
{
    public interface ILifecycleObserver { }

    public interface ILifecycleOwner
    {
        Lifecycle Lifecycle { get; }
    }

    public abstract class Lifecycle : Java.Lang.Object
    {
        public abstract void AddObserver(ILifecycleObserver observer);
        public abstract void RemoveObserver(ILifecycleObserver observer);

        public sealed class Event : Java.Lang.Object
        {
            Event() { }

            [AttributeUsage(AttributeTargets.Method)]
            public sealed class OnStartAttribute : Attribute { }

            [AttributeUsage(AttributeTargets.Method)]
            public sealed class OnStopAttribute : Attribute { }

            [AttributeUsage(AttributeTargets.Method)]
            public sealed class OnDestroyAttribute : Attribute { }
        }
    }

    /// <summary>Calls the observers' methods marked [Lifecycle.Event.OnStart]/[OnStop] when the app's first
    /// activity starts / its last one stops (ON_DESTROY is never sent, as on Android).</summary>
    public sealed class ProcessLifecycleOwner : Java.Lang.Object, ILifecycleOwner
    {
        internal static readonly Registry Observers = new Registry();
        static readonly ProcessLifecycleOwner Instance = new ProcessLifecycleOwner();
        ProcessLifecycleOwner() { }
        public static ILifecycleOwner Get() => Instance;
        public Lifecycle Lifecycle => Observers;

        internal sealed class Registry : Lifecycle
        {
            readonly List<ILifecycleObserver> _observers = new List<ILifecycleObserver>();
            /// <summary>
            /// The observer is only added to the list here, while Android's lifecycle registry also
            /// brings a new observer up to the owner's current state at once. An observer added
            /// while the app is started would get its start call there but not here.
            /// </summary>
            public override void AddObserver(ILifecycleObserver observer) => _observers.Add(observer);
            public override void RemoveObserver(ILifecycleObserver observer) => _observers.Remove(observer);

            internal void Dispatch(Type attribute)
            {
                foreach (var o in _observers.ToList())
                    foreach (var m in o.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                                 .Where(m => m.IsDefined(attribute, true) && m.GetParameters().Length == 0))
                        m.Invoke(o, null);
            }
        }
    }
}
