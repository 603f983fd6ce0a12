/*
 * Moves a bottle across its parent panel at a random height, pauses, and repeats; it can fade in
 * or out and reports clicks through a callback. InitBottle must run first, because the tween and
 * the pause use the values it stores.
 */
using System.Collections;
using UnityEngine;

public class Object_Bottle : MonoBehaviour
{
    public GameObject bottleObj;
    public bool isShow { get; private set; }

    protected float minYPos;
    protected float maxYPos;
    protected float waitTime;
    protected System.Action callback;

    public void InitBottle(float minY, float maxY, float _waitTime, System.Action clickCallback)
    {
        minYPos = minY;
        maxYPos = maxY;
        waitTime = _waitTime;
        callback = clickCallback;
        SetTween();
    }

    public void SetTween()
    {
        var panel = NGUITools.FindInParents<UIPanel>(gameObject);
        var ViewSize = panel.GetViewSize();

        // The path starts and ends 1.1 view widths beyond each side, so the bottle enters and
        // leaves off-screen; a 720-wide view gives -792 to 792.
        var target = new Vector2(ViewSize.x * -1.1f, Random.Range(minYPos, maxYPos));
        var tween = GetComponent<TweenPosition>();
        tween.from = target;
        target.x *= -1;
        tween.to = target;
        tween.PlayForward();
        tween.ResetToBeginning();
    }

    public void OnMoveFinish()
    {
        // Each finished pass waits waitTime before the next one starts.
        StartCoroutine(WaitForNextBottle());
    }

    IEnumerator WaitForNextBottle()
    {
        yield return new WaitForSeconds(waitTime);
        SetTween();
    }

    private Coroutine smoothTween;

    public void SetShow(bool to)
    {
        // An inactive object cannot run the fade, so the call is ignored and isShow is left
        // unchanged.
        if (!gameObject.activeInHierarchy)
            return;

        if (smoothTween != null)
            StopCoroutine(smoothTween);

        isShow = to;
        smoothTween = StartCoroutine(ShowSmooth(to));
    }

    IEnumerator ShowSmooth(bool isShow)
    {
        UISprite bottle = bottleObj.GetComponent<UISprite>();
        // Fades always start from fully hidden or fully shown.
        float nowValue = isShow ? 0f : 1f;
        float maxValue = isShow ? 1f : 0f;

        float tweenTime = 0.33f, nowTime = 0;

        while (nowTime < tweenTime)
        {
            nowTime += Time.deltaTime;

            bottle.alpha = Mathf.Lerp(nowValue, maxValue, nowTime / tweenTime);
            yield return null;
        }

        smoothTween = null;
    }

    public void OnClicked()
    {
        if (callback != null)
            callback();
    }
}
