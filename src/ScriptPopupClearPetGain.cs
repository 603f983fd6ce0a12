/*
 * Shows a popup for a pet gained as a clear reward, then animates the pet flying to the button
 * found under "팻도감" and closes. Start caches that button and aims petMoveTween at its world
 * position, so Start must run before the coroutine's first tween plays. InitPopup loads the pet's
 * Spine skeleton and name, then starts PetGainAnimation, which moves and scales the pet and pulses
 * the button. Update moves the state to READY_TOUCH on the first frame; Close only acts in that
 * state.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Linq;

public class ScriptPopupClearPetGain : MonoBehaviour, MonoBehaviour_Event 
{
	public UI_STATE m_UI_SATATE;

	public TweenAlpha closeTweenBG;
	public TweenScale closeTweenUI;
	public UILabel m_Celebrate_Text;
    public Spine.Unity.SkeletonAnimation m_Pet_Spine;
    public UILabel m_Pet_Name;
    public TweenPosition petMoveTween;
    protected GameObject petListButton;

	private void Start () 
	{
        m_UI_SATATE = UI_STATE.CREATED;
        // GameObject.Find returns null if no active object has this name, and the next line would
        // then throw.
        petListButton = GameObject.Find("팻도감");
        petMoveTween.to = petListButton.transform.position;
        petMoveTween.worldSpace = true;
	}
	public void InitPopup(int shownPetId)
	{
        // First throws if no entry in m_Pet_Res has this id, so shownPetId must be a known pet.
        PetInfoData petInfo = Global_Manager.m_Pet_Res.First(item => item.id == shownPetId);
        m_Pet_Spine.skeletonDataAsset = Resources.Load<Spine.Unity.SkeletonDataAsset>("SpineSkeleton/Pet/" + petInfo.FullSpineResName);
        m_Pet_Spine.Initialize(true);
        Global_Manager.PlayIdleAnimation(m_Pet_Spine);
        m_Pet_Name.text = petInfo.name;

        m_Celebrate_Text.text = STM.I.Trans("클리어 보상");
        StartCoroutine(PetGainAnimation());
	}
    private System.Collections.IEnumerator PetGainAnimation()
    {
        // Waits 1.5 s before the fly-off, then another 0.75 s before pulsing the button and
        // closing.
        yield return new WaitForSeconds(1.5f);
        petMoveTween.PlayForward();
        petMoveTween.GetComponent<TweenScale>().PlayForward();

        yield return new WaitForSeconds(0.75f);
        // Copies the button child's scale tween onto the button itself so it can play there; the
        // copy is destroyed when it finishes rather than staying on the button.
        TweenScale buttonScale = Global_Manager.CopyComponent<TweenScale>(petListButton.transform.FindChild("팻구출TweenScale").GetComponent<TweenScale>(), petListButton);
        buttonScale.PlayForward();
        buttonScale.SetOnFinished(delegate
        {
            Destroy(buttonScale);
        });
        // Close is ignored unless the state has reached READY_TOUCH, which Update sets on the
        // first frame.
        Close();
    }

    public void CallBack(string _type)
    {
        Debug.Log("CallBack: " + _type);
        switch (_type)
        {
        }
    }
	private void Update () 
	{
        switch (m_UI_SATATE)
        {
            case UI_STATE.CREATED:
                m_UI_SATATE = UI_STATE.READY_TOUCH;
                break;
            case UI_STATE.READY_TOUCH:
                break;
        }
        if ((m_UI_SATATE == UI_STATE.READY_TOUCH) && STM.I.Is_PRESS_BACK(this))
            Close();
    }
    public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
    {
        STM.I.Default_Event(this, transform, _msg_type, _msg);
    }
    public void Close()
    {
        // The guard stops repeated back presses or a second call during the close animation from
        // restarting the tweens.
        if (m_UI_SATATE != UI_STATE.READY_TOUCH)
            return;

        m_UI_SATATE = UI_STATE.CLOSE_ANI;

        closeTweenUI.PlayForward();
        // The background tween plays in reverse while the UI scale tween plays forward.
        closeTweenBG.PlayReverse();
        closeTweenBG.ResetToBeginning();
    }
	public void Closed()
	{
		m_UI_SATATE = UI_STATE.CLOSED;
		Destroy(gameObject);
	}

    public enum UI_STATE
    {
        CREATED = 0,
        READY_TOUCH = 1,
        CLOSE_ANI = 2,
        CLOSED = 3,
    }
}
