/*
 * Runs the plant growth screen after a stage. It fills a progress bar with the experience earned
 * in the game. When the current plant's requirement is met, it flies the bar's thumb to the next
 * star and plays a growth reveal on the planet, then keeps filling toward the next plant with any
 * leftover experience. Init must run first to set the current and required experience, the star
 * row and the last planet progress. Progress then starts the chain StartProgress, GOTO_Star, Grow
 * and StartProgress again, with the static game_exp used up pass by pass. A back press sets
 * m_isSkip, which ends every wait and animation loop at once, and a second back press goes to the
 * lobby.
 */
using Spine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Grow_Manager : Singleton<Grow_Manager>
{
    public Transform m_Panel_Planet;
    public Spine.Unity.SkeletonAnimation m_Plant;

    [Header("UI")]
    public UISprite m_Progress_Bubble;
    public UISprite m_Gauge;
    public UILabel m_Label_Gauge;
    public UIProgressBar m_Progressbar;
    public List<UISprite> m_list_star;
    public GameObject m_Button_Next;
    public GameObject m_Label_Cong;

    [Header("Effect")]
    public Animator m_Effect_light;
    public GameObject m_Effect_leaf;
    public GameObject[] m_Effect_Fire;

    [Header("계속하기")]
    public GameObject m_Panel_UI;
    public GameObject m_Object_FlyingHeart_Prefab;

    [Header("팝업")]
    public GameObject m_POPUP_PlanetClean;

    /// <summary>
    /// Experience earned in the stage. It is set outside this class, and each progress pass
    /// subtracts what it moves into the current plant.
    /// </summary>
    public static int game_exp;
    public Material Stencil_Material;

    /// <summary>
    /// max_Level is the number of tree spines for the planet. current_Level is the number of
    /// finished plants, and star index current_Level - 1 is the latest one filled.
    /// </summary>
    int max_Level;
    int current_Level;

    /// <summary>
    /// The experience the current plant needs and the experience it already holds, both counted
    /// within that plant alone.
    /// </summary>
    int Plants_grow_exp;
    int Plants_current_exp;

    /// <summary>
    /// Planet progress after the current pass and before it, as given by CalcPlanetProgress. Grow
    /// copies the new value into the old one once the reveal ends.
    /// </summary>
    int planetProgress;
    int lastPlanetProgress;

    int plantLevel;
    int lastPlantLevel;

    /// <summary>
    /// Set by the first back press. Each animation loop and WaitSeconds check it so they can jump
    /// to their end.
    /// </summary>
    bool m_isSkip;

    public Shader m_Pet_Slot_Spine_Fill_Shader;
    /// <summary>
    /// A static shortcut to the fill shader, used when the pet popup material is built in Grow.
    /// </summary>
    public static Shader SpineFillShader { get { return I.m_Pet_Slot_Spine_Fill_Shader; } }

    public void Init()
    {
        Plants_grow_exp = Global_Manager.m_Select_Stage.m_PLANTS_GROW_EXP;

        // The planet's experience before this stage is its full experience minus game_exp, clamped
        // to zero. It is then turned into experience within the current plant.
        int _prevExp = Global_Manager.m_Player_Info.planetInfo[Global_Manager.m_Select_Stage.m_Planet_Num].planetFullExp - game_exp;
        Plants_current_exp = Global_Manager.m_Planet_Res[Global_Manager.m_Select_Stage.m_Planet_Num].CalcPlantRelativeExp(_prevExp > 0 ? _prevExp : 0);

        current_Level = Global_Manager.m_Select_Stage.m_Tree_Num;
        max_Level = Global_Manager.m_Planet_Res[Global_Manager.m_Select_Stage.m_Planet_Num].treeSpineNumbers.Length;
        // At the last plant there is nothing left to fill, so the bar is hidden instead of set.
        if (current_Level != max_Level)
        {
            m_Progressbar.value = (float)Plants_current_exp / (float)Plants_grow_exp;
            m_Progressbar.ForceUpdate();
        }
        else
        {
            m_Progressbar.gameObject.SetActive(false);
            Singleton<Match3_Manager>.I.m_Object_Planet.Disable_Progress();
        }

        // Stars sit in one row when there are fewer than five; otherwise they split into two rows.
        // For example, max_Level 7 gives 3 stars on the first row and 4 on the second.
        int _line1 = max_Level < 5 ? max_Level : max_Level / 2;
        int _line2 = max_Level - _line1;
        for (int i = 0; i < max_Level; i++)
        {
            if (i != 0)
            {
                // Star 0 is the template, and each clone is appended at the end. Indexing by i
                // therefore relies on the list holding exactly that one star when Init starts.
                m_list_star.Add(Instantiate(m_list_star[0], m_list_star[0].transform.parent));
            }

            if (i < current_Level)
            {
                m_list_star[i].spriteName = "icon_progress";
            }
            else
            {
                m_list_star[i].spriteName = "icon_progress_notyet";
            }

            int _lineCount = i < _line1 ? _line1 : _line2;
            // The X term centres each row: with 3 stars in a row, they sit at -71, -1 and 69. Y is
            // -70 for a single row, otherwise -40 for the first row and -110 for the second.
            m_list_star[i].transform.localPosition = new Vector3(((i < _line1 ? i : i - _line1) % _lineCount) * 70 + 35 + (-(35 * _lineCount) - 1),
                                                                 _line2 == 0 ? -70 : i < _line1 ? -40 : -110);
        }

        // Adds the grow experience of every earlier plant on this planet, counting only each
        // plant's level-1 stage so that each requirement is counted once. Added to the current
        // plant's experience, this gives the planet's running total.
        int _sum = Global_Manager.m_STAGE_Dictionary.Values.Where(item => item.m_Planet_Num == Global_Manager.m_Select_Stage.m_Planet_Num && item.m_Tree_Num < current_Level && item.m_Level_Num == 1).Select(item => item.m_PLANTS_GROW_EXP).Sum();

        Global_Manager.m_Planet_Res[Global_Manager.m_Select_Stage.m_Planet_Num].CalcPlanetProgress(_sum + Plants_current_exp, out lastPlanetProgress, out lastPlantLevel);
        Singleton<Match3_Manager>.I.m_Object_Planet.SetPlanetTweenScale(1.02f);

        // The help prompt appears only on planets other than 0, from the unlock level on, and only
        // before the last plant.
        if (Global_Manager.m_Select_Stage.m_Planet_Num != 0 && current_Level >= Singleton<Match3_Manager>.I.m_Object_Planet.UNLOCK_LEVEL && current_Level != max_Level)
        {
            Singleton<Match3_Manager>.I.m_Object_Planet.ShowHelpMeObj();
        }
    }
    private void Update()
    {
        // The first back press skips the animations; a second one leaves for the lobby.
        if (STM.I.Is_PRESS_BACK(this))
        {
            if (!m_isSkip) m_isSkip = true;
            else GOTO_Lobby();
        }
    }
    public void Progress()
    {
        StartCoroutine(StartProgress());
    }
    IEnumerator StartProgress()
    {
        // At the last plant no experience can be added, so only the button is shown.
        if (current_Level == max_Level)
        {
            ShowButton();
            yield break;
        }

        int _sum = Global_Manager.m_STAGE_Dictionary.Values.Where(item => item.m_Planet_Num == Global_Manager.m_Select_Stage.m_Planet_Num && item.m_Tree_Num < current_Level && item.m_Level_Num == 1).Select(item => item.m_PLANTS_GROW_EXP).Sum();
        // The point total is capped at the current plant's requirement. For example, with 80 of
        // 100 done and game_exp 50, _point is _sum + 100 and up_exp below is 20, which leaves 30
        // for the next pass.
        int _point = (Plants_current_exp + game_exp) < Plants_grow_exp ? _sum + Plants_current_exp + game_exp : _sum + Plants_grow_exp;

        Global_Manager.m_Planet_Res[Global_Manager.m_Select_Stage.m_Planet_Num].CalcPlanetProgress(_point, out planetProgress, out plantLevel);

        m_Progressbar.thumb.gameObject.SetActive(true);
        m_Progressbar.value = (float)Plants_current_exp / (float)Plants_grow_exp;
        m_Progressbar.ForceUpdate();

        // TweenProgressBar always returns 0.5, so this plays tween group 1 forward and waits half
        // a second.
        yield return StartCoroutine(WaitSeconds(TweenProgressBar(true, 1)));
        yield return StartCoroutine(WaitSeconds(0.5f));
        TweenProgressBar(true, 0);
        
        bool _LoopEnd = false;
        float _t = 0;
        int up_exp = (Plants_current_exp + game_exp) < Plants_grow_exp ? game_exp : Plants_grow_exp - Plants_current_exp;
        // _t advances by frame time, so the fill takes about a second. Because the end flag is set
        // before the last draw, the final frame draws _t at 1 or above, and Lerp clamps that to
        // the full up_exp.
        while (!_LoopEnd)
        {
            if (m_isSkip)
            {
                _t = 1;
            }

            if (_t >= 1)
            {
                _LoopEnd = true;
            }

            m_Progressbar.value = (Plants_current_exp + Mathf.Lerp(0, up_exp, _t)) / Plants_grow_exp;
            Singleton<Match3_Manager>.I.m_Object_Planet.SetProgress(lastPlanetProgress, planetProgress, _t);
            _t += Time.deltaTime;
            yield return null;
        }
        // Experience moves from game_exp into the plant only after the animation, so the static
        // keeps the leftover for Grow to use.
        Plants_current_exp += up_exp;
        game_exp -= up_exp;

        TweenProgressBar(false, 0);
        
        if (Plants_current_exp >= Plants_grow_exp)
        {
            // GOTO_Star runs alongside the bar's closing tween. This pass ends without ShowButton,
            // because Grow decides whether to show the button or start another pass.
            StartCoroutine(GOTO_Star());
            yield return StartCoroutine(WaitSeconds(0.3f));
            yield return StartCoroutine(WaitSeconds(TweenProgressBar(false, 1)));
            yield break;
        }
        else
        {
            yield return StartCoroutine(WaitSeconds(0.7f));
            yield return StartCoroutine(WaitSeconds(TweenProgressBar(false, 1)));
        }

        ShowButton();
    }

    IEnumerator GOTO_Star()
    {
        Transform thumb = m_Progressbar.thumb;
        // The thumb is moved off the bar and the bar's reference to it is cleared, so the bar
        // stops placing it while it flies.
        thumb.parent = m_Progressbar.transform.parent;
        m_Progressbar.thumb = null;

        current_Level++;

        // current_Level has just been increased, so index current_Level - 1 is the star for the
        // plant that was just finished.
        Vector3 target = m_list_star[current_Level - 1].transform.localPosition;
        float _t = 0;
        Vector3 myPos = thumb.localPosition;
        int _sign = UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1;
        // A random control point 300 units left or right, at a random height, bends the flight
        // path.
        Vector3 point = new Vector3(300 * _sign, UnityEngine.Random.Range(-300, 300));
        Vector3 p1 = default(Vector3);
        Vector3 p2 = default(Vector3);

        while (_t < 1f)
        {
            if (m_isSkip)
            {
                _t = 1;
            }
            _t += Time.deltaTime;
            // The two nested Lerps form a quadratic Bezier curve from the thumb, through the
            // control point, to the star. On the last step _t may pass 1, but Lerp clamps it, so
            // the thumb ends exactly on the star.
            p1 = Vector3.Lerp(myPos, point, _t);
            p2 = Vector3.Lerp(point, target, _t);
            thumb.localPosition = Vector3.Lerp(p1, p2, _t);
            thumb.localEulerAngles += new Vector3(0, 0, 2f);
            yield return null;
        }
        
        thumb.gameObject.SetActive(false);
        m_list_star[current_Level - 1].transform.GetChild(0).gameObject.SetActive(true);
        m_list_star[current_Level - 1].spriteName = "icon_progress";
        thumb.localEulerAngles = Vector3.zero;

        thumb.parent = m_Progressbar.transform;
        // The thumb goes back onto the bar at a fixed spot, ready for the next fill.
        thumb.localPosition = new Vector3(0, -219);
        m_Progressbar.thumb = thumb;

        StartCoroutine(Grow());
    }

    IEnumerator Grow()
    {
        m_Effect_light.gameObject.SetActive(true);
        m_Effect_light.Play("draw_light");
        SoundManager.PlayEffectSound("Effect_Ready");
        
        // Waiting one frame lets the Animator report the length of draw_light rather than of the
        // state before it.
        yield return null;
        yield return StartCoroutine(WaitSeconds(m_Effect_light.GetCurrentAnimatorStateInfo(0).length));

        SoundManager.PlayEffectSound("Effect_Blooming");
        m_Effect_light.gameObject.SetActive(false);

        // A copy of the plant's parent keeps showing the old plant while the new one is revealed;
        // it is destroyed once the reveal ends.
        Transform _Plant = Instantiate(m_Plant.transform.parent, m_Plant.transform.parent.parent);
        _Plant.transform.GetChild(0).localPosition = new Vector3(0, 0, 10);
        
        string s_planet = Global_Manager.m_Select_Stage.m_Planet_Num.ToString();
        // Builds the next stage id from a two-digit planet number, a two-digit next tree number
        // and "01"; planet 3 at tree 4 gives "030501".
        if (s_planet.Length == 1) s_planet = "0" + s_planet;
        string s_plants = (Global_Manager.m_Select_Stage.m_Tree_Num + 1).ToString();
        if (s_plants.Length == 1) s_plants = "0" + s_plants;
        string s_id = s_planet + s_plants + "01";
        // From here on, m_Select_Stage is the next plant's first stage, and every m_Tree_Num check
        // below uses that stage's number.
        Global_Manager.m_Select_Stage = Global_Manager.m_STAGE_Dictionary[s_id];
        Net_ST.I.Call_LogAdd(this, string.Format("진행도 - 행성번호 : {0}, 나무번호 : {1}", Global_Manager.m_Select_Stage.m_Planet_Num, Global_Manager.m_Select_Stage.m_Tree_Num), 1);

		// Trees beyond GROW_END_LEVEL + 1 get a planet grow sprite and later GrowAnimation; lower
		// trees use SetPlanetClean in the loop below.
		if (Global_Manager.m_Select_Stage.m_Tree_Num > Singleton<Match3_Manager>.I.m_Object_Planet.GROW_END_LEVEL + 1) Singleton<Match3_Manager>.I.m_Object_Planet.CreatePlanetGrowSprite(Global_Manager.GetPlanetSpriteName(Global_Manager.m_Select_Stage.m_Planet_Num, Global_Manager.m_Select_Stage.m_Tree_Num));
		
		m_Plant.gameObject.SetActive(false);

		Singleton<Match3_Manager>.I.m_Object_Planet.SetPlantSpine(Global_Manager.m_Select_Stage.m_Tree_Num);

        // The new plant's first atlas material is swapped for the stencil material, which gets the
        // same texture, so the mask can reveal the plant.
        Material _mat = m_Plant.skeletonDataAsset.atlasAssets[0].materials[0];
        Stencil_Material.mainTexture = _mat.mainTexture;

		if (!m_Plant.CustomMaterialOverride.ContainsKey(_mat))
		{
			m_Plant.CustomMaterialOverride.Add(_mat, Stencil_Material);
		}
		else
		{
			m_Plant.CustomMaterialOverride[_mat] = Stencil_Material;
		}
        m_Plant.gameObject.SetActive(true);

        Singleton<Match3_Manager>.I.m_Object_Planet.StartPlanetClean();
        
        bool _LoopEnd = false;
        float timer = 0;
        while (!_LoopEnd)
        {
            if (m_isSkip)
            {
                timer = 1;
            }

            if (timer >= 1)
			{
				_LoopEnd = true;
			}
            
			Singleton<Match3_Manager>.I.m_Object_Planet.SetMask(timer, Global_Manager.m_Select_Stage.m_Tree_Num);

			if (Global_Manager.m_Select_Stage.m_Tree_Num > Singleton<Match3_Manager>.I.m_Object_Planet.GROW_END_LEVEL + 1)
			{
				Singleton<Match3_Manager>.I.m_Object_Planet.GrowAnimation(timer);
			}
			else
			{
				Singleton<Match3_Manager>.I.m_Object_Planet.SetPlanetClean(lastPlanetProgress, planetProgress, timer);
            }
            // The timer rises by a third of the frame time, so the reveal takes about three
            // seconds unless skipped.
            timer += Time.deltaTime / 3;

            yield return null;
        }
        lastPlanetProgress = planetProgress;

        // Restores the atlas material after the stencil reveal, and drops the stencil override.
        m_Plant.GetComponent<Renderer>().material = _mat;
        m_Plant.CustomMaterialOverride.Remove(_mat);
        Destroy(_Plant.gameObject);
        // The mask is reset to 0 now that the plant is fully shown.
        Singleton<Match3_Manager>.I.m_Object_Planet.SetMask(0, Global_Manager.m_Select_Stage.m_Tree_Num);
        Singleton<Match3_Manager>.I.m_Object_Planet.SetCharAnimation(new string[] { "jump", "jump" }, true);

        m_Effect_leaf.SetActive(true);
        m_Effect_leaf.transform.position = new Vector3(0, m_Plant.transform.GetChild(0).position.y - .05f);
        m_Effect_leaf.GetComponent<ParticleSystem>().Play();

        // Reaching the last plant starts the clear effect, hides progress and help, and shows the
        // congratulation label.
        if (Global_Manager.m_Select_Stage.m_Tree_Num == max_Level)
        {
            Singleton<Match3_Manager>.I.m_Object_Planet.Start_ClearEffect();
            Singleton<Match3_Manager>.I.m_Object_Planet.Disable_Progress();
            m_Label_Cong.SetActive(true);
            Global_Manager.m_IsScrollPlanetView = true;
            Singleton<Match3_Manager>.I.m_Object_Planet.m_HelpObj.SetActive(false);
        }

        // When the new plant reaches UNLOCK_LEVEL on a planet other than 0, a popup shows the pet
        // whose id matches the planet's gainPetId.
        if (Global_Manager.m_Select_Stage.m_Planet_Num != 0 && Global_Manager.m_Select_Stage.m_Tree_Num == Singleton<Match3_Manager>.I.m_Object_Planet.UNLOCK_LEVEL)
        {
            GameObject _popup = Instantiate(m_POPUP_PlanetClean, transform);

            var anim = _popup.transform.GetChild(1).FindChild("동물").GetComponent<Spine.Unity.SkeletonAnimation>();

            int planetId = Global_Manager.m_Select_Stage.m_Planet_Num;
            var planetInfo = Global_Manager.m_Planet_Res[planetId];

            // The skeleton data is loaded by name from Resources. First throws if no pet matches
            // gainPetId.
            anim.skeletonDataAsset = Resources.Load<Spine.Unity.SkeletonDataAsset>(
                "SpineSkeleton/Pet/" + Global_Manager.m_Pet_Res.First(item => item.id == planetInfo.gainPetId).skeletonDataName + "_SkeletonData");
            anim.Initialize(true);

            Material oriMaterial = anim.skeletonDataAsset.atlasAssets[0].materials[0];
            // The copy of the atlas material uses the fill shader. Its render queue comes from an
            // existing override if there is one, otherwise from the original, so the draw order
            // stays the same.
            Material newMaterial = new Material(oriMaterial);
            newMaterial.name = newMaterial.name + " - Generated by PetListSlot Script";
            newMaterial.shader = SpineFillShader;

            if (!anim.CustomMaterialOverride.ContainsKey(oriMaterial))
            {
                newMaterial.renderQueue = oriMaterial.renderQueue;
                anim.CustomMaterialOverride.Add(oriMaterial, newMaterial);
            }
            else
            {
                newMaterial.renderQueue = anim.CustomMaterialOverride[oriMaterial].renderQueue;
                anim.CustomMaterialOverride[oriMaterial] = newMaterial;
            }

            // A property block sets the fill colour and a fill phase of 1 on this renderer only,
            // without changing the shared material.
            MaterialPropertyBlock propBlock = new MaterialPropertyBlock();
            propBlock.SetColor(Shader.PropertyToID("_FillColor"), new Color(77 / 255f, 118 / 255f, 197 / 255f, 1));
            propBlock.SetFloat(Shader.PropertyToID("_FillPhase"), 1);
            anim.GetComponent<MeshRenderer>().SetPropertyBlock(propBlock);
            anim.Initialize(true);

            Global_Manager.m_IsScrollPlanetView = true;
            Singleton<Match3_Manager>.I.m_Object_Planet.ShowHelpMeObj();
            Singleton<Match3_Manager>.I.m_Object_Planet.SetButterfly();
        }

        StartCoroutine(StartFireWork());

        // With leftover experience and plants still to grow, the plant counters are reset to the
        // new plant's requirement and another pass starts. Otherwise the bar closes, planet 0 runs
        // the tutorial step, and the button appears.
        if (game_exp > 0 && current_Level < max_Level)
        {
            Plants_current_exp = 0;
            Plants_grow_exp = Global_Manager.m_Select_Stage.m_PLANTS_GROW_EXP;
            StartCoroutine(StartProgress());
        }
        else
        {
            yield return StartCoroutine(WaitSeconds(TweenProgressBar(false, 1)));

            if (Global_Manager.m_Select_Stage.m_Planet_Num == 0)
            {
                yield return Singleton<Tutorial_Manager>.I.StartGrow();
            }

            ShowButton();
        }
    }

    void ShowButton()
    {
        m_Button_Next.SetActive(true);
        // At the last plant the first child is centred and the second child is hidden.
        if (current_Level == max_Level)
        {
            m_Button_Next.transform.GetChild(0).transform.localPosition = new Vector3();
            m_Button_Next.transform.GetChild(1).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Plays the chosen tween group forward or in reverse. It returns a fixed 0.5, which callers
    /// use as the wait length.
    /// </summary>
    float TweenProgressBar(bool _isEnable, int _group)
    {
        UIPlayTween tween = m_Progressbar.GetComponent<UIPlayTween>();
        tween.tweenGroup = _group;
        tween.Play(_isEnable);
        return 0.5f;
    }

    public void GOTO_Lobby()
    {
        StartCoroutine(Wait_Lobby());
    }

    IEnumerator Wait_Lobby()
    {
        // An interstitial ad is shown once the counter reaches the threshold; the counter is reset
        // to 0 and saved before the ad is shown.
        if (Global_Manager.m_FullAd_StageCount <= Singleton<Match3_Manager>.I.AD_COUNT)
        {
            Debug.Log("전면광고 시작");
            Singleton<Match3_Manager>.I.AD_COUNT = 0;
            Net_ST.I.SAVETEXT("ad_count", Singleton<Match3_Manager>.I.AD_COUNT.ToString());
            yield return G.Ads.StartCoroutine(G.Ads.InterstitialAd.ProcessShow("전면광고", (b) =>
            {
                Debug.Log("전면광고 끝");
            }));
        }
        m_Plant.GetComponent<Renderer>().material.renderQueue = 3007;
        // ChangeScene is inherited from Singleton and runs the loading overlay and the music
        // fade-out.
        ChangeScene("LobbyScene", new List<string>() { "bgm_puzzle" });
    }

    public void GOTO_GAME()
    {
        StartCoroutine(Wait_Game());
    }
    IEnumerator Wait_Game()
    {
        if (Global_Manager.m_FullAd_StageCount <= Singleton<Match3_Manager>.I.AD_COUNT)
        {
            Debug.Log("전면광고 시작");
            Singleton<Match3_Manager>.I.AD_COUNT = 0;
            Net_ST.I.SAVETEXT("ad_count", Singleton<Match3_Manager>.I.AD_COUNT.ToString());
            yield return G.Ads.StartCoroutine(G.Ads.InterstitialAd.ProcessShow("전면광고", (b) =>
            {
                Debug.Log("전면광고 끝");
            }));
        }

        m_Plant.GetComponent<Renderer>().material.renderQueue = 3007;

        int planetID = Global_Manager.m_Select_Stage.m_Planet_Num;
        int currentPlantLevel = current_Level;

        // Picks a random stage among all of this planet's stages whose tree number equals
        // current_Level. The int Random.Range excludes its upper bound, so randIndex is a valid
        // index.
        var stageList = Global_Manager.m_STAGE_Dictionary.Values.Where(item => item.m_Planet_Num == planetID && item.m_Tree_Num == currentPlantLevel);
        int randIndex = UnityEngine.Random.Range(0, stageList.Count());
        string resultId = stageList.ToList()[randIndex].m_ID;
        
        Debug.Log(string.Format("Start Stage : id = {0} / plant = {1} / randIdx = {2} / so = {3}", planetID, currentPlantLevel, randIndex, resultId));
        Global_Manager.SetGame<Grow_Manager>(resultId, this, new List<string>() { "bgm_puzzle" });
    }

    IEnumerator StartFireWork()
    {
        int loop = 0;
        // Fires two waves 1.5 seconds apart. Each wave starts all but two of the fire effects,
        // picked in random order without repeats, each after a random delay of 0 to 1.5 seconds.
        while (loop < 2)
        {
            List<int> rand_idx = new List<int>();
            for (int i = 0; i < m_Effect_Fire.Length; i++)
            {
                rand_idx.Add(i);
            }

            for (int i = 0; i < m_Effect_Fire.Length - 2; i++)
            {
                int index = UnityEngine.Random.Range(0, rand_idx.Count);
                StartCoroutine(ShowFireEffect(m_Effect_Fire[rand_idx[index]], UnityEngine.Random.Range(0, 1.5f)));
                rand_idx.RemoveAt(index);
            }
            loop++;
            yield return StartCoroutine(WaitSeconds(1.5f));
        }
    }

    IEnumerator ShowFireEffect(GameObject obj, float delay)
    {
        yield return StartCoroutine(WaitSeconds(delay));
        obj.SetActive(true);
        obj.transform.localScale = Vector3.one * UnityEngine.Random.Range(.9f, 1.2f);
        UISpriteAnimation ani = obj.GetComponent<UISpriteAnimation>();
        ani.Play();
        // Each effect stays active until its sprite animation stops playing.
        while (ani.isPlaying)
        {
            yield return null;
        }
        obj.SetActive(false);
    }

    /// <summary>
    /// Counts frame time up to _delay and stops as soon as m_isSkip is set, so skipping also
    /// shortens every wait.
    /// </summary>
    IEnumerator WaitSeconds(float _delay)
    {
        float timer = 0;
        while (timer < _delay)
        {
            if (m_isSkip)
            {
                break;
            }
            timer += Time.deltaTime;
            yield return null;
        }
    }
}
