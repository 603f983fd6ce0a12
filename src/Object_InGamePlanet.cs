/*
 * Runs the planet view inside the match-3 scene on top of the inherited Object_Planet parts. It
 * loads the deployed pets' skeletons and copies each pet's skill type and ability value into
 * Match3_Manager. It swaps the tree skeleton for a plant level, plays one-shot or looping
 * character animations, and cross-fades growth sprites. CreatePlanetGrowSprite and GrowAnimation
 * share preSprite and newSprite, so each growth step needs a create call followed by grow calls
 * with a value from 0 to 1. The empty position and object overrides stop the base class from
 * moving or toggling anything here.
 */
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Object_InGamePlanet : Object_Planet
{
    /// <summary>
    /// Slots are indexed in step with the player's deploy list, so this list needs at least as many
    /// entries as petDeployInfoList.
    /// </summary>
    [SerializeField] protected List<SkeletonAnimation> m_PetList;

    public Transform m_Inner_Mask;
    public Transform m_stancil_Mask;
    public GameObject m_HelpObj;
    /// <summary>
    /// preSprite is the sprite fading out and newSprite the one fading in during a growth
    /// cross-fade.
    /// </summary>
    UISprite preSprite = null;
    UISprite newSprite = null;

    void Start()
    {
        // The queue is set on the first material of each character's atlas asset, which is a
        // shared asset rather than a per-renderer copy.
        humanSpine.skeletonDataAsset.atlasAssets[0].materials[0].renderQueue = 3009;
        animalSpine.skeletonDataAsset.atlasAssets[0].materials[0].renderQueue = 3009;
    }

    public override void RefreshPetSlot()
    {
        List<int> _petList = Global_Manager.m_Player_Info.petDeployInfoList;

        // Both arrays are sized to the whole deploy list; a slot holding -1 is skipped and keeps
        // the default skill type and an ability of 0.
        Match3_Manager.I.pet_skill_type = new PetSkillType[_petList.Count];
        Match3_Manager.I.pet_abilityPoint = new int[_petList.Count];
        for (int i = 0; i < _petList.Count; i++)
        {
            if (_petList[i] == -1)
                continue;

            m_PetList[i].gameObject.SetActive(true);
            // Initialize(true) rebuilds the skeleton so the newly assigned asset takes effect
            // before the idle animation plays.
            m_PetList[i].skeletonDataAsset = Resources.Load<SkeletonDataAsset>("SpineSkeleton/Pet/" + Global_Manager.m_Pet_Res.Find((item) => item.id == _petList[i]).FullSpineResName);
            m_PetList[i].Initialize(true);
            Global_Manager.PlayIdleAnimation(m_PetList[i]);

            PetInfoData petData = Global_Manager.m_Pet_Res.First(data => data.id == _petList[i]);
            int petLevel = Global_Manager.m_Player_Info.petInfo[_petList[i]].level;

            Match3_Manager.I.pet_skill_type[i] = (PetSkillType)petData.skillType;
            // skillAbility is indexed from level 1, so level 1 reads entry 0; a level of 0 or one
            // above the array length would fail here.
            Match3_Manager.I.pet_abilityPoint[i] = petData.skillAbility[petLevel - 1];
        }
    }

    public override void SetPlantSpine(int plantLevel)
    {
        treeSpine.skeletonDataAsset = Resources.Load<SkeletonDataAsset>(Global_Manager.GetTreePath(m_ID, plantLevel));
        // The parent is scaled to 1.2 times the level's tree size, so a treeSize of 0.5 gives a
        // scale of 0.6.
        treeSpine.transform.parent.localScale = Vector3.one * 1.2f * Global_Manager.m_Planet_Res[m_ID].treeSize[plantLevel - 1];
        treeSpine.Initialize(true);
        // This has to come after Initialize, because the height is read from the newly loaded
        // skeleton; it puts the first child at the top of the tree.
        treeSpine.transform.GetChild(0).transform.localPosition = new Vector3(0f, treeSpine.AnimationState.Data.skeletonData.height);
        Global_Manager.PlayIdleAnimation(treeSpine);
    }

    protected override void SetPlanetPosition(Vector3 _planetPosition)
    {
    }
    protected override void SetPlanetObjects(bool isSelected, bool playAni)
    {
    }

    public void SetCharAnimation(string[] _AnimationNames, bool loop)
    {
        // For a one-shot, each character switches only while it is idling, so a running one-shot
        // is not cut off; only the human branch schedules the 1.067 s reset, which puts both
        // characters back to idle.
        if (!loop)
        {
            if (humanSpine.AnimationName == "idle" || humanSpine.AnimationName == "idle_2")
            {
                humanSpine.AnimationName = _AnimationNames[0];
                humanSpine.loop = loop;
                humanSpine.Initialize(true);
                StartCoroutine(ResetAnimation(1.067f));
            }

            if (animalSpine.AnimationName == "idle")
            {
                animalSpine.AnimationName = _AnimationNames[1];
                animalSpine.loop = loop;
                animalSpine.Initialize(true);
            }
        }
        else
        {
            humanSpine.AnimationName = _AnimationNames[0];
            animalSpine.AnimationName = _AnimationNames[1];

            humanSpine.loop = loop;
            animalSpine.loop = loop;

            humanSpine.Initialize(true);
            animalSpine.Initialize(true);
        }
    }

    /// <summary>
    /// The loop flags are set before the names, as setting a name starts that animation with the
    /// current loop flag.
    /// </summary>
    IEnumerator ResetAnimation(float duration)
    {
        yield return new WaitForSeconds(duration);

        humanSpine.loop = true;
        animalSpine.loop = true;

        humanSpine.AnimationName = "idle_2";
        animalSpine.AnimationName = "idle";
    }

    public void SetProgress(int startProgress, int endProgress, float value_0_1)
    {
        // The ints are lerped as floats, so a start of 20, an end of 60 and a value of 0.5 show
        // 40.
        SetProgressBoxValue(Mathf.Lerp(startProgress, endProgress, value_0_1));
    }

    public void Disable_Progress()
    {
        progressRing.transform.parent.parent.gameObject.SetActive(false);
    }

    public void StartPlanetClean()
    {
        SetCharAnimation(new string[] { "jump", "jump" }, true);

        GrowthEffect.gameObject.SetActive(true);
        GrowthEffect.Play();
    }

    public void SetPlanetClean(int currentProgress, int endProgress, float value_0_1)
    {
        // With 100, 200 and 0.5, growth is set to 150 divided by GROW_PROGRESS_MAX; the effect
        // switched on by StartPlanetClean is hidden once the value reaches 1.
        SetPlanetGrowth(Mathf.Lerp(currentProgress, endProgress, value_0_1) / GROW_PROGRESS_MAX);

        if (value_0_1 >= 1)
        {
            GrowthEffect.gameObject.SetActive(false);
        }
    }

    public void SetButterfly()
    {
        // The int overload of Random.Range excludes its upper bound, so this makes 2 or 3
        // butterflies.
        MakeButterfly(Random.Range(2, 4));
    }

    public void CreatePlanetGrowSprite(string spriteName)
    {
        // The sprite faded in last time becomes the one to fade out; on a first call, a third
        // child of the panel is used when one exists.
        if (newSprite != null)
        {
            preSprite = newSprite;
        }

        if (preSprite == null && plantClipPanel.transform.childCount == 3)
        {
            preSprite = plantClipPanel.transform.GetChild(2).GetComponent<UISprite>();
        }

        // Child 0 serves as the template, and the clone draws one depth above it.
        newSprite = Instantiate(plantClipPanel.transform.GetChild(0), plantClipPanel.transform).GetComponent<UISprite>();
        newSprite.spriteName = spriteName;
        newSprite.depth += 1;
    }

    public void GrowAnimation(float value_0_1)
    {
        if (preSprite != null)
        {
            preSprite.alpha = 1f - value_0_1;

            if (value_0_1 >= 1f)
            {
                // Once fully faded, the old sprite is destroyed and only newSprite is left
                // visible.
                Destroy(preSprite.gameObject);
            }
        }

        newSprite.alpha = value_0_1;
    }

    public void Start_ClearEffect()
    {
        allClearObj.SetActive(true);
    }
    public void SetMask(float value_0_1, int plantLevel)
    {
        // Scale is 26 times treeSize, times the skeleton height over 84, times the value; with
        // treeSize 1, height 168 and a value of 0.5 it gives 26, and the stencil's factor of 18
        // gives 18.
        m_Inner_Mask.localScale = Vector3.one * (26f * Global_Manager.m_Planet_Res[m_ID].treeSize[plantLevel - 1]) * (treeSpine.AnimationState.Data.skeletonData.height / 84f) * value_0_1;
        m_stancil_Mask.localScale = Vector3.one * (18f * Global_Manager.m_Planet_Res[m_ID].treeSize[plantLevel - 1]) * (treeSpine.AnimationState.Data.skeletonData.height / 84f) * value_0_1;
    }

    public void SetPlanetTweenScale(float _value)
    {
        // Only the tween targets are set here; the tweens are not played.
        baseClipPanel.transform.GetChild(0).GetComponent<TweenScale>().to = Vector3.one * _value;
        plantClipPanel.transform.GetChild(0).GetComponent<TweenScale>().to = Vector3.one * _value;
    }

    public void ShowHelpMeObj()
    {
        // The help object is stored in the inherited gainPetObj field, so base-class code that
        // works on gainPetObj acts on it.
        gainPetObj = m_HelpObj;
        gainPetObj.transform.localScale = Vector3.one;
    }

    public void ShowButterfly()
    {
        butterflyParentObj.SetActive(true);
    }
}
