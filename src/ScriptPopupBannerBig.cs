/*
 * Input waits in CREATED until the shadow's fade tween turns itself off; from READY_TOUCH the back
 * key or a caller may Close. Init_Callback must run before Close, which plays the UIPlayTween and
 * attaches the built delegate to its onFinished. Closed destroys the popup only once the shadow is
 * nearly transparent.
 */
using UnityEngine;

/// <summary>
/// The lobby's full-screen notice banner. Closing it (button, shadow or back key) reports the return
/// value to the sender once the close tween ends.
/// </summary>
public class ScriptPopupBannerBig : MonoBehaviour
{
    public enum UI_STATE
    {
        CREATED,
        READY_TOUCH,
        CLOSE_ANI,
        CLOSED,
    }

    public UI_STATE m_UI_SATATE;
    public GameObject m_sprite_shadow;
    public string m_Callback_return;
    private EventDelegate m_Callback_Btn;

    public void Init_Callback(MonoBehaviour _sender, string _Ok_method, string _Ok_return)
    {
        m_Callback_return = _Ok_return;
        m_Callback_Btn = new EventDelegate(_sender, _Ok_method);
        // Binding the first parameter to the m_Callback_return field makes the sender's method
        // receive that string when the delegate runs.
        m_Callback_Btn.parameters[0].obj = this;
        m_Callback_Btn.parameters[0].field = "m_Callback_return";
    }

    void Start()
    {
        m_UI_SATATE = UI_STATE.CREATED;
    }

    void Update()
    {
        if (m_UI_SATATE == UI_STATE.CREATED && m_sprite_shadow.GetComponent<TweenAlpha>().isActiveAndEnabled == false)
        {
            m_UI_SATATE = UI_STATE.READY_TOUCH;
        }

        if (m_UI_SATATE == UI_STATE.READY_TOUCH && STM.I.Is_PRESS_BACK(this))
        {
            Close();
        }
    }

    public void Close()
    {
        // Blocks repeated closes during the tweens, so the callback is attached only once.
        if (m_UI_SATATE != UI_STATE.READY_TOUCH) return;

        m_UI_SATATE = UI_STATE.CLOSE_ANI;
        GetComponent<UIPlayTween>().Play(true);
        EventDelegate.Add(GetComponent<UIPlayTween>().onFinished, m_Callback_Btn);
    }

    public void Closed()
    {
        if (m_sprite_shadow.GetComponent<UIWidget>().alpha < 0.1f)
        {
            m_UI_SATATE = UI_STATE.CLOSED;
            Destroy(gameObject);
        }
    }
}
