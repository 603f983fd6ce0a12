/*
 * Fills the game-screen labels with translated text when the component starts. Each label gets the
 * result of STM.I.Trans for its source string, and the inspector headers group the labels by
 * screen. The text is assigned only here, once, at start.
 */
using UnityEngine;

public class Trans_Manager : Singleton<Trans_Manager>
{
    /// <summary>
    /// Header only groups the fields that follow in the inspector and has no effect at runtime.
    /// </summary>
    [Header("게임 관련 문구")]
    public UILabel m_Ready;
    public UILabel m_Start;
    public UILabel m_Clear;
    public UILabel m_Fail;
    public UILabel m_NoMoreMoves;
    public UILabel m_NoMoreMoves2;

    [Header("실패팝업")]
    public UILabel m_Fail_Title;
    public UILabel m_Fail_Continue;
    public UILabel m_Fail_Retry;
    public UILabel m_Fail_Exit;

    [Header("일시정지팝업")]
    public UILabel m_Pause_Title;
    public UILabel m_Pause_Continue;
    public UILabel m_Pause_Exit;

    [Header("포기확인팝업")]
    public UILabel m_Pause_Out_Title;
    public UILabel m_Pause_Out_Main;
    public UILabel m_Pause_Out_Cancel;
    public UILabel m_Pause_Out_Ok;

    [Header("가이드 팝업")]
    public UILabel m_Guide_Title;
    public UILabel m_Guide_Ok;

    [Header("결과 화면")]
    public UILabel m_Stage_Clear;
    public UILabel m_Game_Bonus;
    public UILabel m_Pet_Bonus;
    public UILabel m_Ad_Bonus;
    public UILabel m_Result_Next;

    [Header("성장 화면")]
    public UILabel m_Complete;
    public UILabel m_Grow_Exit;
    public UILabel m_Grow_Next;
    public UILabel m_Grow_Cong;
    public UILabel m_Grow_Cong2;

    [Header("튜토리얼")]
    public UILabel m_Tutorial_Skip;

    void Start()
    {
        m_Ready.text = STM.I.Trans("준비");
        m_Start.text = STM.I.Trans("시작");
        m_Clear.text = STM.I.Trans("성공");
        m_Fail.text = STM.I.Trans("실패");
        // Chained assignment gives both no-more-moves labels the same translation.
        m_NoMoreMoves.text = m_NoMoreMoves2.text = STM.I.Trans("더 이상 움직 일 수 없어");

        // Several labels reuse the same key, so the fail title matches the fail text and every
        // exit button shares one translation.
        m_Fail_Title.text = STM.I.Trans("실패");
        m_Fail_Continue.text = STM.I.Trans("턴");
        m_Fail_Retry.text = STM.I.Trans("재도전");
        m_Fail_Exit.text = STM.I.Trans("나가기");

        m_Pause_Title.text = STM.I.Trans("일시정지");
        m_Pause_Continue.text = STM.I.Trans("계속하기");
        m_Pause_Exit.text = STM.I.Trans("나가기");

        m_Pause_Out_Title.text = STM.I.Trans("안내");
        m_Pause_Out_Main.text = STM.I.Trans("지금 나가면 하트가 사라져!");
        m_Pause_Out_Cancel.text = STM.I.Trans("취소");
        m_Pause_Out_Ok.text = STM.I.Trans("확인");

        m_Guide_Title.text = STM.I.Trans("안내");
        m_Guide_Ok.text = STM.I.Trans("확인");

        m_Stage_Clear.text = STM.I.Trans("게임 클리어");
        m_Game_Bonus.text = STM.I.Trans("플레이 보너스");
        m_Pet_Bonus.text = STM.I.Trans("펫 보너스");
        m_Ad_Bonus.text = STM.I.Trans("광고 보너스");
        m_Result_Next.text = STM.I.Trans("다음");

        // The exclamation marks are added after translation, so they are not part of the lookup
        // key.
        m_Complete.text = STM.I.Trans("완료") + "!!";
        m_Grow_Exit.text = STM.I.Trans("나가기");
        m_Grow_Next.text = STM.I.Trans("계속하기");
        m_Grow_Cong.text = STM.I.Trans("축하합니다");
        m_Grow_Cong2.text = STM.I.Trans("행성 정화가 완료 되었어요");

        m_Tutorial_Skip.text = STM.I.Trans("건너뛰기");
    }
}
