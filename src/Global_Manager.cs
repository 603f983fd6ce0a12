/*
 * Holds game-wide static state and lazily loaded tables. Each table property parses its CSV from
 * Resources on first read through LoadCSVDataList and caches the result, and several are keyed by
 * a parsed column. LoadCSVDataList skips the first two rows and builds one ICSVLoader per
 * remaining row. The path helpers look planets up in the planet table and build asset names from
 * its templates, cutting each template at its first '{'. SetGame picks a stage from the stage
 * table and switches to the game scene.
 */
using SimpleJSON;

using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;

public static class Global_Manager
{
	public interface ICSVLoader
	{
		/// <summary>
		/// Receives one row's fields in column order.
		/// </summary>
		void ParseFromCSV(string[] data);
	}

	public class GameEndResult
	{
		public int resultPoint;
	}

	public const int MAP_SIZE = 8;
	public const int TILE_SIZE = 85;

	/// <summary>
	/// Read once, when the class is first initialized, so later resolution changes are not
	/// reflected here.
	/// </summary>
	public static float SCREEN_WIDTH = Screen.width;
	public static float SCREEN_HEIGHT = Screen.height;
	public static UserInfoData m_Player_Info = new UserInfoData();
	static List<PetInfoData> m_pet_res = null;
	public static List<PetInfoData> m_Pet_Res
	{
		get
		{
			if (m_pet_res == null)
			{
				m_pet_res = LoadCSVDataList<PetInfoData>("PropertyData/pet_res");
			}

			return m_pet_res;
		}
	}
	/// <summary>
	/// The progress value a fully grown planet reaches.
	/// </summary>
	public static readonly int PLANT_PROGRESS_MAX = 100;
	static Dictionary<int, PlanetResData> m_planet_res = null;
	public static Dictionary<int, PlanetResData> m_Planet_Res
	{
		get
		{
			if (m_planet_res == null)
			{
				m_planet_res = new Dictionary<int, PlanetResData>();
				var loadedList = LoadCSVDataList<PlanetResData>("PropertyData/planet_res");
				for (int i = 0; i < loadedList.Count; ++i)
				{
					// Add throws on a repeated index. The dictionary is already assigned at that
					// point, so later reads would return the partly filled table.
					m_planet_res.Add(loadedList[i].index, loadedList[i]);
				}
			}

			return m_planet_res;
		}
	}
	static List<ShopItemInfoData> m_shop_item_res = null;
	public static List<ShopItemInfoData> m_Shop_Item_Res
	{
		get
		{
			if (m_shop_item_res == null)
			{
				m_shop_item_res = Global_Manager.LoadCSVDataList<ShopItemInfoData>("PropertyData/shopitem_res");
			}

			return m_shop_item_res;
		}
	}

	static Dictionary<int, PetSkillBlockIconData> m_Pet_Skill_Block_Icon_res = null;
	public static Dictionary<int, PetSkillBlockIconData> m_Pet_Skill_Block_Icon_Res
	{
		get
		{
			if (m_Pet_Skill_Block_Icon_res == null)
			{
				m_Pet_Skill_Block_Icon_res = new Dictionary<int, PetSkillBlockIconData>();

				var loadedList = LoadCSVDataList<PetSkillBlockIconData>("PropertyData/blockIcon");
				for (int i = 0; i < loadedList.Count; ++i)
				{
					// Ids must be unique, for the same reason as the planet table.
					m_Pet_Skill_Block_Icon_res.Add(loadedList[i].id, loadedList[i]);
				}
			}

			return m_Pet_Skill_Block_Icon_res;
		}
	}

	static Dictionary<string, StageData> m_stage_Dictionary = null;
	public static Dictionary<string, StageData> m_STAGE_Dictionary
	{
		get
		{
			if (m_stage_Dictionary == null)
			{
				m_stage_Dictionary = new Dictionary<string, StageData>();
				var loadedList = LoadCSVDataList<StageData>("PropertyData/stage");
				for (int i = 0; i < loadedList.Count; ++i)
				{
					// Stage IDs must be unique. This key is what SetGame looks up.
					m_stage_Dictionary.Add(loadedList[i].m_ID, loadedList[i]);
				}
			}

			return m_stage_Dictionary;
		}
	}

	public static GameEndResult m_Result_Data = null;
	public static Match3_Manager.GAME_TYPE m_GAME_TYPE;
	public static int m_basic_score = 40;
	public static StageData m_Select_Stage = null;
	static GuideCheck m_guide_info = null;
	public static GuideCheck m_Guide_Info
	{
		get
		{
			if(m_guide_info == null)
			{
				m_guide_info = new GuideCheck();
				return m_guide_info;
			}

			return m_guide_info;
		}
	}

