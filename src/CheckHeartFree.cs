/*
 * Tracks a timed free-heart period. Init loads the saved period through Net_ST's OFF_Load and
 * hands the stored JSON to the player info. After that, each fixed step recomputes the minutes and
 * seconds left. When the period runs out, the record is cleared in memory and an empty string is
 * saved in its place, so the next load finds no period.
 */
using UnityEngine;
using System.Collections.Generic;

public class CheckHeartFree : Singleton<CheckHeartFree>
{
	public bool isFree;
	public int min;
	public int sec;

	public void Init()
	{
		var loadData = new Dictionary<string, string>();
		loadData.Add(ScriptPopupShopLite.ShopItemTypeToString(ShopItemType.Heart_Free), "0");
		StartCoroutine(Net_ST.I.OFF_Load(loadData, () =>
		{
			var jsonData = loadData[ScriptPopupShopLite.ShopItemTypeToString(ShopItemType.Heart_Free)];
			// If the entry still holds its "0" default, or any text shorter than 8 characters, no
			// period is active.
			if (string.IsNullOrEmpty(jsonData) || jsonData.Length < 8)
			{
				Global_Manager.m_Player_Info.heartFreeInfo = null;
				return;
			}
			Global_Manager.m_Player_Info.HeartFreeFromJson(jsonData);
		}));
	}

	void FixedUpdate()
	{
		Check();
	}

	void Check()
	{
		if (Global_Manager.m_Player_Info.heartFreeInfo != null)
		{
			var destTime = Global_Manager.m_Player_Info.heartFreeInfo.startTime.AddHours(Global_Manager.m_Player_Info.heartFreeInfo.freeTime);
			var remainingSec = (destTime - System.DateTime.Now).TotalSeconds;
			if (remainingSec > 0)
			{
				isFree = true;
				// For example, 125.4 seconds left gives min 2 and sec 5.
				min = (int)(remainingSec / 60);
				this.sec = (int)(remainingSec % 60);
			}
			else
			{
				isFree = false;
				min = 0;
				this.sec = 0;

				Global_Manager.m_Player_Info.heartFreeInfo = null;
				var saveData = new Dictionary<string, string>();
				saveData.Add(ScriptPopupShopLite.ShopItemTypeToString(ShopItemType.Heart_Free), string.Empty);
				StartCoroutine(Net_ST.I.OFF_Save(saveData));
			}
		}
	}
}
