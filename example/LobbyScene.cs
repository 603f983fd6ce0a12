using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

// The lobby: SceneMain with the planet carousel, the top bar (hearts, stars, buttons), the bottom bar (planet name,
// page dots, arrows, start button), CheckHeartFree, HeartCounter and GUI_Mgr; and the inspector prefabs it points at.
static class LobbyScene
{
    public static void Register()
    {
        Player.RegisterScene("LobbyScene", Make);
        Player.RegisterPrefab("Inspector/Object_Planet", Planet);
        Player.RegisterPrefab("Inspector/Butterfly", Butterfly);
        Player.RegisterPrefab("Inspector/PlanetFog", () => Build.Obj("PlanetFog", null, typeof(UISprite), typeof(TweenPosition)));
        Player.RegisterPrefab("Inspector/Object_Page", () => Build.Obj("Object_Page", null, typeof(UISprite)));
        Player.RegisterPrefab("Inspector/Object_FlyingHeart", FlyingHeart);
        Player.RegisterPrefab("Inspector/Object_GameStartAni", GameStartAni);
        Player.RegisterPrefab("Inspector/Object_Comet", () => Build.Obj("Object_Comet", null, typeof(UISprite), typeof(Object_Comet)));
    }

    static void Make()
    {
        Transform root = Build.UiRoot();
        if (GameObject.Find("GUI_Mgr") == null) Build.Obj("GUI_Mgr", null, typeof(NetSocket));
        Build.Obj("CheckHeartFree", null, typeof(CheckHeartFree));
        Build.Obj("frame_count", null, typeof(frame_count));
        var main = Build.Add<SceneMain>("SceneMain", root);
        main.m_PopupParent = Build.Obj("PopupParent", root, typeof(UIPanel)).transform;
        main.m_Background_Space_Color = new List<Color> { Color.black };
        main.m_Background_Gradation_Color = new List<Color> { Color.gray };

        // The carousel moves the camera from planet to planet; a settled planet calls OnCenterEvent.
        main.m_Scroll_Planet = Build.Add<Lobby_PlanetScroll>("Scroll_Planet", root);
        main.m_Scroll_Planet.viewCamera = root.Find("Camera");
        main.m_Scroll_Planet.onCenterChange.Add(new EventDelegate(main, "OnCenterEvent"));
        main.m_Group_Planets = Build.Obj("Group_Planets", root).transform;
        main.m_Object_Planet_Prefab = Resources.Load<GameObject>("Inspector/Object_Planet");
        main.m_Object_Page = Resources.Load<GameObject>("Inspector/Object_Page");
        main.m_Object_FlyingHeart_Prefab = Resources.Load<GameObject>("Inspector/Object_FlyingHeart");
        main.m_Object_GameStartAni_Prefab = Resources.Load<GameObject>("Inspector/Object_GameStartAni");
        main.m_Object_Comet = Resources.Load<GameObject>("Inspector/Object_Comet");

        Transform top = Build.Obj("Top", root).transform;
        main.m_Heart_Icon = Build.Button("Show_Shop_Heart", top, main, "Show_Shop_Heart").transform;
        main.m_Heart_Count = Build.Label("HeartCount", main.m_Heart_Icon);
        main.m_Heart_Time = Build.Label("HeartTime", main.m_Heart_Icon);
        main.m_Star_Count = Build.Label("StarCount", Build.Button("Show_Shop", top, main, "Show_Shop").transform);
        main.m_InfiniteModeBtnObj = Build.Button("OnRankingModeClicked", top, main, "OnRankingModeClicked");
        foreach (string m in new[] { "Show_Option", "Show_Social", "Show_Ranking", "Show_Message", "Click_Media", "Show_Back", "Show_SandMail", "Show_FiveStar", "Show_LeaveAccount" })
            Build.Button(m, top, main, m);
        // The coupon popup, which no script opens: its button is wired in the inspector.
        Build.Obj("Coupon", top, typeof(UISprite), typeof(UIButton)).GetComponent<UIButton>().onClick
            .Add(new EventDelegate(() => main.Make_Popup(main.m_PopupParent, Resources.Load<GameObject>("Inspector/PopupCoupon"))));
        // The pet list button; a won pet flies to it and it pulses with a copy of its child's TweenScale.
        var petList = Build.Button("팻도감", top, main, "OnPetListBtnClicked");
        Build.Tween<TweenScale>(Build.Obj("팻구출TweenScale", petList.transform)).to = Vector3.one * 1.2f;
        var hearts = Build.Add<HeartCounter>("HeartCounter", top);
        hearts.heartCountText = main.m_Heart_Count;
        hearts.heartTimeText = main.m_Heart_Time;
        hearts.hearFreeIcon = Build.Obj("하트무한아이콘", main.m_Heart_Icon, typeof(UISprite));

        Transform bottom = Build.Obj("Bottom", root).transform;
        main.m_Planet_Name = Build.Label("PlanetName", bottom);
        main.m_Page_Parent = Build.Obj("Pages", bottom, typeof(UIGrid)).transform;
        main.m_Left_Arrow = Build.Button("ScrollBack", bottom, main, "ScrollBack");
        main.m_Right_Arrow = Build.Button("ScrollNext", bottom, main, "ScrollNext");
        main.m_Game_Start_Button = Build.Button("OnGameStartButtonClicked", bottom, main, "OnGameStartButtonClicked").transform;
    }

