/*
 * Social popup that opens the platform achievements or leaderboard screen, signing in first when
 * the platform reports no authentication for its game service. Sign-in runs as a coroutine that
 * passes its result to the caller and then shows a failure popup through CallBack. Like the other
 * popups, it waits for the shadow fade-in before accepting the back key, and destroys itself once
 * the shadow fades out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class ScriptPopupSocial : MonoBehaviour, MonoBehaviour_Event
{
    public enum UI_STATE
    {
        CREATED,					// 처음 생성 됨
        READY_TOUCH,				// 터치 준비 완료 됨
        CLOSE_ANI,					// 팝업 종료 시 Ani 중간
        CLOSED						// 팝업 종료 시 Ani 완료
    };

    public UI_STATE m_UI_SATATE;
    public GameObject m_sprite_shadow;


    void Start()
    {
        m_UI_SATATE = UI_STATE.CREATED;
    }


    // 화면 갱신
    void Update()
    {
        switch (m_UI_SATATE)
        {
            case UI_STATE.CREATED:
                // Touches unlock once the shadow's fade-in tween has stopped.
                if (m_sprite_shadow.GetComponent<TweenAlpha>().isActiveAndEnabled == false) m_UI_SATATE = UI_STATE.READY_TOUCH;
                break;

            case UI_STATE.READY_TOUCH:
                break;
        }




        if (m_UI_SATATE == UI_STATE.READY_TOUCH && STM.I.Is_PRESS_BACK(this)) Close();
    }



    // 실시간 업데이트 이벤트 발생 시 대응 코드
    public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
    {
    }

    /// <summary>
    /// Only the part before the first '|' selects the case, so "ok_소셜_연동실패|x" is handled like the
    /// bare key. Unknown keys are only logged.
    /// </summary>
    public void CallBack(string _type)
    {

        Debug.Log("CallBack: " + _type);

        string[] _types = _type.Split('|');
        switch (_types[0])
        {
            case "ok_소셜_연동실패":
                STM.I.PopupOk(this, this.transform, "연결 실패", "소셜 연동에 실패했습니다.");
                break;

            case "ok_소셜_연동실패_GameCenter":
                STM.I.PopupOk(this, this.transform, "연결 실패", "Game Center 로그인을 해주세요.");
                break;
        }
    }


    /// <summary>
    /// Waits for platform authentication to finish, then calls completeAction with the result,
    /// success or failure, before any failure popup is shown. A Game Center failure gets its own
    /// message.
    /// </summary>
    IEnumerator ProcessStartAuth(ServiceType serviceType,  System.Action<AuthResult> completeAction = null)
    {
        AuthResult authResult = new AuthResult();

        yield return StartCoroutine(G.Platform.ProcessAuth(serviceType, authResult));

        // 옵션 상에서 호출할 경우 결과가 필요 없으므로 NULL 로 넣어도 됨.
        if (completeAction != null)
        {
            completeAction(authResult);
        }

        if (!authResult.IsSuccess)
        {
            if (authResult.IsGameCenterFail)
            {
                CallBack("ok_소셜_연동실패_GameCenter");
            }
            else
            {
                CallBack("ok_소셜_연동실패");
            }
        }
    }

    // 업적창
    public void Show_Achievement()
    {
        Debug.Log("업적창 호출");

        // 로그인이 되어있지 않다면 해당 서비스 타입으로 로그인을하고 UI 를 호출.
        if (G.Platform.IsAuth(G.Platform.GameType) == false)
        {
            // The UI opens only if sign-in succeeds. A failed sign-in shows the failure popup
            // instead.
            StartCoroutine(ProcessStartAuth(G.Platform.GameType, 
                (result) =>
                {
                    Debug.Log(G.Platform.GameType.ToString() + " 로그인:" + result.IsSuccess);
                    if (result.IsSuccess)
                    {
                        G.Platform.Game.ShowAchievementsUi(null);
                    }
                }));
        }
        else
        {
            G.Platform.Game.ShowAchievementsUi(null);
        }
    }

    // 리더보드
    public void Show_Leaderboard()
    {
        Debug.Log("리더보드창 호출");
        if (G.Platform.IsAuth(G.Platform.GameType) == false)
        {
            StartCoroutine(ProcessStartAuth(G.Platform.GameType,
                (result) =>
                {
                    Debug.Log(G.Platform.GameType.ToString() + " 로그인:" + result.IsSuccess);
                    if (result.IsSuccess)
                    {
                        G.Platform.Game.ShowLeaderboardUi("LeaderboardId");
                    }
                }));
        }
        else
        {
            G.Platform.Game.ShowLeaderboardUi("LeaderboardId");
        }
    }

    // 닫기
    public void Close()
    {
        if (m_UI_SATATE != UI_STATE.READY_TOUCH) return;

        m_UI_SATATE = UI_STATE.CLOSE_ANI;
        GetComponent<UIPlayTween>().Play(true);

        Debug.Log("옵션 닫기 요청");
    }
    /// <summary>
    /// Checks a UISprite on the shadow. Destroys the popup only once its alpha drops below 0.1.
    /// </summary>
    public void Closed()
    {
        if (m_sprite_shadow.GetComponent<UISprite>().alpha < 0.1f)
        {
            m_UI_SATATE = UI_STATE.CLOSED;
            GameObject.Destroy(this.gameObject);
        }
    }
}
