/*
 * The player's saved state: pets, deployed pet slots, planets and any free-heart period, each with
 * a JSON writer and reader built on SimpleJSON. Each collection is saved under "InfoList" and the
 * heart period under "Info", with positional arrays as entries. Planet 0 is present and open after
 * construction or a load, and the deploy list starts with two empty slots, where -1 means no pet.
 */
using SimpleJSON;

using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;

public class UserInfoData
{
	public class PetInfo
	{
		public bool isOpen;
		public int level;
	}

	public class PlanetInfo
	{
		public bool isOpen;
		public int planetFullExp;
	}

	public class HeartFreeInfo
	{
		public DateTime startTime;
		public int freeTime;
	}

	public string nickName = string.Empty;
	public Dictionary<int, PetInfo> petInfo = new Dictionary<int, UserInfoData.PetInfo>();
	public List<int> petDeployInfoList = new List<int>();
	public Dictionary<int, PlanetInfo> planetInfo = new Dictionary<int, PlanetInfo>();
	public HeartFreeInfo heartFreeInfo;

	public UserInfoData()
	{
		planetInfo.Add(0, new PlanetInfo() { isOpen = true });
		petDeployInfoList.Add(-1);
		petDeployInfoList.Add(-1);
	}

	public bool IsDeploy(int petId)
	{
		// True if the pet sits in any slot.
		return petDeployInfoList.Any(item => item == petId);
	}

	/// <summary>
	/// A slot past the deploy list holds no pet.
	/// </summary>
	public bool IsDeploy(int petId, int slotId)
	{
		if (slotId < petDeployInfoList.Count)
			return petDeployInfoList[slotId] == petId;

		else
			return false;
	}

	public void PlacePet(int petId, int slotId)
	{
		// Pads the list with empty slots. For example, placing into slot 3 of a two-slot list
		// first adds two -1 entries.
		while (slotId >= petDeployInfoList.Count)
		{
			petDeployInfoList.Add(-1);
		}

		petDeployInfoList[slotId] = petId;
	}

	public void DisplacePet(int petId, int slotId)
	{
		if (slotId < petDeployInfoList.Count)
		{
			for (int i = 0; i < petDeployInfoList.Count; ++i)
			{
				// -1 acts as a wildcard. A slot of -1 removes the pet from every slot, a pet of -1
				// empties the slot, and both empty all slots.
				if (slotId == -1 || slotId == i)
				{
					if (petId == -1 || petDeployInfoList[i] == petId)
					{
						petDeployInfoList[i] = -1;
					}
				}
			}
		}
	}

	public void SetPetInfoByJson(string jsonData)
	{
		petInfo.Clear();
		JSONNode parse = JSON.Parse(jsonData);
		int regCount = parse["InfoList"].Count;
		for (int i = 0; i < regCount; ++i)
		{
			int secondIndex = 0;
			// Entries are [id, isOpen, level]. A repeated id makes Add throw.
			petInfo.Add(parse["InfoList"][i][secondIndex++].AsInt, new PetInfo
			{
				isOpen = parse["InfoList"][i][secondIndex++].AsInt == 1,
				level = parse["InfoList"][i][secondIndex++].AsInt
			});
		}
	}

	public string PetInfoToJson()
	{
		JSONNode root = JSON.Parse("{}");

		int index = 0;
		foreach (var item in petInfo)
		{
			int secondIndex = 0;
			root["InfoList"][index][secondIndex++].AsInt = item.Key;  // ID
			root["InfoList"][index][secondIndex++].AsInt = item.Value.isOpen ? 1 : 0;  // IS_OPEN
			root["InfoList"][index][secondIndex++].AsInt = item.Value.level;  // LV
			++index;
		}

		return root.ToString();
	}

	public void SetPlanetInfoByJson(string jsonData)
	{
		planetInfo.Clear();
		JSONNode parse = JSON.Parse(jsonData);
		int regCount = parse["InfoList"].Count;
		for (int i = 0; i < regCount; ++i)
		{
			int secondIndex = 0;
			planetInfo.Add(parse["InfoList"][i][secondIndex++].AsInt, new PlanetInfo
			{
				isOpen = parse["InfoList"][i][secondIndex++].AsInt == 1,
				planetFullExp = parse["InfoList"][i][secondIndex++].AsInt
			});
		}

		if (!planetInfo.ContainsKey(0))  // 최초의 별값은 반드시 포함되어 있어야 한다.
		{
			planetInfo.Add(0, new PlanetInfo { isOpen = true });
		}
		else if (!planetInfo[0].isOpen)
		{
			planetInfo[0].isOpen = true;
		}
	}

	public string PlanetInfoToJson()
	{
		JSONNode root = JSON.Parse("{}");

		// Writes ids 0 to Count-1 and indexes planetInfo by them, so planet ids must run
		// contiguously from 0 or the lookup throws.
		for (int i = 0; i < planetInfo.Count; ++i)
		{
			int secondIndex = 0;
			root["InfoList"][i][secondIndex++].AsInt = i;  // ID
			root["InfoList"][i][secondIndex++].AsInt = planetInfo[i].isOpen ? 1 : 0;  // IS_OPEN
			root["InfoList"][i][secondIndex++].AsInt = planetInfo[i].planetFullExp;  // FULL_EXP
		}

		return root.ToString();
	}

	public void SetPetDeployInfoByJson(string jsonData)
	{
		petDeployInfoList.Clear();
		JSONNode parse = JSON.Parse(jsonData);
		int regCount = parse["InfoList"].Count;
		for (int i = 0; i < regCount; ++i)
		{
			// Entries are [slot, petId]. The list was cleared, so only saved slots exist, with
			// gaps padded by PlacePet.
			PlacePet(parse["InfoList"][i][1].AsInt, parse["InfoList"][i][0].AsInt);
		}
	}

	public string PetDeployInfoToJson()
	{
		JSONNode root = JSON.Parse("{}");

		for (int i = 0, j = 0; i < petDeployInfoList.Count; ++i, ++j)
		{
			// j always equals i, so each entry's slot is its position.
			root["InfoList"][j][0].AsInt = i;  // DEPLOY_STAGE
			root["InfoList"][j][1].AsInt = petDeployInfoList[i];  // USER_PET_ID
		}

		return root.ToString();
	}

	public string HeartFreeToJson()
	{
		// Requires heartFreeInfo to be set.
		JSONNode root = JSON.Parse("{}");
		// The invariant culture's "G" format, so the device's culture may change between saving and reading.
		root["Info"][0] = heartFreeInfo.startTime.ToString("G", CultureInfo.InvariantCulture);
		root["Info"][1] = heartFreeInfo.freeTime.ToString();
		return root.ToString();
	}

	public void HeartFreeFromJson(string jsonData)
	{
		// The record is replaced before parsing, so a parse failure leaves one with default
		// values.
		heartFreeInfo = new HeartFreeInfo();
		JSONNode parse = JSON.Parse(jsonData);
		// 시작 시간
		heartFreeInfo.startTime = DateTime.ParseExact((string)parse["Info"][0], "G", CultureInfo.InvariantCulture);
		// 무한 대기 시간(N시간)
		heartFreeInfo.freeTime = int.Parse((string)parse["Info"][1]);
	}
}
