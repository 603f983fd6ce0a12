/*
 * Runs a bottle popup as a small state machine. It moves from CREATED to READY_TOUCH on its first
 * frame, and only in READY_TOUCH do the back key, the get button and Close respond. The get button
 * opens a yes/no prompt. Show_AD's result returns the popup to READY_TOUCH, and a success saves a
 * 5-minute cooldown and adds 50 gems. Closed destroys the popup and passes callbackResult to the
 * caller.
 */
using UnityEngine;
using System;

public class ScriptPopupBottle : MonoBehaviour, MonoBehaviour_Event
{
    public enum UI_STATE
    {
        CREATED,
        READY_TOUCH,
        GET_REWARD,

        CLOSE_ANI,
        CLOSED
    }
    public UI_STATE m_UI_SATATE;

    public UILabel lastTimeText;
    public UILabel explainText;

    protected Action<bool> callback;
    protected bool callbackResult;
    protected long nextTime;

    void Start()
    {
        this.m_UI_SATATE = UI_STATE.CREATED;
    }

    public void InitPopup(Action<bool> _callback)
    {
        this.callback = _callback;
        // The saved value defaults to "0", and long.Parse throws if a non-numeric value is saved.
        this.nextTime = long.Parse(Net_ST.I.LOADTEXT("LAST_BOTTLE_TIME", "0"));
    }

    public void CallBack(string _type)
    {
        Debug.Log("CallBack: " + _type);
        switch (_type)
        {
            case "편지읽기":
                break;
            default:
                return;
        }
    }

    void Update()
    {
        switch (this.m_UI_SATATE)
        {
            case UI_STATE.CREATED:
                this.m_UI_SATATE = UI_STATE.READY_TOUCH;
                break;
            case UI_STATE.READY_TOUCH:
                break;
        }


        // The back key is ignored while a reward is being handled or the close animation runs.
        if ((this.m_UI_SATATE == UI_STATE.READY_TOUCH) && STM.I.Is_PRESS_BACK(this))
        {
            Close();
        }
    }

    public void OnGetButtonClicked()
    {
        if (this.m_UI_SATATE != UI_STATE.READY_TOUCH)
        {
            return;
        }

        // Moving to GET_REWARD blocks more clicks and Close until an ad result resets the state.
        this.m_UI_SATATE = UI_STATE.GET_REWARD;

        STM.I.PopupYesNo(this ,transform, STM.I.Trans("유리병 편지"), STM.I.Trans("신비한 느낌의 편지, 읽어 볼 까?"), "CallBack", "편지읽기", null, null);
    }

    protected void Show_AD()
    {
        this.StartCoroutine(G.Ads.RewardAd.ProcessShow(delegate (RewardAdResult res) {
            this.m_UI_SATATE = UI_STATE.READY_TOUCH;

            if (res.IsSuccess)
            {
                this.callbackResult = true;
                // The cooldown is stored as DateTime ticks five minutes ahead.
                this.nextTime = DateTime.Now.AddMinutes(5d).Ticks;
                Net_ST.I.SAVETEXT("LAST_BOTTLE_TIME", this.nextTime.ToString());

                var _dicSave = new System.Collections.Generic.Dictionary<string, string>();
                // The new gem total is the current one plus 50, saved through OFF_Save, and the
                // popup appears after the save.
                _dicSave.Add("gem", (Net_ST.I.INVEN_GEM + 50).ToString());

                StartCoroutine(Net_ST.I.OFF_Save(_dicSave, delegate ()
                {
                    STM.I.PopupOk(this, transform, STM.I.Trans("안내"), 50 + STM.I.Trans(" Stars"), null, null);
                }, false));
            }
        }, string.Empty));
    }

    public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
    {
        switch (_msg_type)
        {
            default:
                STM.I.Default_Event(this, transform, _msg_type, _msg);
                break;
        }
    }

    public void Close()
    {
        if (this.m_UI_SATATE != UI_STATE.READY_TOUCH)
        {
            return;
        }

        this.m_UI_SATATE = UI_STATE.CLOSE_ANI;
        // Closed is expected after this tween, since only it sets CLOSED.
        this.GetComponent<UIPlayTween>().Play(true);
    }

    public void Closed()
    {
        this.m_UI_SATATE = UI_STATE.CLOSED;

        // Destroy takes effect at the end of the frame, so the callback below still runs.
        // callbackResult is false unless an ad succeeded.
        UnityEngine.Object.Destroy(this.gameObject);

        if (this.callback != null)
        {
            this.callback(this.callbackResult);
        }
    }
}
