/*
 * One stage row from the stage table. ParseFromCSV reads the ID string, then seven integer columns
 * in fixed order.
 */
using UnityEngine;

public class StageData : Global_Manager.ICSVLoader
{
	public int m_Planet_Num = -1;
	public int m_Tree_Num = -1;
	public int m_Level_Num = -1;
	public string m_ID;
	public int m_GOAL_SCORE;
	public int m_PLANTS_GROW_EXP;
	public int m_SWICH_COUNT;
	public int m_KIND_COUNT;

	public void ParseFromCSV(string[] data)
	{
		int offset = 0;

		// The first column is the ID, which keys the stage dictionary.
		this.m_ID = data[offset++];
		this.m_Planet_Num = int.Parse(data[offset++]);
		this.m_Tree_Num = int.Parse(data[offset++]);
		this.m_Level_Num = int.Parse(data[offset++]);
		this.m_GOAL_SCORE = int.Parse(data[offset++]);
		this.m_PLANTS_GROW_EXP = int.Parse(data[offset++]);
		this.m_SWICH_COUNT = int.Parse(data[offset++]);
		this.m_KIND_COUNT = int.Parse(data[offset++]);
	}
}
