/*
 * Draws a random gacha pet, applies the result to the player's pet data, saves it and shows the
 * pet. Candidates must be gachaPickable, already have an entry in the player's petInfo, and be
 * below maxLevel. A pet that is owned and open gains one level; otherwise it is added if missing,
 * opened and levelled. InitPopup saves the pet data, and the close callback receives the pet id
 * and whether it was newly opened. Update marks the popup ready on the first frame, and Close then
 * destroys it at once without an animation.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

public class ScriptPopupGachaResult : MonoBehaviour, MonoBehaviour_Event
{
	public UI_STATE m_UI_SATATE;
	public UILabel m_Celebrate_Text;
    public Spine.Unity.SkeletonAnimation m_Pet_Spine;
    public UILabel m_Pet_Name;

    protected bool isNewChar;
    /// <summary>
    /// Stays -1 until InitPopup picks a result.
    /// </summary>
    protected int resultIndex = -1;
    protected int resultPetId;
    /// <summary>
    /// Receives the drawn pet id and whether it was newly opened when the popup closes.
    /// </summary>
    protected System.Action<int, bool> m_CloseCallback;

    private void Start () 
	{
        m_UI_SATATE = UI_STATE.CREATED;
	}
	public void InitPopup(System.Action<int, bool> callback)
	{
        m_CloseCallback = callback;

        List<PetInfoData> pickableList = Global_Manager.m_Pet_Res.Where(item => item.gachaPickable && Global_Manager.m_Player_Info.petInfo.ContainsKey(item.id) && Global_Manager.m_Player_Info.petInfo[item.id].level < item.maxLevel).ToList();
        // The integer Random.Range excludes its upper bound, so with 3 candidates it returns 0, 1
        // or 2. With none it returns 0.
        resultIndex = UnityEngine.Random.Range(0, pickableList.Count);
        // When no pet qualifies, the index is 0, so the first entry of m_Pet_Res is used.
        PetInfoData petInfo = pickableList.Count > 0 ? pickableList[resultIndex] : Global_Manager.m_Pet_Res[resultIndex];
        resultPetId = petInfo.id;
        m_Pet_Spine.skeletonDataAsset = Resources.Load<Spine.Unity.SkeletonDataAsset>("SpineSkeleton/Pet/" + petInfo.FullSpineResName);
        m_Pet_Spine.Initialize(true);
        Global_Manager.PlayIdleAnimation(m_Pet_Spine);
        m_Pet_Name.text = petInfo.name;

        if (Global_Manager.m_Player_Info.petInfo.ContainsKey(petInfo.id) && Global_Manager.m_Player_Info.petInfo[petInfo.id].isOpen)
        {
            Global_Manager.m_Player_Info.petInfo[petInfo.id].level++;
            isNewChar = false;
        }
        else
        {
            // Pool pets always have an entry, so a new one is only added for the fallback pet.
            if (!Global_Manager.m_Player_Info.petInfo.ContainsKey(petInfo.id)) 
            {
                Global_Manager.m_Player_Info.petInfo.Add(petInfo.id, new UserInfoData.PetInfo());
            }
            if (!Global_Manager.m_Player_Info.petInfo[petInfo.id].isOpen)
            {
                Global_Manager.m_Player_Info.petInfo[petInfo.id].isOpen = true;
                isNewChar = true;
            }
            else
            {
                isNewChar = false;
            }
            // Both branches add one level, so a pet that is opened for the first time also goes up
            // a level.
            Global_Manager.m_Player_Info.petInfo[petInfo.id].level++;
        }

        m_Celebrate_Text.text = isNewChar ? STM.I.Trans("축하합니다") : STM.I.Trans("레벨업");

        Dictionary<string, string> _param = new Dictionary<string, string>();
        _param.Add("pet_info", Global_Manager.m_Player_Info.PetInfoToJson());
        // The whole pet dictionary is serialized and saved as soon as the result is applied,
        // before the popup is closed.
        StartCoroutine(Net_ST.I.OFF_Save(_param, null, false));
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
        // Calls made before the first Update or after closing are ignored.
        if (m_UI_SATATE != UI_STATE.READY_TOUCH)
            return;

        m_UI_SATATE = UI_STATE.CLOSE_ANI;

        Closed();
    }
	public void Closed()
	{
		m_UI_SATATE = UI_STATE.CLOSED;
		// Destroy takes effect at the end of the frame, so the callback below still runs.
		Destroy(gameObject);

        if (m_CloseCallback != null)
            m_CloseCallback(resultPetId, isNewChar);
	}

    public enum UI_STATE
    {
        CREATED = 0,
        READY_TOUCH = 1,
        CLOSE_ANI = 2,
        CLOSED = 3,
    }
}
