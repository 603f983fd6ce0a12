/*
 * One planet row from the planet table, plus progress math over the stage table. Both calculations
 * take the planet's level-1 stages sorted by tree number and treat each stage's grow exp as the
 * cost of one tree level. The last stage's cost is never spent. CalcPlanetProgress turns total exp
 * into progress and a plant level, and CalcPlantRelativeExp returns the exp left inside the
 * current level.
 */
using System;
using System.Globalization;
using System.Linq;

using UnityEngine;

public class PlanetResData : Global_Manager.ICSVLoader
{
	public int index = -1;
	public string planetName = string.Empty;
	public string planetPngName = string.Empty;
	public int[] planetPngNumbers;
	public int planetUnlockNum = -1;
	public string treeSpineName = string.Empty;
	public int[] treeSpineNumbers;
	public float[] treeSize;
	public Vector3 planetPosition = Vector3.zero;
	public int gainPetId = -1;

	public bool isComingSoon
	{
		// A planet with at most one sprite number is shown as coming soon.
		get { return planetPngNumbers.Length <= 1; }
	}

	public void CalcPlanetProgress(int exp, out int planetProgressPoint, out int plantLevel)
	{
		var originalExp = exp;
		planetProgressPoint = 0;
		plantLevel = 1;
		var subStages = Global_Manager.m_STAGE_Dictionary.Values.Where(item => item.m_Planet_Num == index && item.m_Level_Num == 1).ToList();
		subStages.Sort((a, b) => a.m_Tree_Num.CompareTo(b.m_Tree_Num));

		float singleTreeRate = Global_Manager.PLANT_PROGRESS_MAX;
		float currentRate = 0.0f;
		int fullExp = 0;

		foreach (var stage in subStages)
		{
			// With tree numbers 1 to N, this sums the cost of every stage but the last, the same
			// stages the loop below spends.
			if (stage.m_Tree_Num < subStages.Count)
				fullExp += stage.m_PLANTS_GROW_EXP;
		}

		if (subStages.Count > 1)
		{
			// For example, three stages give 50 progress per completed level.
			singleTreeRate /= (subStages.Count - 1);
		}

		for (int i = 0; i < subStages.Count - 1; ++i)
		{
			if (exp >= subStages[i].m_PLANTS_GROW_EXP)
			{
				exp = exp - subStages[i].m_PLANTS_GROW_EXP;
				currentRate += singleTreeRate;
				plantLevel += 1;
			}
			else
			{
				// For example, costs 100 and 200 with exp 250: the first level completes (rate 50,
				// level 2, exp 150), then 150/200 of 50 is 37.5, truncated to 37, so progress is
				// 87.
				currentRate += (int)(singleTreeRate * ((float)exp / subStages[i].m_PLANTS_GROW_EXP));
				break;
			}
		}

		planetProgressPoint = (int)currentRate;

		// Reaching the full cost forces the maximum, which covers truncation losses. With no
		// stages, fullExp is 0, so any non-negative exp gives 100.
		if (originalExp >= fullExp)
		{
			planetProgressPoint = Global_Manager.PLANT_PROGRESS_MAX;
		}

		// Caps the level at the stage count, so a planet with no stages ends at level 0.
		if (plantLevel > subStages.Count)
			plantLevel = subStages.Count;
	}

	public int CalcPlantRelativeExp(int fullExp)
	{
		var subStages = Global_Manager.m_STAGE_Dictionary.Values.Where(item => item.m_Planet_Num == index && item.m_Level_Num == 1).ToList();
		subStages.Sort((a, b) => a.m_Tree_Num.CompareTo(b.m_Tree_Num));
		// 트리가 자라는 데는 필요한 경험치 단계별로 차등을 둔다. 따라서 전체 진행상황에서 누적 경험치를 감산해서 상대적인 경험치를 구한다.
		for (int i = 0; i < subStages.Count - 1; ++i)
		{
			if (fullExp >= subStages[i].m_PLANTS_GROW_EXP)
			{
				fullExp -= subStages[i].m_PLANTS_GROW_EXP;
			}
			else
			{
				break;
			}
		}

		// For example, costs 100 and 200 with 250 exp return 150.
		return fullExp;
	}

	public void ParseFromCSV(string[] data)
	{
		this.index = int.Parse(data[0]);
		this.planetName = data[1];
		this.planetPngName = data[2];
		// A comma-separated integer list. A blank entry makes int.Parse throw.
		this.planetPngNumbers = Array.ConvertAll(data[3].Split(','), int.Parse);
		this.planetUnlockNum = int.Parse(data[4]);
		this.treeSpineName = data[5];
		this.treeSpineNumbers = Array.ConvertAll(data[6].Split(','), int.Parse);
		// The table's numbers use '.' whatever the device's locale.
		this.treeSize = Array.ConvertAll(data[7].Split(','), s => float.Parse(s, CultureInfo.InvariantCulture));
		string[] coordinates = data[8].Split(',');
		// The position column needs at least three comma-separated numbers, or indexing throws.
		this.planetPosition.x = float.Parse(coordinates[0], CultureInfo.InvariantCulture);
		this.planetPosition.y = float.Parse(coordinates[1], CultureInfo.InvariantCulture);
		this.planetPosition.z = float.Parse(coordinates[2], CultureInfo.InvariantCulture);
		this.gainPetId = int.Parse(data[9]);
	}
}
