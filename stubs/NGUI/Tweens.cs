// Stand-in for NGUI's tweens (UITweener, TweenAlpha, TweenPosition, TweenScale, TweenRotation),
// AnimatedAlpha and UIPlayTween: tweens run over their duration in the frame loop and fire onFinished.
using System.Collections.Generic;
using AnimationOrTween;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Style { Once, PingPong }

    public Style style = Style.Once;
    public float delay, duration = 1f;
    public int tweenGroup;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    Direction mDirection = Direction.Forward;
    float mFactor, mStartTime;
    bool mStarted;

    public void PlayForward() => Play(Direction.Forward);
    public void PlayReverse() => Play(Direction.Reverse);

    void Play(Direction d)
    {
        mDirection = d;
        mStarted = false;
        enabled = true;
    }

    // Back to the start of the current direction: `from` going forward, `to` going in reverse.
    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mDirection == Direction.Reverse ? 1f : 0f;
        OnUpdate(mFactor);
    }

    public void AddOnFinished(EventDelegate del) => EventDelegate.Add(onFinished, del);

    public void SetOnFinished(EventDelegate.Callback del)
    {
        onFinished.Clear();
        EventDelegate.Add(onFinished, del);
    }

    // Sets the tweened value at factor 0 (from) .. 1 (to).
    protected abstract void OnUpdate(float factor);

    // Unscaled time, so tweens still run while the game is paused with Time.timeScale = 0.
    protected void Update()
    {
        if (!mStarted) { mStarted = true; mStartTime = Time.unscaledTime + delay; }
        if (Time.unscaledTime < mStartTime) return;

        mFactor += (int)mDirection * (duration > 0f ? Time.unscaledDeltaTime / duration : 1f);
        if (style == Style.PingPong && (mFactor > 1f || mFactor < 0f))
        {
            mFactor = mFactor > 1f ? 2f - mFactor : -mFactor;
            mDirection = (Direction)(-(int)mDirection);
        }
        else if (style == Style.Once && (mDirection == Direction.Forward ? mFactor >= 1f : mFactor <= 0f))
        {
            mFactor = Mathf.Clamp(mFactor, 0f, 1f);
            OnUpdate(mFactor);
            enabled = false;   // before the callbacks, so one of them may play it again
            EventDelegate.Execute(onFinished);
            return;
        }
        OnUpdate(mFactor);
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f, to = 1f;
    float mValue = 1f;

    // The alpha of the widget or panel on this object.
    public float value
    {
        get { UIRect r = GetComponent<UIRect>(); return r != null ? r.alpha : mValue; }
        set { mValue = value; UIRect r = GetComponent<UIRect>(); if (r != null) r.alpha = value; }
    }

    protected override void OnUpdate(float f) => value = Mathf.Lerp(from, to, f);
}

public class TweenPosition : UITweener
{
    public Vector3 from, to;
    public bool worldSpace;

    protected override void OnUpdate(float f)
    {
        Vector3 v = Vector3.Lerp(from, to, f);
        if (worldSpace) transform.position = v; else transform.localPosition = v;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one, to = Vector3.one;

    protected override void OnUpdate(float f) => transform.localScale = Vector3.Lerp(from, to, f);
}

public class TweenRotation : UITweener
{
    public Vector3 from, to;   // Euler angles

    protected override void OnUpdate(float f) => transform.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, f));
}

// Passes its alpha to the widget or panel on the same object each frame.
public class AnimatedAlpha : MonoBehaviour
{
    public float alpha = 1f;

    void LateUpdate()
    {
        UIRect r = GetComponent<UIRect>();
        if (r != null) r.alpha = alpha;
    }
}

// Plays the tweens of its group on its object and the children, and fires onFinished once all have finished.
public class UIPlayTween : MonoBehaviour
{
    public int tweenGroup;
    public bool resetOnPlay;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    List<UITweener> mPlaying;

    public void Play(bool forward)
    {
        mPlaying = new List<UITweener>();
        foreach (UITweener tw in GetComponentsInChildren<UITweener>())
        {
            if (tw.tweenGroup != tweenGroup) continue;
            if (forward) tw.PlayForward(); else tw.PlayReverse();
            if (resetOnPlay) tw.ResetToBeginning();
            mPlaying.Add(tw);
        }
    }

    // A finished tween has disabled itself (or was destroyed).
    void Update()
    {
        if (mPlaying == null || mPlaying.Exists(tw => tw != null && tw.enabled)) return;
        mPlaying = null;
        EventDelegate.Execute(onFinished);
    }
}
