/*
 * Shows one planet in the lobby scroll and keeps its visuals in step with the player's saved state
 * for that planet. Init reads the planet's resource entry and the player's planet entry, turns the
 * stored full experience into a progress value and a plant level, and uses them to set the growth
 * clip panels, progress ring, plant Spine, pet slots, help icon and butterflies. Growth is drawn
 * by sliding two NGUI clip panels between fixed offsets, so SetPlanetGrowth takes a fraction of
 * GROW_PROGRESS_MAX, which only Init's normal path computes; later growth calls depend on it.
 * Selection toggles layers and fades Spine alpha through a coroutine, and clicks and drags go to
 * SceneMain and Lobby_PlanetScroll.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class Object_Planet : MonoBehaviour {
    /// <summary>
    /// m_ID is the key into Global_Manager.m_Planet_Res and the player's planetInfo; m_Idx is only
    /// handed back to SceneMain on click.
    /// </summary>
    public int m_ID = -1;
    public int m_Idx = -1;
    /// <summary>
    /// Copy of the saved isOpen flag taken in Init; SetPlanetObjects reads this copy, so later
    /// changes to the player data show only after Init runs again.
    /// </summary>
    public bool lastOpenInfo = false;

    public GameObject m_Layer_Character;
    public GameObject m_Layer_Plant;
    public GameObject m_Layer_Pet;
    public GameObject m_Layer_Progress;

    public GameObject m_Layer_Fog;
    public GameObject m_Layer_LockObjects;

    public GameObject m_Layer_ComingSoon;

    [SerializeField]
    protected UISprite planetBaseSprite = null;
    [SerializeField]
    protected UIEventTrigger planetBaseEvent = null;
    [SerializeField]
    protected UISprite planetGrowSprite = null;

    [SerializeField]
    protected UIPanel baseClipPanel = null;
    [SerializeField]
    protected UIPanel plantClipPanel = null;
    /// <summary>
    /// The plant panel's y offset moves from 450 at no growth to 70 at full growth, while the base
    /// panel moves the other way, from -70 to -450.
    /// </summary>
    protected float grow_minClipY = 450f;
    protected float grow_maxClipY = 70f;

    protected float base_minClipY = -70f;
    protected float base_maxClipY = -450f;

    [SerializeField]
    protected ParticleSystem GrowthEffect = null;
    [SerializeField]
    protected Spine.Unity.SkeletonAnimation humanSpine = null;
    [SerializeField]
    protected Spine.Unity.SkeletonAnimation animalSpine = null;
    [SerializeField]
    protected Spine.Unity.SkeletonAnimation treeSpine = null;

    [SerializeField]
    protected GameObject gainPetObj = null;
    [SerializeField]
    protected UISprite gainPetIcon = null;

    [SerializeField]
    protected GameObject butterflyParentObj = null;
    [SerializeField]
    protected GameObject butterflyPrefab = null;

    [SerializeField]
    protected List<PlanetPetSlot> petSlotList = null;

    [SerializeField]
    protected GameObject planetSelectRing = null;

    [SerializeField]
    protected GameObject progressBox = null;
    [SerializeField]
    protected UISprite progressRing = null;
    [SerializeField]
    protected UILabel progressText = null;
    [SerializeField]
    protected GameObject allClearObj = null;
    [SerializeField]
    protected GameObject plannetFog = null;
    [SerializeField]
    protected UILabel helpmeLabel = null;

    /// <summary>
    /// Last plant level whose art still changes; GROW_PROGRESS_MAX is the share of full progress
    /// that this level stands for.
    /// </summary>
    protected int growEndLevel = 0;
    [HideInInspector]
    public int GROW_END_LEVEL { get { return growEndLevel; } }
    protected float GROW_PROGRESS_MAX = 0f;
    public Vector3 plantWorldPosition { get { return treeSpine.transform.position; } }

    protected int unlockLevel = 0;
    [HideInInspector]
    public int UNLOCK_LEVEL { get { return unlockLevel; } }

    protected readonly float updateTime = 2f;

    /// <summary>
    /// Hooks drag start and end on the planet base to the scene's Lobby_PlanetScroll, so dragging a
    /// planet scrolls the list instead of only clicking it.
    /// </summary>
    void Start() { 
        EventDelegate.Add(planetBaseEvent.onDragStart, FindObjectOfType<Lobby_PlanetScroll>().OnDragStart);
        EventDelegate.Add(planetBaseEvent.onDragEnd, FindObjectOfType<Lobby_PlanetScroll>().OnDragEnd);
    }

    /// <summary>
    /// _ID must index Global_Manager.m_Planet_Res. If the player has no entry for this planet, a
    /// default one is added first so every later read of planetInfo[m_ID] finds it.
    /// </summary>
    public void Init(int _ID, int planetIdx) {
        m_ID = _ID;
        m_Idx = planetIdx;
        
        PlanetResData selectPlanet = Global_Manager.m_Planet_Res[m_ID];

        if(Global_Manager.m_Player_Info.planetInfo.ContainsKey(m_ID) == false) {
            Global_Manager.m_Player_Info.planetInfo.Add(m_ID, new UserInfoData.PlanetInfo());
        }
        lastOpenInfo = Global_Manager.m_Player_Info.planetInfo[m_ID].isOpen;

        this.gameObject.name = selectPlanet.index.ToString();

        // Coming-soon planets get only the base sprite and position, and growth, pets and help
        // setup are skipped.
        if (selectPlanet.isComingSoon) {
            Init_ComingSoon();
            return;
        } else if(m_Layer_ComingSoon != null) {
            m_Layer_ComingSoon.SetActive(false);
        }

        // Base and grow sprites come from the same atlas, using frames 1 and 2.
        planetBaseSprite.atlas = Resources.Load<UIAtlas>(Global_Manager.GetPlanetAtlasPath(m_ID));
        planetBaseSprite.spriteName = Global_Manager.GetPlanetSpriteName(m_ID, 1);
        planetBaseSprite.MakePixelPerfect();

        planetGrowSprite.atlas = Resources.Load<UIAtlas>(Global_Manager.GetPlanetAtlasPath(m_ID));
        planetGrowSprite.spriteName = Global_Manager.GetPlanetSpriteName(m_ID, 2);
        planetGrowSprite.MakePixelPerfect();

        SetPlanetPosition(selectPlanet.planetPosition);
        SetPlanetObjects(false, false);

        int planetProgress = 0;
        int plantLevel = 1;
        int fullExp = Global_Manager.m_Player_Info.planetInfo[m_ID].planetFullExp;
        // Turns the stored experience into a progress value and a 1-based plant level.
        selectPlanet.CalcPlanetProgress(fullExp, out planetProgress, out plantLevel);

        UISprite plantHighLevel = null;
        unlockLevel = selectPlanet.planetUnlockNum;
        // From level 3 up, a level whose picture differs from level 2's is drawn on one extra
        // sprite cloned from the plant panel's first child, once the plant has reached it; depth
        // rises on each pass so higher levels cover lower ones. A level whose picture matches
        // level 2 sets growEndLevel to level - 1, and the last match wins. Example: five levels
        // with pictures a,b,c,b,b give growEndLevel 3, then 4. With no match, growEndLevel keeps
        // its current value.
        for (int level = 3; level <= Global_Manager.m_Planet_Res[m_ID].treeSpineNumbers.Length; level++) {
            if(selectPlanet.planetPngNumbers[1] != selectPlanet.planetPngNumbers[level - 1]) {
                if(plantLevel >= level) {
                    if(plantHighLevel == null) {
                        plantHighLevel = GameObject.Instantiate(plantClipPanel.transform.GetChild(0), plantClipPanel.transform).GetComponent<UISprite>(); 
                    }

                    plantHighLevel.spriteName = Global_Manager.GetPlanetSpriteName(m_ID, level);
                    plantHighLevel.depth = plantHighLevel.depth + 1;
                }
            } else {
                growEndLevel = level - 1;
            }
        }

        // Planet 0 is fixed to end growing at level 1 whatever its picture table says.
        if(m_ID == 0) {
            growEndLevel = 1;
        }

        // Example: growEndLevel 2 of 5 levels with a maximum of 100 gives 40, so progress 20 draws
        // half grown. The float cast keeps the division from truncating to 0.
        GROW_PROGRESS_MAX = (float)growEndLevel / Global_Manager.m_Planet_Res[m_ID].treeSpineNumbers.Length * Global_Manager.PLANT_PROGRESS_MAX;

        // A locked planet is drawn with no growth, whatever progress is stored.
        if (lastOpenInfo == false) {
            SetPlanetGrowth(0f);
        } else {
            // Progress at or above GROW_PROGRESS_MAX gives a value of 1 or more; Mathf.Lerp clamps
            // its t to 0..1, so the clip offsets then stay at their end points.
            SetPlanetGrowth(planetProgress / GROW_PROGRESS_MAX);
        }

        // Each slot's Awake is called by hand so it is ready before RefreshPetSlot fills it.
        petSlotList.ForEach(item => item.Awake());
        RefreshPetSlot();
        ShowProgressBox(planetProgress < Global_Manager.PLANT_PROGRESS_MAX);
        SetProgressBoxValue(planetProgress);
        SetPlantSpine(plantLevel);
        SetHelpPetIcon(selectPlanet.gainPetId);
        // The help icon shows only for an open, unfinished planet that has a pet to gain and whose
        // plant has reached the unlock level.
        ShowHelpMeObj(lastOpenInfo && selectPlanet.gainPetId != -1 && plantLevel >= unlockLevel && planetProgress < Global_Manager.PLANT_PROGRESS_MAX, false);
        
        if(plantLevel >= unlockLevel) {
            // The integer form of Random.Range excludes its upper bound, so this makes 2 or 3
            // butterflies.
            MakeButterfly(Random.Range(2, 4));
        }
    }
    
    protected void Init_ComingSoon() {
        PlanetResData selectPlanet = Global_Manager.m_Planet_Res[m_ID];
        
        planetBaseSprite.atlas = Resources.Load<UIAtlas>(Global_Manager.GetPlanetAtlasPath(m_ID));
        planetBaseSprite.spriteName = Global_Manager.GetPlanetSpriteName(m_ID, 1);
        planetBaseSprite.MakePixelPerfect();
        
        SetPlanetPosition(selectPlanet.planetPosition);
        SetPlanetObjects(false, false);
        SetPlanetGrowth(0f);
        
        ShowProgressBox(false);
        ShowHelpMeObj(false, false);
    }
    
    /// <summary>
    /// Clears old butterflies and places count new ones on a circle of radius 180 at angles between
    /// 70 and 290 degrees. Each angle gets up to five tries to keep 10 degrees clear of earlier
    /// ones; if every try fails, the last angle is still used but not recorded.
    /// </summary>
    protected void MakeButterfly(int count) {
        NGUITools.DestroyChildren(butterflyParentObj.transform);
        List<float> angelList = new List<float>(count);
        for(int i=0; i<count; i++) {
            float angle = 0f;
            for(int loopTimes = 0; loopTimes < 5; loopTimes++) {
                angle = Random.Range(70f, 290f);
                bool checkFail = false;
                for(int j=0; j<angelList.Count; j++) {
                    if(Mathf.Abs(angelList[j] - angle) <= 10f) {
                        checkFail = true;
                        break;
                    }
                }
                if(checkFail == false) {
                    angelList.Add(angle);
                    break;
                }
            }

            Quaternion randAngle = Quaternion.Euler(0f, 0f, angle);
            Vector3 randPos = randAngle * (Vector3)(Vector2.up * 180f);
            
            GameObject butterfly = NGUITools.AddChild(butterflyParentObj, butterflyPrefab);
            butterfly.transform.localPosition = randPos;
            butterfly.transform.localRotation = randAngle;
            // A coin flip mirrors the tween x values so about half fly the other way. With time t
            // from 1 to 5.5 s, the drift lasts t and the scale tween lasts 2t after a delay of
            // t/2; the inner child's bob gets its own random period.
            bool flipShow = Random.Range(0,2) == 0;
            Transform butterflyChild = butterfly.transform.GetChild(0);

            float timeRand = Random.Range(1f, 5.5f);
            if(flipShow) {
                butterflyChild.GetComponent<TweenPosition>().from.x *= -1f;
                butterflyChild.GetComponent<TweenPosition>().to.x *= -1f;
                butterflyChild.GetComponent<TweenScale>().from.x *= -1f;
                butterflyChild.GetComponent<TweenScale>().to.x *= -1f;
            }

            butterflyChild.GetComponent<TweenPosition>().duration = timeRand;
            butterflyChild.GetComponent<TweenScale>().duration = timeRand * 2f;
            butterflyChild.GetComponent<TweenScale>().delay = timeRand * 0.5f;

            butterflyChild.GetChild(0).GetComponent<TweenPosition>().duration = Random.Range(0.33f, 1.5f);    
        }
    }

    /// <summary>
    /// Clears the fog layer and, for positive progress, adds puffs at random points in an ellipse
    /// 150 wide and 200 tall. Each puff drifts from 15 left to 15 right of its point, after a
    /// random start delay of up to myFog seconds.
    /// </summary>
    protected void MakeFog(int planetProgress) {
        NGUITools.DestroyChildren(m_Layer_Fog.transform);

        if(planetProgress <= 0) {
            return;
        }

        int fogMax = 10;
        // Fog count grows with progress out of 10. For example, with PLANT_PROGRESS_MAX of 100 and
        // progress 45, this gives 4 puffs. The float result is truncated, so low progress can give
        // zero.
        int myFog = (int)(fogMax * ((float)planetProgress / (float)Global_Manager.PLANT_PROGRESS_MAX));
        for (int i = 0; i < myFog; i++) {
            Vector2 rand = Random.insideUnitCircle;
            Vector2 randPos = new Vector2(rand.x * 150f, rand.y * 200f);
            GameObject goFog = NGUITools.AddChild(m_Layer_Fog, plannetFog);
            goFog.GetComponent<TweenPosition>().delay = Random.Range(0f, myFog);

            randPos.x -= 15f;
            goFog.GetComponent<TweenPosition>().from = randPos;
            goFog.transform.localPosition = randPos;
            randPos.x += 30f;
            goFog.GetComponent<TweenPosition>().to = randPos;
        }
    }

    /// <summary>
    /// Spare pets are the open pets minus the filled deploy entries (those not -1). Example: four
    /// open pets and deploy list [7,-1,-1] give 3 spare, so slots 1 and 2 show the add arrow and
    /// slot 0 shows pet 7. Slots past the end of the deploy list count as empty.
    /// </summary>
    public virtual void RefreshPetSlot() {
        int validPetCount = Global_Manager.m_Player_Info.petInfo.Values.Count(item => item.isOpen) - Global_Manager.m_Player_Info.petDeployInfoList.Count(item => item != -1);
        bool canPlusMark = validPetCount > 0 && Global_Manager.m_Player_Info.petDeployInfoList.Count(item => item == -1) > 0;

        for (int i = 0; i < petSlotList.Count; i++) {
            if (i >= Global_Manager.m_Player_Info.petDeployInfoList.Count || Global_Manager.m_Player_Info.petDeployInfoList[i] == -1) {
                if (canPlusMark) {
                    petSlotList[i].ShowSlotEmptyArrow();
                } else {
                    petSlotList[i].SetSlotEmpty(true);
                }
            } else {
                petSlotList[i].SetPetSlotTo(Global_Manager.m_Player_Info.petDeployInfoList[i]);
            }
        }
    }

    protected virtual void SetPlanetPosition(Vector3 _planetPosition) {
        this.transform.localPosition = _planetPosition;
    }

    /// <summary>
    /// Base tint is white for open and gray for locked planets. The lock layer shows only on a
    /// selected locked planet, and the coming-soon layer only on a selected coming-soon one; plant
    /// and progress layers follow the open state alone. With playAni, character and pet layers stay
    /// on for open planets and their Spine alpha fades in or out.
    /// </summary>
    protected virtual void SetPlanetObjects(bool isSelected, bool playAni) {
        if(lastOpenInfo) {
            planetBaseSprite.color = Color.white;
        } else { 
            planetBaseSprite.color = Color.gray;
        }

        if(Global_Manager.m_Planet_Res[m_ID].isComingSoon) {
            m_Layer_LockObjects.SetActive(false);
            m_Layer_ComingSoon.SetActive(isSelected);
        } else {
            m_Layer_LockObjects.SetActive(!lastOpenInfo && isSelected);
        }
        m_Layer_Plant.SetActive(lastOpenInfo);
        m_Layer_Progress.SetActive(lastOpenInfo);
        
        if (playAni) {
            m_Layer_Character.SetActive(lastOpenInfo);
            m_Layer_Pet.SetActive(lastOpenInfo);
            StartCoroutine(ShowPlanetCharSmooth(isSelected));
        } else {
            m_Layer_Character.SetActive(isSelected);
            m_Layer_Pet.SetActive(isSelected);
        }
    }

    /// <summary>
    /// Selection always takes the animated path, unlike Init, which sets the layers at once.
    /// </summary>
    public void SetSelectedPlanet(bool isSelected) {
        planetSelectRing.SetActive(isSelected);

        SetPlanetObjects(isSelected, true);
    }

    /// <summary>
    /// Fades alpha over 0.5 s, up when showing and down when hiding. On the last frame nowTime can
    /// pass 0.5, and Lerp clamps the value to exactly 1 before any inversion.
    /// </summary>
    IEnumerator ShowPlanetCharSmooth(bool isShow) {
        float nowTime = 0f;
        while (nowTime < 0.5f) {
            nowTime += Time.deltaTime;
            float alphaValue = Mathf.Lerp(0.0f, 1.0f, nowTime / 0.5f);
            if (isShow == false) {
                alphaValue = 1f - alphaValue;
            }

            if (animalSpine.skeleton != null) {
                animalSpine.skeleton.a = alphaValue;
            }
            if (humanSpine.skeleton != null) {
                humanSpine.skeleton.a = alphaValue;
            }

            petSlotList.ForEach(item => item.SetPetSpineAlpha(alphaValue));
            yield return null;
        }
    }


    /// <summary>
    /// plantLevel is 1-based, because treeSize is read at plantLevel - 1 and the scale is 1.2 times
    /// that size. The tree draws with a copy of its atlas's first material. On the first use of a
    /// source material, the copy's render queue is one above the grow panel's starting queue. Later
    /// calls keep the previous queue, destroy the old copy and put the new one in its place, so
    /// each source material has one override.
    /// </summary>
    public virtual void SetPlantSpine(int plantLevel) {
        treeSpine.skeletonDataAsset = Resources.Load<Spine.Unity.SkeletonDataAsset>(Global_Manager.GetTreePath(m_ID, plantLevel));
        treeSpine.transform.parent.localScale = Vector3.one * 1.2f * Global_Manager.m_Planet_Res[m_ID].treeSize[plantLevel - 1];

        Material beforeMaterial = treeSpine.skeletonDataAsset.atlasAssets[0].materials[0];

        Material newMaterial = new Material(beforeMaterial);
        newMaterial.name = newMaterial.name + " - Generated by PetListSlot Script";
        if (!treeSpine.CustomMaterialOverride.ContainsKey(beforeMaterial)) {
            newMaterial.renderQueue = NGUITools.FindInParents<UIPanel>(planetGrowSprite.transform).startingRenderQueue + 1;
            treeSpine.CustomMaterialOverride.Add(beforeMaterial, newMaterial);
        } else {
            newMaterial.renderQueue = treeSpine.CustomMaterialOverride[beforeMaterial].renderQueue;
            Destroy(treeSpine.CustomMaterialOverride[beforeMaterial]);
            treeSpine.CustomMaterialOverride[beforeMaterial] = newMaterial;
        }
        // Initialize(true) rebuilds the skeleton with the new data and override. The first child
        // is then raised to the skeleton's height so it sits at the top of the tree.
        treeSpine.Initialize(true);
        treeSpine.transform.GetChild(0).transform.localPosition = new Vector3(0f, treeSpine.AnimationState.Data.skeletonData.height);

        Global_Manager.PlayIdleAnimation(treeSpine);
    }

    /// <summary>
    /// Fill is value / PLANT_PROGRESS_MAX; the label shows the value truncated, so with a maximum
    /// of 100, an input of 45.7 fills 0.457 and reads "45%".
    /// </summary>
    public void SetProgressBoxValue(float value) {
        progressRing.fillAmount = value / Global_Manager.PLANT_PROGRESS_MAX;

        progressText.text = string.Format("{0}%", (int)value);
    }

    public void ShowProgressBox(bool isShow) {
        progressBox.SetActive(isShow);
    }

    public void ShowHelpMeObj(bool isShow, bool playAni) {
        if(gainPetObj != null) {
            // The tween runs reversed to show the icon and forward to hide it. A tween runs only on
            // an active object, so showing activates it first; hiding waits for the finish
            // callback so the icon stays visible while it scales out.
            if (playAni) {
                if (isShow) {
                    gainPetObj.SetActive(true);
                    gainPetObj.GetComponent<TweenScale>().PlayReverse();
                } else {
                    gainPetObj.GetComponent<TweenScale>().PlayForward();
                }

                gainPetObj.GetComponent<TweenScale>().ResetToBeginning();
                // SetOnFinished replaces any earlier finish callback, so only the latest request
                // sets the final active state.
                gainPetObj.GetComponent<TweenScale>().SetOnFinished(() => gainPetObj.SetActive(isShow));
            } else {
                // Disabling the tween stops any earlier animated call from updating, so it can no
                // longer rescale the icon or fire its finish callback.
                gainPetObj.GetComponent<TweenScale>().enabled = false;
                gainPetObj.SetActive(isShow);
            }
        }

    }
    
    /// <summary>
    /// -1 means no pet to gain and leaves the icon as it is. Otherwise the sprite is "icon_" plus
    /// that pet's skeleton data name; LINQ First throws if no pet resource has that id. The label
    /// is translated in every case.
    /// </summary>
    public void SetHelpPetIcon(int petId) {
        if(gainPetIcon != null && petId != -1) {
            gainPetIcon.spriteName = string.Format("icon_{0}", Global_Manager.m_Pet_Res.First(item => item.id == petId).skeletonDataName);
        }
        if(helpmeLabel != null) {
            helpmeLabel.text = STM.I.Trans("도와 주세요");
        }
    }

    /// <summary>
    /// The returned Coroutine lets callers yield until the growth step ends.
    /// </summary>
    public virtual Coroutine StartGrowAnimation(int plantLevel, int startProgress, int endProgress) {
        return StartCoroutine(GrowAnimation(plantLevel, startProgress, endProgress));
    }

    /// <summary>
    /// The new level, growth and ring value are applied at once, and the one-second wait only sets
    /// how long a yielding caller pauses.
    /// </summary>
    IEnumerator GrowAnimation(int plantLevel, int startProgress, int endProgress) {
        SetPlantSpine(plantLevel);
        SetPlanetGrowth(endProgress / GROW_PROGRESS_MAX);
        SetProgressBoxValue(endProgress);

        if (endProgress >= Global_Manager.PLANT_PROGRESS_MAX) {
            ShowProgressBox(false);
        }

        yield return new WaitForSeconds(1f);
    }

    /// <summary>
    /// Lerp clamps the fraction to 0..1. Example: 0.5 puts the plant panel at y 260 and the base
    /// panel at -260.
    /// </summary>
    public void SetPlanetGrowth(float value_0_1) {
        Vector2 vec = plantClipPanel.clipOffset;
        vec.y = Mathf.Lerp(grow_minClipY, grow_maxClipY, value_0_1);
        plantClipPanel.clipOffset = vec;

        vec = baseClipPanel.clipOffset;
        vec.y = Mathf.Lerp(base_minClipY, base_maxClipY, value_0_1);
        baseClipPanel.clipOffset = vec;
    }

    /// <summary>
    /// Reached through NGUI's OnClick message on this object's collider; it passes both the
    /// resource id and the scroll index to the scene.
    /// </summary>
    public void OnClick() {
        SceneMain.I.OnPlanetClicked(m_ID, m_Idx);
    }
}
