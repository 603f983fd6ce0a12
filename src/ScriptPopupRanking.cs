/*
 * Init shows the title and a dash, then a coroutine asks Net_ST for the player's private value
 * under the key and waits for the reply tied to its own ScriptNet token. On success the score
 * label reads the nick, a colon and the first reply token; on error the dash stays. Closing uses
 * the same state gating as the banner popup but without a callback.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Ranking popup: shows its title and the player's score under the given server key.
/// </summary>
public class ScriptPopupRanking : MonoBehaviour
{
    public enum UI_STATE
    {
        CREATED,
        READY_TOUCH,
        CLOSE_ANI,
        CLOSED,
    }

    public UI_STATE m_UI_SATATE;
    public UILabel m_titleLabel;
    public UILabel m_scoreLabel;
    public GameObject m_sprite_shadow;

    public void Init(string _title, string _scoreKey)
    {
        m_titleLabel.text = _title;
        m_scoreLabel.text = "-";
        StartCoroutine(Load_Score(_scoreKey));
    }

    IEnumerator Load_Score(string _scoreKey)
    {
        Net_ST.QueueObj _result = new Net_ST.QueueObj();
        // A fresh token per request lets Receive_Coroutine pick out this reply.
        ScriptNet _sander = new ScriptNet();
        Net_ST.I.Call_PrivateValGet(_sander, _scoreKey);
        yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sander, _result));

        if (_result.IsError == IS_ERROR.OK)
        {
            m_scoreLabel.text = STD.I.m_myNick + " : " + _result.m_msg_receive.NextToken();
        }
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
        if (m_UI_SATATE != UI_STATE.READY_TOUCH) return;

        m_UI_SATATE = UI_STATE.CLOSE_ANI;
        GetComponent<UIPlayTween>().Play(true);
    }

    public void Closed()
    {
        // Destroys only after the shadow's alpha has faded below 0.1.
        if (m_sprite_shadow.GetComponent<UIWidget>().alpha < 0.1f)
        {
            m_UI_SATATE = UI_STATE.CLOSED;
            Destroy(gameObject);
        }
    }
}
