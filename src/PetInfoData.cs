/*
 * One pet row from the pet table. ParseFromCSV reads eight columns in fixed order, and
 * FullSpineResName turns the skeleton name into its resource name.
 */
using System;

using UnityEngine;

public class PetInfoData : Global_Manager.ICSVLoader
{
	public int id = -1;
	public string name = string.Empty;
	public string skeletonDataName = string.Empty;
	public int maxLevel = -1;
	public int skillType = -1;
	public int[] skillAbility;
	public string skillInfo = string.Empty;
	public bool gachaPickable = false;

	public string FullSpineResName
	{
		// For example, "cat" gives "cat_SkeletonData".
		get { return string.Format("{0}_SkeletonData", skeletonDataName); }
	}

	public void ParseFromCSV(string[] data)
	{
		int offset = 0;

		id = int.Parse(data[offset++]);  // ID(숫자)
		name = data[offset++];  // NAME(펫 이름)
		skeletonDataName = data[offset++];  // SPINE_RESOURCE
		maxLevel = int.Parse(data[offset++]);  // GROW
		skillType = int.Parse(data[offset++]);  // BLOCK_KIND
		// A comma-separated list of integers. Any blank or non-numeric entry makes int.Parse
		// throw.
		skillAbility = Array.ConvertAll(data[offset++].Split(','), int.Parse);  // LV_ABILITY
		skillInfo = data[offset++]; // EXPLANATION
		// Only the value 1 counts as pickable. Any other integer gives false.
		gachaPickable = int.Parse(data[offset++]) == 1;  // GACHA_SELECT
	}
}
