// Stand-in for NGUI's controls (UIButton, UIEventTrigger, UIToggle, UIInput, UIProgressBar, UICamera):
// a click arrives as the OnClick message (SendMessage) and runs the onClick delegates.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();
    [SerializeField] string mNormalSprite;

    // The idle look: also shown at once on the sprite of this object.
    public string normalSprite
    {
        get => mNormalSprite;
        set { mNormalSprite = value; UISprite s = GetComponent<UISprite>(); if (s != null) s.spriteName = value; }
    }

    // A disabled button ignores clicks.
    public void OnClick() { if (enabled) EventDelegate.Execute(onClick); }
}

public class UIEventTrigger : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();
    public List<EventDelegate> onDragStart = new List<EventDelegate>();
    public List<EventDelegate> onDragEnd = new List<EventDelegate>();

    public void OnClick() => EventDelegate.Execute(onClick);
    public void OnDragStart() => EventDelegate.Execute(onDragStart);
    public void OnDragEnd() => EventDelegate.Execute(onDragEnd);
}

// A check box: a click flips its value.
public class UIToggle : MonoBehaviour
{
    public bool value;

    public void OnClick() { if (enabled) value = !value; }
}

// A text box: value is the typed text, defaultText what it shows while empty.
public class UIInput : MonoBehaviour
{
    public string value = "";
    public string defaultText = "";

    // There is no on-screen keyboard, so nothing holds the focus.
    public void RemoveFocus() { }
}

public class UIProgressBar : MonoBehaviour
{
    [SerializeField] float mValue = 1f;
    public Transform thumb;

    public float value { get => mValue; set => Set(value, true); }

    // No onChange listeners here, so notify changes nothing.
    public void Set(float v, bool notify)
    {
        mValue = Mathf.Clamp(v, 0f, 1f);
        ForceUpdate();
    }

    // Puts the thumb at the value's point along the bar's widget (along its longer side, from its centre).
    public void ForceUpdate()
    {
        UIWidget w = GetComponent<UIWidget>();
        if (thumb == null || w == null) return;
        float t = mValue - 0.5f;
        thumb.localPosition = w.height > w.width ? new Vector3(0f, t * w.height) : new Vector3(t * w.width, 0f);
    }
}

public class UICamera : MonoBehaviour
{
    // The camera that draws the UI: the main camera, or else the first camera there is.
    public static Camera mainCamera => Camera.main != null ? Camera.main : Object.FindObjectOfType<Camera>();
}
