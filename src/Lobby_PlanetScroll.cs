/*
 * Turns horizontal drags into a fractional scroll position over the planets in
 * Global_Manager.m_Planet_Res and moves the view camera to match. Drag events set state that
 * Update reads each frame: dragging shifts scrollValue, release eases it to a planet, and
 * onCenterChange fires when a new planet settles. ScrollAt overrides both with a timed move.
 * SetCameraScroll turns any value, even one past either end, into a camera position.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class Lobby_PlanetScroll : MonoBehaviour
{
    public Transform viewCamera;

    public float scrollValue;
    /// <summary>
    /// Nearest planet to scrollValue, clamped to the list; 2.6 gives 3 and -0.4 gives 0.
    /// </summary>
    public int scrollIndex
    {
        get { return Mathf.Clamp(Mathf.RoundToInt(scrollValue), 0, Global_Manager.m_Planet_Res.Count - 1); }
    }

    protected bool isDrag;
    protected Vector2 lastDragPos = Vector2.zero;
    protected float dragStartTime;
    protected float dragValue;
    protected bool checkFastSwipe;

    protected bool isDragUpdate = true;
    public bool IsDraging { get { return isDrag; } }
    public bool IsDragUpdating { get { return isDragUpdate; } set { isDragUpdate = value; } }

    public bool IsScrolling { get; private set; }

    public List<EventDelegate> onCenterChange = new List<EventDelegate>();
    protected int lastCenteredIndex = -1;

    protected float fastSwipeThresholdTime = 0.3f;
    protected float fastSwipeThresholdMinDistance = 25f;
    /// <summary>
    /// Read from Screen.width in Awake (the engine refuses it while the component is constructed),
    /// so these do not follow later resolution changes.
    /// </summary>
    protected float fastSwipeThresholdMaxDistance;
    protected float dragThreshold;

    protected bool isForceScroll;
    protected float targetScrollValue;
    protected float targetScrollTime;

    void Awake()
    {
        fastSwipeThresholdMaxDistance = Screen.width * 0.5f;
        // One planet per three quarters of the screen width: 810 pixels on a 1080-pixel screen,
        // where a fast flick must stay under 540.
        dragThreshold = Screen.width * 0.75f;
    }

    public void Init(int scrollIndex)
    {
        isDrag = false;

        if (scrollIndex != -1)
        {
            scrollValue = scrollIndex;
            lastCenteredIndex = scrollIndex;
            SetCameraScroll(scrollValue);
        }
    }

    public void OnDragStart()
    {
        isDrag = true;
        lastDragPos = Input.mousePosition;
        dragStartTime = Time.unscaledTime;
        dragValue = 0f;
        checkFastSwipe = false;
    }

    public void OnDragEnd()
    {
        isDrag = false;
        // A fast flick is released within 0.3 unscaled seconds, with net travel above 25 pixels
        // and under half the screen width.
        if (Time.unscaledTime - dragStartTime < fastSwipeThresholdTime && Mathf.Abs(dragValue) > fastSwipeThresholdMinDistance && Mathf.Abs(dragValue) < fastSwipeThresholdMaxDistance)
            checkFastSwipe = true;
    }

    void Update()
    {
        if (isForceScroll)
        {
            // Moving the remaining gap by the share of remaining time just spent gives a linear
            // move; for 0.5 s at 0.1 s frames the fractions are 0.2, 0.25, 0.33 and 0.5, and then
            // it lands on the target.
            float timeLeft = targetScrollTime - Time.deltaTime;

            if (timeLeft <= 0)
            {
                scrollValue = targetScrollValue;
                isForceScroll = false;
                IsScrolling = false;
            }
            else
            {
                scrollValue = Mathf.Lerp(scrollValue, targetScrollValue, 1f - (timeLeft / targetScrollTime));
                targetScrollTime = timeLeft;
                IsScrolling = true;
            }
        }

        else if (isDragUpdate)
        {
            /// 드래그가 시작된 상태
            if (isDrag)
            {
                float dragDistance = ((Vector2)Input.mousePosition - lastDragPos).magnitude;
                bool isMouseDraggingToLeft = Input.mousePosition.x < lastDragPos.x;
                // Leftward movement raises scrollValue by one planet per dragThreshold pixels;
                // dragValue keeps the signed pixel total for the flick test.
                dragValue += dragDistance * (isMouseDraggingToLeft ? 1 : -1);
                scrollValue += (dragDistance / dragThreshold) * (isMouseDraggingToLeft ? 1 : -1);
                lastDragPos = Input.mousePosition;

                IsScrolling = true;
            }
            /// 뗀 상태
            else
            {
                /// 빠르게 스와이프 되었을 경우
                if (checkFastSwipe)
                {
                    // Negative dragValue is a net rightward flick, which eases down to the lower
                    // planet; past either end the flick is dropped and the normal settle takes
                    // over.
                    if (dragValue < 0) /// 오른쪽에서 왼쪽으로 스와이프
                    {
                        if (Mathf.Floor(scrollValue) >= 0) /// 오른쪽 끝에 닿지 않으면
                            scrollValue = Mathf.Lerp(scrollValue, Mathf.Floor(scrollValue), 0.075f);
                        else
                            checkFastSwipe = false;
                    }
                    else /// 왼쪽에서 오른쪽으로 스와이프
                    {
                        if (Mathf.Ceil(scrollValue) < Global_Manager.m_Planet_Res.Count) /// 왼쪽 끝에 닿지 않으면
                            scrollValue = Mathf.Lerp(scrollValue, Mathf.Ceil(scrollValue), 0.075f);
                        else
                            checkFastSwipe = false;
                    }
                }
                else
                {
                    // Eases 7.5% of the remaining gap per frame, so settling speed depends on
                    // frame rate.
                    if (Mathf.Abs(scrollValue - scrollIndex) > 0.001f)
                        scrollValue = Mathf.Lerp(scrollValue, scrollIndex, 0.075f);
                }

                IsScrolling = false;
                // Within 0.1 of a planet the flick ends, and onCenterChange fires only for a
                // planet other than the last one reported.
                if (Mathf.Abs(scrollValue - scrollIndex) < 0.1f)
                {
                    checkFastSwipe = false;
                    if(scrollIndex != lastCenteredIndex)
                    {
                        lastCenteredIndex = scrollIndex;
                        EventDelegate.Execute(onCenterChange);
                    }
                }
            }
        }
        SetCameraScroll(scrollValue);
    }

    public void SetCameraScroll(float value)
    {
        // Past either end the camera holds the end planet, shifted sideways by the overshoot times
        // dragThreshold; -0.2 with 810 shifts x by -162.
        if (value <= 0 || Global_Manager.m_Planet_Res.Count - 1 <= value)
        {
            float p = Mathf.Clamp(value, 0, Global_Manager.m_Planet_Res.Count - 1);

            viewCamera.localPosition
                = Global_Manager.m_Planet_Res.ElementAt(Mathf.RoundToInt(p)).Value.planetPosition
                + new Vector3((value - p) * dragThreshold, 0f, -1000f);
        }
        else
        {
            int index1 = Mathf.FloorToInt(value);
            int index2 = Mathf.CeilToInt(value);
            
            viewCamera.localPosition
                = Vector3.Lerp(
                    Global_Manager.m_Planet_Res.ElementAt(index1).Value.planetPosition,
                    Global_Manager.m_Planet_Res.ElementAt(index2).Value.planetPosition,
                    value - index1
                    ) + new Vector3(0, 0, -1000f);
        }
    }

    public void ScrollAt(int scrollTo, float scrollTime = 0f)
    {
        targetScrollValue = scrollTo;
        targetScrollTime = scrollTime;
        isForceScroll = true;
        // Running Update now applies the first step at once, so a scrollTime of 0 lands within
        // this call.
        Update();
    }
}