	public static bool m_IsSceneChange = false;
	public static bool m_IsScrollPlanetView = false;

	public static int m_FullAd_StageCount = 0;

	// 컨텐츠 CSV 파일 로드 후 배열화.
	public static List<T> LoadCSVDataList<T>(string filePath) where T : ICSVLoader, new()
	{
		var list = new List<T>();
		// If the asset is missing or isn't a TextAsset, file is null and reading its text throws.
		var file = Resources.Load(filePath) as TextAsset;
		using (var reader = new StringReader(file.text))
		{
			var parser = new CsvParser();
			var data = parser.Parse(reader);
			// Starts at 2, so the first two rows are never parsed as data.
			for (int i = 2; i < data.Length; ++i)
			{
				T item = new T();
				item.ParseFromCSV(data[i]);
				list.Add(item);
			}
		}
		return list;
	}

	public static void SetGame<T>(string _ID, Singleton<T> _manager, List<string> _soundIDs) where T : MonoBehaviour
	{
		// An unknown ID throws here, before any scene change.
		m_Select_Stage = m_STAGE_Dictionary[_ID];
		m_GAME_TYPE = Match3_Manager.GAME_TYPE.SWICHING;

		_manager.ChangeScene("GameScene", _soundIDs);
	}

	public static void PlayIdleAnimation(Spine.Unity.SkeletonAnimation spine)
	{
		// Prefers an animation named "animation" and falls back to "idle".
		if (spine.skeletonDataAsset.GetSkeletonData(false).FindAnimation("animation") != null)
		{
			spine.AnimationName = "animation";
		}
		else
		{
			spine.AnimationName = "idle";
		}
	}

	public static string GetTreePath(int planetId, int plantLevel)
	{
		// The planet found by planetId supplies its index, which is then used as the key for every
		// later lookup.
		int gameDataIndex = Global_Manager.m_Planet_Res[planetId].index;
		string first = Global_Manager.m_Planet_Res[gameDataIndex].treeSpineName.Substring(0, Global_Manager.m_Planet_Res[gameDataIndex].treeSpineName.IndexOf('{'));
		string treeSpineName = first + Global_Manager.m_Planet_Res[gameDataIndex].treeSpineNumbers[plantLevel - 1];
		// For example, treeSpineName "Planet_3_tree{}" with numbers [1,4] and level 2 gives
		// "SpineSkeleton/Plants_3/Planet_3_tree4_SkeletonData", because the folder takes the
		// name's eighth character.
		return string.Format("SpineSkeleton/Plants_{0}/{1}_SkeletonData", Global_Manager.m_Planet_Res[gameDataIndex].treeSpineName[7], treeSpineName);
	}

	public static string GetPlanetAtlasPath(int planetId)
	{
		int gameDataIndex = Global_Manager.m_Planet_Res[planetId].index;
		// Drops the '{' and the character before it, so "moon_{}" becomes "moon". A template with
		// no '{' makes Substring throw.
		string atlasName = Global_Manager.m_Planet_Res[gameDataIndex].planetPngName.Substring(0, Global_Manager.m_Planet_Res[gameDataIndex].planetPngName.IndexOf('{') - 1);

		return string.Format("NGUI_Atlas/Atlas_{0}", atlasName);
	}

	public static string GetPlanetSpriteName(int planetId, int plantLevel)
	{
		int gameDataIndex = Global_Manager.m_Planet_Res[planetId].index;
		string first = Global_Manager.m_Planet_Res[gameDataIndex].planetPngName.Substring(0, Global_Manager.m_Planet_Res[gameDataIndex].planetPngName.IndexOf('{'));
		// plantLevel is 1-based: level 1 uses planetPngNumbers[0].
		string spriteName = first + Global_Manager.m_Planet_Res[gameDataIndex].planetPngNumbers[plantLevel - 1];
		return spriteName;
	}

	public static T CopyComponent<T>(T original, GameObject destination) where T : Component
	{
		System.Type type = original.GetType();
		Component copy = destination.AddComponent(type);
		// GetFields with no flags returns only public fields, so properties and non-public fields
		// keep the new component's defaults.
		System.Reflection.FieldInfo[] fields = type.GetFields();
		foreach (System.Reflection.FieldInfo field in fields)
		{
			field.SetValue(copy, field.GetValue(original));
		}
		return copy as T;
	}
}
