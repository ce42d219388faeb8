// Stand-in for Android.Views.Animations: animations end at once (on the next turn of the UI queue) in
// their final state.
using System;
using Android.Testing;

namespace Android.Views.Animations;

public enum RepeatMode { Restart = 1, Reverse = 2 }

/// <summary>Ends (on the next turn of the UI queue) in its final state; infinite ones run until ClearAnimation.</summary>
public abstract class Animation : Java.Lang.Object
{
    public const int Infinite = -1;
    IAnimationListener _listener;

    public long Duration { get; set; }
    public long StartOffset { get; set; }
    public int RepeatCount { get; set; }
    public RepeatMode RepeatMode { get; set; } = RepeatMode.Restart;
    public bool FillAfter { get; set; }
    public bool FillBefore { get; set; } = true;

    public event EventHandler<AnimationStartEventArgs> AnimationStart;
    public event EventHandler<AnimationEndEventArgs> AnimationEnd;
    public void SetAnimationListener(IAnimationListener listener) => _listener = listener;

    /// <summary>True when the animation ends at its "to" values (else it comes back to "from").</summary>
    internal bool EndsAtTo => !(RepeatMode == RepeatMode.Reverse && RepeatCount % 2 == 1);
    internal virtual void ApplyEnd(View view) { }

    /// <summary>
    /// OnAnimationRepeat is never called in this stub, while Android calls it on each repeat.
    /// </summary>
    internal void Begin(View view)
    {
        Device.Post(() =>
        {
            AnimationStart?.Invoke(this, new AnimationStartEventArgs(this));
            _listener?.OnAnimationStart(this);
            if (RepeatCount != Infinite && view.Animation == this)
                Stop(view);
        }, 0, view);
    }

    internal void Stop(View view)
    {
        if (view.Animation == this)
        {
            view.Animation = null;
            view.FillAlpha = 1;
            if (FillAfter)
                ApplyEnd(view);
        }
        AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
        _listener?.OnAnimationEnd(this);
    }

    public interface IAnimationListener
    {
        void OnAnimationEnd(Animation animation);
        void OnAnimationRepeat(Animation animation);
        void OnAnimationStart(Animation animation);
    }

    public class AnimationStartEventArgs : EventArgs
    {
        public AnimationStartEventArgs(Animation animation) { Animation = animation; }
        public Animation Animation { get; }
    }

    public class AnimationEndEventArgs : EventArgs
    {
        public AnimationEndEventArgs(Animation animation) { Animation = animation; }
        public Animation Animation { get; }
    }
}

public class AlphaAnimation : Animation
{
    readonly float _from, _to;
    public AlphaAnimation(float fromAlpha, float toAlpha) { _from = fromAlpha; _to = toAlpha; }
    internal override void ApplyEnd(View view) => view.FillAlpha = EndsAtTo ? _to : _from;
}

public class TranslateAnimation : Animation
{
    /// <summary>
    /// All four deltas are ignored and ApplyEnd is not overridden, so the view never moves, even
    /// with FillAfter set. Android draws it shifted and keeps the end offset when FillAfter is
    /// true.
    /// </summary>
    public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta) { }
}