    // A planet of the carousel (Object_Planet copies child 0 of the grow panel, scales the tree's parent, moves the
    // tree's child 0 to its top, and fills two pet slots named by index, each with a pet "팻").
    static GameObject Planet()
    {
        var p = Build.Add<Object_Planet>("Object_Planet", null);
        Transform t = p.transform;
        var planetBase = Build.Obj("planetBaseSprite", Build.Obj("baseClipPanel", t, typeof(UIPanel)).transform, typeof(UISprite), typeof(UIEventTrigger));
        Build.Set(p, "baseClipPanel", planetBase.transform.parent.GetComponent<UIPanel>());
        Build.Set(p, "planetBaseSprite", planetBase.GetComponent<UISprite>());
        Build.Set(p, "planetBaseEvent", planetBase.GetComponent<UIEventTrigger>());
        var grow = Build.Obj("planetGrowSprite", Build.Obj("plantClipPanel", t, typeof(UIPanel)).transform, typeof(UISprite));
        Build.Set(p, "plantClipPanel", grow.transform.parent.GetComponent<UIPanel>());
        Build.Set(p, "planetGrowSprite", grow.GetComponent<UISprite>());
        var tree = Build.Add<SkeletonAnimation>("treeSpine", Build.Obj("Tree", t).transform);
        Build.Obj("Top", tree.transform);
        Build.Set(p, "treeSpine", tree);
        var gainPet = Build.Obj("gainPetObj", t, typeof(UISprite));
        Build.Tween<TweenScale>(gainPet).from = Vector3.zero;
        Build.Set(p, "gainPetObj", gainPet);
        Build.Set(p, "butterflyPrefab", Resources.Load<GameObject>("Inspector/Butterfly"));
        Build.Set(p, "plannetFog", Resources.Load<GameObject>("Inspector/PlanetFog"));
        p.m_Layer_Pet = Build.Obj("m_Layer_Pet", t);
        // The growth share: a box with its label inside.
        var box = Build.Obj("progressBox", t);
        Build.Set(p, "progressBox", box);
        Build.Set(p, "progressText", Build.Label("progressText", box.transform));
        // The signs the centred planet shows: coming soon, or locked until it is opened.
        p.m_Layer_ComingSoon = Build.Label("ComingSoon", t, "Coming soon").gameObject;
        p.m_Layer_LockObjects = Build.Label("Locked", t, "Locked").gameObject;
        var slots = new List<PlanetPetSlot>();
        for (int i = 0; i < 2; i++)
        {
            var slot = Build.Obj(i.ToString(), p.m_Layer_Pet.transform, typeof(PlanetPetSlot), typeof(BoxCollider), typeof(UIEventTrigger));
            slot.transform.localPosition = new Vector3(i == 0 ? -150f : 150f, 150f);
            slot.GetComponent<PlanetPetSlot>().isLeft = i == 0;
            Build.Obj("팻", slot.transform, typeof(SkeletonAnimation), typeof(TweenScale)).GetComponent<TweenScale>().enabled = false;
            slots.Add(slot.GetComponent<PlanetPetSlot>());
        }
        Build.Set(p, "petSlotList", slots);
        return p.gameObject;
    }

    // A butterfly: child 0 flies and flips (TweenPosition, TweenScale), its child 0 flutters (TweenPosition).
    static GameObject Butterfly()
    {
        var go = Build.Obj("Butterfly", null);
        var fly = Build.Obj("Fly", go.transform, typeof(UISprite), typeof(TweenPosition), typeof(TweenScale));
        Build.Obj("Wing", fly.transform, typeof(TweenPosition));
        return go;
    }

    static GameObject FlyingHeart()
    {
        var go = Build.Obj("Object_FlyingHeart", null, typeof(UISprite), typeof(Object_FlyingHeart));
        Build.Obj("Effect", go.transform, typeof(UISprite)).SetActive(false);
        return go;
    }

    static GameObject GameStartAni()
    {
        var s = Build.Add<ScriptCloseLoading>("Object_GameStartAni", null);
        s.background = new List<UISprite> { Build.Add<UISprite>("background", s.transform) };
        return s.gameObject;
    }
}
