/*
 * Runs the stage-fail popup. While the popup is enabled it plays the heart info tween. Retry
 * spends one heart unless play is free, flies a heart icon to the next button over 0.8 s, then
 * reloads the game scene. is_retry blocks repeated clicks after a retry starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScriptPopupFail : MonoBehaviour, MonoBehaviour_Event
{
    public UIPlayTween m_HeartInfo;
    public GameObject m_Object_FlyingHeart_Prefab;
    public GameObject m_Panel_UI;
    public Transform m_Heart_Icon;
    public Transform m_Button_Next;
    private bool is_retry;

    void OnEnable()
    {
        m_HeartInfo.Play(true);
    }

    void OnDisable()
    {
        m_HeartInfo.Play(false);
    }

    public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
    {
        // Events are handed to the shared default handler along with this popup's transform.
        STM.I.Default_Event(this, transform, _msg_type, _msg);
    }

    public void Button_Retry_Clicked()
    {
        if (is_retry)
        {
            return;
        }

        // Free play skips the heart deduction; with neither free play nor hearts, only a notice is
        // shown.
        if (Singleton<CheckHeartFree>.I.isFree || Net_ST.I.INVEN_HEART > 0)
        {
            is_retry = true;
            if (!Singleton<CheckHeartFree>.I.isFree)
            {
                Dictionary<string, string> _dic = new Dictionary<string, string>();
                _dic.Add(ScriptPopupShopLite.ShopItemTypeToString(ShopItemType.Heart), (Net_ST.I.INVEN_HEART - 1).ToString());
                StartCoroutine(Net_ST.I.OFF_Save(_dic));
            }
            StartCoroutine(StartGameAnimation());
        }
        else
        {
            STM.I.PopupOk(this, transform.parent, STM.I.Trans("하트 부족"), STM.I.Trans("하트가 부족해"));
        }
    }

    IEnumerator StartGameAnimation()
    {
        Object_FlyingHeart heartObj = NGUITools.AddChild(m_Heart_Icon.gameObject, m_Object_FlyingHeart_Prefab).GetComponent<Object_FlyingHeart>();

        // The scene changes only after the heart finishes flying to the button's second child.
        yield return heartObj.FlyHeart(m_Heart_Icon.position, m_Button_Next.GetChild(1).transform.position, 0.8f);

        // 게임 씬으로
        Match3_Manager.I.ChangeScene("GameScene", new List<string> { "bgm_puzzle" });
    }
}
