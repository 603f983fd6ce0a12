/*
 * Records which stage guides the player has already seen and keeps that record as JSON under the
 * "guide_info" key through Net_ST's OFF_Load and OFF_Save. CheckIsWatchedGuide is the entry point.
 * Keys not in GuideSpriteName report true at once. Otherwise GuideInfo is loaded on first use, or
 * set to all false and saved when nothing is stored. The key is then reported and, if unseen,
 * marked seen and saved. GetGuideInfoToJson trims GuideInfo to the keys in guide_index before
 * writing an InfoList array of [key, 0/1] pairs.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuideCheck
{
    /// <summary>
    /// These stage keys set which entries GuideInfo holds and the order they are written to JSON.
    /// </summary>
    static readonly string[] guide_index = { "1_1", "2_1", "3_1", "4_1", "4_6", "5_1", "5_6" };

    public Dictionary<string, bool> GuideInfo;
    /// <summary>
    /// In this class the keys serve only to decide which stages have a guide at all.
    /// </summary>
    public Dictionary<string, string> GuideSpriteName = new Dictionary<string, string>();

    public GuideCheck()
    {
        GuideSpriteName.Add(guide_index[0], "guide_1_");
        GuideSpriteName.Add(guide_index[1], "guide_2_");
        GuideSpriteName.Add(guide_index[2], "guide_3_");
        GuideSpriteName.Add(guide_index[3], "guide_4_");
        GuideSpriteName.Add(guide_index[4], "guide_5_");
        GuideSpriteName.Add(guide_index[5], "guide_6_");
        GuideSpriteName.Add(guide_index[6], "guide_7_");
    }

    void InitGuideInfo()
    {
        GuideInfo = new Dictionary<string, bool>();

        for (int i = 0; i < guide_index.Length; i++)
        {
            GuideInfo.Add(guide_index[i], false);
        }
    }

    /// <summary>
    /// Expects {"InfoList":[[key, flag], ...]}. Add throws on a duplicate key.
    /// </summary>
    void SetGuideInfoByJson(string jsonData)
    {
        GuideInfo = new Dictionary<string, bool>();
        GuideInfo.Clear();

        var jsonN = SimpleJSON.JSONNode.Parse(jsonData);

        var cnt = jsonN["InfoList"].Count;
        for (int i = 0; i < cnt; i++)
        {
            int secondIndex = 0;

            // secondIndex reads element 0 as the key and element 1 as the flag. Only the integer 1
            // counts as watched.
            GuideInfo.Add((string)jsonN["InfoList"][i][secondIndex++], (jsonN["InfoList"][i][secondIndex++].AsInt == 1) ? true : false);
        }
    }

    string GetGuideInfoToJson()
    {
        SimpleJSON.JSONNode jsonN = SimpleJSON.JSONNode.Parse("{}");

        // GuideInfo is rebuilt from guide_index. Stored keys no longer listed are dropped, and
        // missing ones become false. For example, stored {1_1:true, 9_9:true} becomes 1_1 true,
        // the six other keys false, and 9_9 gone.
        var nowGuideInfo = GuideInfo;
        InitGuideInfo();
        Dictionary<string, bool> tmpGuideInfo = new Dictionary<string, bool>();

        foreach (var key in GuideInfo.Keys)
        {
            if (nowGuideInfo.ContainsKey(key))
            {
                tmpGuideInfo.Add(key, nowGuideInfo[key]);
            }
            else
            {
                tmpGuideInfo.Add(key, false);
            }
        }
        GuideInfo = tmpGuideInfo;

        int info_cnt = 0;
        foreach (var item in GuideInfo)
        {
            int secondIndex = 0;

            // SimpleJSON creates the InfoList array and inner arrays when these indices are
            // assigned.
            jsonN["InfoList"][info_cnt][secondIndex++] = item.Key;
            jsonN["InfoList"][info_cnt][secondIndex++].AsInt = (item.Value) ? 1 : 0;

            info_cnt++;
        }

        return jsonN.ToString();
    }

    public void CheckIsWatchedGuide(MonoBehaviour sender, string planet_tree, System.Action<bool> callback)
    {
        // A stage with no guide is reported as already watched, so the caller shows nothing.
        if (!GuideSpriteName.ContainsKey(planet_tree))
        {
            callback(true);
            return;
        }

        bool isWatchedGuide = false;
        // On first use the answer comes asynchronously: callback runs only after OFF_Load
        // finishes.
        if (GuideInfo == null)
        {
            Dictionary<string, string> load_data = new Dictionary<string, string>();
            load_data.Add("guide_info", string.Empty);

            sender.StartCoroutine(Net_ST.I.OFF_Load(load_data, delegate ()
            {
                // A stored "0" is treated the same as no stored data.
                if (load_data["guide_info"] == "0")
                {
                    load_data["guide_info"] = string.Empty;
                }

                if (!load_data.ContainsKey("guide_info") || string.IsNullOrEmpty(load_data["guide_info"]))
                {
                    InitGuideInfo();
                    Dictionary<string, string> save_data = new Dictionary<string, string>();
                    save_data.Add("guide_info", GetGuideInfoToJson());
                    sender.StartCoroutine(Net_ST.I.OFF_Save(save_data, null, false));
                }
                else
                {
                    SetGuideInfoByJson(load_data["guide_info"]);
                }

                // A false result means this is the first visit. The flag is set and saved at once,
                // so a later call for the same stage returns true.
                if (GuideInfo.ContainsKey(planet_tree) && GuideInfo[planet_tree])
                {
                    isWatchedGuide = true;
                }
                else
                {
                    isWatchedGuide = false;
                    GuideInfo[planet_tree] = true;

                    Dictionary<string, string> save_data = new Dictionary<string, string>();
                    save_data.Add("guide_info", GetGuideInfoToJson());

                    sender.StartCoroutine(Net_ST.I.OFF_Save(save_data, null, false));
                }

                callback(isWatchedGuide);
            }, false));
        }
        else
        {
            // Same check-and-mark as in the load callback, but it runs synchronously because
            // GuideInfo is already loaded.
            if (GuideInfo.ContainsKey(planet_tree) && GuideInfo[planet_tree])
            {
                isWatchedGuide = true;
            }
            else
            {
                isWatchedGuide = false;
                GuideInfo[planet_tree] = true;

                Dictionary<string, string> save_data = new Dictionary<string, string>();
                save_data.Add("guide_info", GetGuideInfoToJson());
                sender.StartCoroutine(Net_ST.I.OFF_Save(save_data, null, false));
            }

            callback(isWatchedGuide);
        }
    }
}
