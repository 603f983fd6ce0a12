/*
 * Text-input popup: init_ok fills the title, input text and placeholder, and binds the sender's OK
 * method. Button_OK appends the typed text to the return string, starts closing and invokes that
 * method. Closed destroys the popup after the shadow fades out.
 */
using UnityEngine;

public class ScriptPopupText : MonoBehaviour
{
    public enum UI_STATE
    {
        CREATED,					// 처음 생성 됨
        READY_TOUCH,				// 터치 준비 완료 됨
        CLOSE_ANI,					// 팝업 종료 시 Ani 중간
        CLOSED						// 팝업 종료 시 Ani 완료
    };

    public UI_STATE m_UI_SATATE;

    public UISprite m_bodyFramel;
    public GameObject m_titleLabel;
    public GameObject m_textInput;
    public UILabel m_textlabel;
    public GameObject m_sprite_shadow;
    public GameObject m_BtnOk;
    public string m_Ok_return;
    private EventDelegate eventBtn;

    /// <summary>
    /// Binds the delegate's first parameter to this component's m_Ok_return field, so the sender's
    /// method, which must take at least one parameter, receives that field's value when Execute
    /// runs. With no sender or method name, no callback is set.
    /// </summary>
    public void init_ok(MonoBehaviour _sender, string _Ok_method, string _Ok_return, string _title, string _text = "", string _order = "", bool _isMultiLine = true)
    {
        if (_sender != null && _Ok_method != null)
        {
            m_Ok_return = _Ok_return;

            eventBtn = new EventDelegate(_sender, _Ok_method);
            eventBtn.parameters[0].obj = this.gameObject.GetComponent<ScriptPopupText>();
            eventBtn.parameters[0].field = "m_Ok_return";
        }

        m_titleLabel.GetComponent<UILabel>().text = _title;
        m_textInput.GetComponent<UIInput>().value = _text;
        m_textInput.GetComponent<UIInput>().defaultText = _order;

        // Sets maxLineCount to 0 for multi-line input and 1 for single-line input.
        m_textlabel.maxLineCount = _isMultiLine ? 0 : 1;

        m_bodyFramel.height = 280;
    }

    void Start()
    {
        m_UI_SATATE = UI_STATE.CREATED;
    }
    void Update()
    {
        switch (m_UI_SATATE)
        {
            case UI_STATE.CREATED:
                if (m_sprite_shadow.GetComponent<TweenAlpha>().isActiveAndEnabled == false) m_UI_SATATE = UI_STATE.READY_TOUCH;
                break;
        }

        if (m_UI_SATATE == UI_STATE.READY_TOUCH && STM.I.Is_PRESS_BACK(this)) Close();
    }
    public void Button_OK()
    {
        if (m_UI_SATATE != UI_STATE.READY_TOUCH) return;

        // Closing first switches the state to CLOSE_ANI, so a second press cannot send the text
        // twice.
        Close();

        // For example, return "rename" with input "abc" becomes "rename|abc".
        m_Ok_return += "|" + m_textInput.GetComponent<UIInput>().value;

        if (eventBtn != null) eventBtn.Execute();
    }
    public void Close()
    {
        if (m_UI_SATATE != UI_STATE.READY_TOUCH) return;

        m_UI_SATATE = UI_STATE.CLOSE_ANI;
        GetComponent<UIPlayTween>().Play(true);

        Debug.Log("텍스트팝업 닫기 요청");
    }
    /// <summary>
    /// Destroys the popup only once the shadow's alpha is below 0.1.
    /// </summary>
    public void Closed()
    {
        if (m_sprite_shadow.GetComponent<UI2DSprite>().alpha < 0.1f)
        {
            m_UI_SATATE = UI_STATE.CLOSED;
            GameObject.Destroy(this.gameObject);
        }
    }
}
