/*
 * Maps a pet skill block id to its sprite name, read from the first two CSV columns.
 */
using UnityEngine;

public class PetSkillBlockIconData : Global_Manager.ICSVLoader
{
	public int id = -1;
	public string spriteName = string.Empty;

	public void ParseFromCSV(string[] data)
	{
		id = int.Parse(data[0]);
		spriteName = data[1];
	}
}
