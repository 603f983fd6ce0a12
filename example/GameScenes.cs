/*
 * Builds the game scene and the map tool's scene as hierarchies of named objects, wiring each
 * script's fields to the children, prefabs and resources it reads. Register hands both builders to
 * Player by scene name. BuildGame makes the effect pools first, then the manager, engine, HUD,
 * popups, result, grow and tutorial screens, passing objects between helpers (the tween, item
 * colliders, label fields on Trans_Manager) where one screen's script needs another's parts. Board
 * reads the live engine back out as text rows, and BuildMapTool makes the editor's cell and line
 * prefabs, palette, inputs and command buttons.
 */
using System;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using Object = UnityEngine.Object;

// The game scene (board, HUD, popups, result and grow screens, tutorial) and the map tool's scene, built with the
// components, named children and references the scripts look up. Buttons are named after the method they call.
// The game loads no prefab of its own through Resources.Load: Object_Bottle and PopupShopLite are the lobby's.
static class GameScenes
{
    public static void Register()
    {
        Player.RegisterScene("GameScene", BuildGame);
        Player.RegisterScene("MapToolScene", BuildMapTool);
    }

    /// <summary>
    /// Thin forwards to Build so the builders below read shorter; every object made without a
    /// parent still lands in Build.Roots.
    /// </summary>
    static GameObject Obj(string name, Transform parent, params Type[] c) => Build.Obj(name, parent, c);
    static T Add<T>(string name, Transform parent) where T : Component => Build.Add<T>(name, parent);
    /// <summary>
    /// Deactivates either a component's GameObject or a GameObject itself and returns the same
    /// object, so a builder can hide a thing and keep its typed reference in one expression.
    /// </summary>
    static T Off<T>(T o) where T : Object { ((o as Component)?.gameObject ?? o as GameObject).SetActive(false); return o; }
    static UILabel Text(string name, Transform parent) => Build.Label(name, parent);
    /// <summary>
    /// Group 0, not Build's default 1 (which Build reserves to stay out of a popup's UIPlayTween),
    /// so a UIPlayTween on the same object can play these tweens.
    /// </summary>
    static T Tween<T>(GameObject go) where T : UITweener => Build.Tween<T>(go, 0);

    // A button named after the method it calls on target, with the method's arguments.
    static UIButton Button(MonoBehaviour target, string method, Transform parent, params Object[] args)
    {
        // The GameObject is named after the method, so a button can be found in the hierarchy by
        // the method it calls.
        UIButton b = Build.Button(method, parent, target, method).GetComponent<UIButton>();
        // Arguments fill the delegate's parameters by position, so args must not outnumber the
        // method's parameters; a popup passed here is what Disable_POPUP receives.
        for (int i = 0; i < args.Length; i++) b.onClick[0].parameters[i].obj = args[i];
        return b;
    }

    // An inspector prefab (a template that is never active) made once, under "Inspector/<name>".
    static GameObject Prefab(string name, Action<GameObject> fill, params Type[] c)
    {
        // The factory is registered under the same path that the next line loads, so the two
        // strings must stay equal; fill runs after the components exist and can read them with
        // GetComponent.
        Player.RegisterPrefab("Inspector/" + name, () => { GameObject go = Obj(name, null, c); fill?.Invoke(go); return go; });
        return Resources.Load<GameObject>("Inspector/" + name);
    }

    // NGUI's UIRoot scaled so that one unit is a screen pixel: the orthographic camera sees the screen 2 units high.
    static Transform UIRoot(out Camera cam)
    {
        Transform root = Build.UiRoot();
        // Example: on a 1280-pixel-high screen the scale is 2/1280 = 0.0015625, so a
        // 1280-unit-high widget fills the camera's 2-unit view and one unit is one pixel.
        root.localScale = Vector3.one * (2f / Screen.height);
        cam = root.Find("Camera").GetComponent<Camera>();
        return root;
    }

    static UIProgressBar Bar(string name, Transform parent)
    {
        GameObject go = Obj(name, parent, typeof(UISprite), typeof(UIPlayTween));
        // A 500×30 track; the thumb child below is what UIProgressBar moves along it.
        go.GetComponent<UISprite>().width = 500; go.GetComponent<UISprite>().height = 30;
        // The scale tween sits beside a UIPlayTween on the bar's object, so playing that
        // UIPlayTween pulses the bar.
        Tween<TweenScale>(go);
        UIProgressBar bar = go.AddComponent<UIProgressBar>();
        bar.thumb = Add<UISprite>("Thumb", go.transform).transform;
        return bar;
    }

    // ------------------------------------------------------------------------------------------ GameScene

    static void BuildGame()
    {
        Transform root = UIRoot(out Camera cam);
        GameObject m3go = Obj("Match3_Manager", root);
        // Match3_Manager's fields are filled from these pools at the loop further down, once the
        // manager exists.
        Pool_Manager[] pools = Pools(Obj("Pools", m3go.transform).transform);   // made first so they Start first
        Match3_Manager m3 = m3go.AddComponent<Match3_Manager>();
        Trans_Manager tr = Add<Trans_Manager>("Trans_Manager", root);

        UIPanel enginePanel = Add<UIPanel>("Panel_Engine", m3go.transform);
        // Puts the board 250 pixels below the UI root's centre.
        enginePanel.transform.localPosition = new Vector3(0, -250);
        MatchPuzzle_engine eng = Engine(enginePanel.transform, cam, out Transform items);
        m3.m_engine = eng;
        m3.m_Layer_Product = Obj("Layer_Product", eng.transform).transform;
        m3.m_Layer_Effect = Obj("Layer_Effect", eng.transform).transform;
        // Each pool's name must match a public Match3_Manager field "m_" + name; GetField returns
        // null for any other name and SetValue then throws, so renaming a pool in Pools means
        // renaming the field too.
        foreach (Pool_Manager pool in pools) typeof(Match3_Manager).GetField("m_" + pool.name).SetValue(m3, pool);
        m3.m_MissleSpeed = 3f;
        m3.m_list_texture = new List<Texture>();
        // Loads jam_1 to jam_8 into indices 0 to 7 of the texture list.
        for (int i = 1; i <= 8; i++) m3.m_list_texture.Add(Resources.Load<Texture>("Texture/jam_" + i));
        m3.m_star_texture = Resources.Load<Texture>("Texture/jam_star");
        // Debris templates indexed by Effect_particle.PARTICLE_KIND; active, as GetComponentsInChildren needs.
        Transform debris = Obj("Particle_List", m3go.transform).transform;
        m3.m_List_Particle = new List<Transform>();
        // Enum.GetNames orders names by their values, so a list index equals the kind's value as
        // long as the values run 0, 1, 2 without gaps.
        foreach (string kind in Enum.GetNames(typeof(Effect_particle.PARTICLE_KIND)))
        {
            Transform t = Obj(kind, debris).transform;
            // Three pieces per kind at (-20, 0), (0, 10) and (20, 20).
            for (int i = 0; i < 3; i++) Add<UISprite>("Piece", t).transform.localPosition = new Vector3(i * 20 - 20, i * 10);
            m3.m_List_Particle.Add(t);
        }

        // HUD
        Transform ui = Obj("Panel_UI", m3go.transform, typeof(UIPanel)).transform;
        m3.m_Panel_UI = ui;
        m3.m_Frame_Red = Tween<TweenAlpha>(Obj("Frame_Red", ui, typeof(UISprite)));
        // PingPong makes the red frame pulse back and forth once played instead of fading just
        // once.
        m3.m_Frame_Red.style = UITweener.Style.PingPong;
        m3.m_Frame_Dark = Tween<TweenAlpha>(Obj("Frame_Dark", ui, typeof(UISprite)));
        // Ready and Start labels sit under one hidden Animator, so showing that object shows both.
        m3.m_Font_ReadyStart = Off(Add<Animator>("Font_ReadyStart", ui));
        tr.m_Ready = Text("Ready", m3.m_Font_ReadyStart.transform);
        tr.m_Start = Text("Start", m3.m_Font_ReadyStart.transform);
        m3.m_Font_Result = Off(Obj("Font_Result", ui)).transform;
        tr.m_Clear = Off(Text("Clear", m3.m_Font_Result));
        tr.m_Fail = Off(Text("Fail", m3.m_Font_Result));
        // Clear_Effect is not kept in any field; it only has to exist, hidden, under Font_Result.
        Off(Obj("Clear_Effect", m3.m_Font_Result));
        m3.m_Label_NoMoreMoves = Off(Obj("Label_NoMoreMoves", ui, typeof(Animation)));
        tr.m_NoMoreMoves = Text("Label", m3.m_Label_NoMoreMoves.transform);
        tr.m_NoMoreMoves2 = Text("Label2", m3.m_Label_NoMoreMoves.transform);
        m3.m_Request = Off(Obj("Request", ui, typeof(Animation)));
        m3.m_Request_Sprite = Add<UISprite>("Sprite", m3.m_Request.transform);
        m3.m_Request_Anchor = Obj("Anchor", m3.m_Request.transform).transform;
        m3.m_Request_Label = Text("Label_Request", m3.m_Request_Anchor);
        m3.m_Request_Complete = Off(Obj("Request_Complete", ui, typeof(Animation)));
        m3.m_Request_Complete_Label = Text("Label_Score", m3.m_Request_Complete.transform);
        // The moves counter pairs a UIPlayTween with its own scale tween, like the progress bars
        // made by Bar.
        GameObject moves = Obj("SwichCount", ui, typeof(UISprite), typeof(UIPlayTween));
        Tween<TweenScale>(moves);
        m3.m_Label_SwichCount = Text("Label_SwichCount", moves.transform);
        m3.m_ProgressBar_Score = Bar("ProgressBar_Score", ui);
        // The score bar starts empty.
        m3.m_ProgressBar_Score.value = 0f;
        m3.m_Score_Effect = Tween<TweenScale>(Obj("Score_Effect", m3.m_ProgressBar_Score.transform, typeof(UISprite)));
        m3.m_Label_GoalScore = Text("Label_GoalScore", ui);
        m3.m_Label_NowScore = Text("Label_NowScore", ui);
        m3.m_Sprite_Star_Count = Obj("Star_Count", ui, typeof(UISprite), typeof(Animation)).transform;
        m3.m_Label_Star_Count = Text("Label_Star_Count", m3.m_Sprite_Star_Count);
        // The pause button is the only HUD button; its method name doubles as its object name.
        m3.m_Button_Pause = Button(m3, "OnClicked_Pause_POPUP", ui).gameObject;
        m3.m_Object_Planet = Planet(ui);
        // The item colliders come back out so the tutorial built at the end can point at them.
        Items(ui, enginePanel, items, out BoxCollider mixCollider, out BoxCollider hammerCollider);
        Control(ui, m3, eng);

        // Popups: the panel STM's popups open under, and the game's own popups
        Transform popups = Obj("Panel_POPUP", m3go.transform, typeof(UIPanel)).transform;
        // Depth 50 draws the popup panel above the HUD and board panels, which keep their default
        // depth.
        popups.GetComponent<UIPanel>().depth = 50;
        m3.m_Panel_POPUP = popups;
        m3.m_POPUP_Fail = FailPopup(popups, m3, tr);
        m3.m_POPUP_Pause = Off(Obj("Popup_Pause", popups, typeof(UIPanel), typeof(UIPlayTween)));
        Tween<TweenScale>(m3.m_POPUP_Pause);
        tr.m_Pause_Title = Text("Title", m3.m_POPUP_Pause.transform);
        // Continue passes the pause popup itself to Disable_POPUP, so the same method closes
        // whichever popup's object it is given.
        tr.m_Pause_Continue = Text("Label", Button(m3, "Disable_POPUP", m3.m_POPUP_Pause.transform, m3.m_POPUP_Pause).transform);
        tr.m_Pause_Exit = Text("Label", Button(m3, "Button_Puase_Exit_Clicked", m3.m_POPUP_Pause.transform).transform);
        m3.m_POPUP_Pause_Out = Off(Obj("Popup_Pause_Out", popups, typeof(UIPanel), typeof(UIPlayTween)));
        Tween<TweenScale>(m3.m_POPUP_Pause_Out);
        tr.m_Pause_Out_Title = Text("Title", m3.m_POPUP_Pause_Out.transform);
        tr.m_Pause_Out_Main = Text("Main", m3.m_POPUP_Pause_Out.transform);
        // Cancel on the exit-confirm popup calls the same Disable_POPUP, but with Popup_Pause_Out
        // as its argument.
        tr.m_Pause_Out_Cancel = Text("Label", Button(m3, "Disable_POPUP", m3.m_POPUP_Pause_Out.transform, m3.m_POPUP_Pause_Out).transform);
        tr.m_Pause_Out_Ok = Text("Label", Button(m3, "Button_Pause_OK_Clicked", m3.m_POPUP_Pause_Out.transform).transform);
        // The guide: child(1).child(1) animates; the engine waits for the popup to be destroyed, which its OK button does.
        GameObject guide = m3.m_POPUP_Guide = Off(Obj("Popup_Guide", popups, typeof(UIPanel)));
        tr.m_Guide_Title = Text("Title", guide.transform);
        Transform body = Obj("Body", guide.transform).transform;
        Obj("Frame", body, typeof(UISprite));
        // Body is the guide's child 1 and Animation is Body's child 1, the path the engine
        // follows; adding or reordering children ahead of them shifts those indices.
        Obj("Animation", body, typeof(UISprite), typeof(UISpriteAnimation));
        UIButton ok = Add<UIButton>("OK", guide.transform);
        // The lambda captures the guide object, so OK destroys the whole popup rather than hiding
        // it, which ends the engine's wait.
        ok.onClick.Add(new EventDelegate(() => Object.Destroy(guide)));
        tr.m_Guide_Ok = Text("Label", ok.transform);

        // These screens are built after the popups; each receives the Trans_Manager so its label
        // fields are filled as the labels are made.
        Result(root, tr);
        Grow(root, tr);
        Tutorial(root, tr, mixCollider, hammerCollider);
        Obj("MapData_Manager", root, typeof(MapData_Manager));
        Obj("CheckHeartFree", root, typeof(CheckHeartFree));
    }

    // The engine with the layers and templates Map_Init finds by name, and its Inspector values.
    static MatchPuzzle_engine Engine(Transform parent, Camera cam, out Transform items)
    {
        // Fixed Inspector values: an 8×8 square board with 85-pixel cells, swipe control, the new
        // generator, gravity 10, a minimum of 3 for a swipe match, and swipe cancelling on.
        MatchPuzzle_engine eng = Add<MatchPuzzle_engine>("MatchPuzzle_engine", parent);
        eng.m_mainCam = cam;
        eng.m_tile_type = MatchPuzzle_engine.MAP_TYPE.SQUARE;
        // Board() depends on this 8×8 size through its fixed arrays and loops.
        eng.m_tile_W = eng.m_tile_H = 8;
        eng.m_tile_Gap = 85;
        eng.m_control_type = MatchPuzzle_engine.CONTROL_TYPE.SWIPE;
        eng.m_isNewGen = true;
        eng.m_gravity = 10;
        eng.m_SR_SWIPE_Boom_Minimum = 3;
        eng.m_SR_SWIPE_Canceler = true;
        // Layer_Item is made separately because the item hammer and its effects are placed inside
        // it.
        foreach (string layer in new[] { "Layer_Tile", "Layer_Block", "Layer_Ui" }) Obj(layer, eng.transform);
        items = Obj("Layer_Item", eng.transform).transform;
        // The template group is hidden, so the templates under it never show or run Update
        // themselves.
        Transform group = Off(Obj("Group_Instance", eng.transform)).transform;
        // Each shape child holds a tile template under the same name; the names here are used as
        // they stand and must match what the engine looks up.
        foreach (string shape in new[] { "SQUARE", "HEXA" })   // a tile template per map shape (the debug panel switches)
            Obj("Ani_타일", Obj(shape, group).transform, typeof(MatchPuzzle_tile), typeof(CircleCollider2D));
        Piece<MatchPuzzle_block>("OBJ_블럭", group);
        Piece<MatchPuzzle_boom>("OBJ_폭탄", group);
        Piece<MatchPuzzle_obstruct>("OBJ_방해", group);
        Obj("OBJ_상단", group, typeof(MatchPuzzle_top));
        Obj("OBJ_최상단", group, typeof(MatchPuzzle_root));
        Obj("OBJ_라인", group, typeof(MatchPuzzle_line));
        return eng;
    }

    // A piece whose sprite child plays the legacy clips and carries the collider probes and picking hit.
    static void Piece<T>(string name, Transform group) where T : MatchPuzzle_block
    {
        // Each piece template has a sprite child with a legacy Animation and a circle collider.
        T piece = Add<T>(name, group);
        piece.m_Sprite = Add<UISprite>("Sprite", piece.transform);
        piece.m_Sprite.gameObject.AddComponent<Animation>();
        // Radius 85 × 0.45 = 38.25, a little under half the 85-pixel cell gap, so neighbouring
        // cells' colliders do not touch.
        piece.m_Sprite.gameObject.AddComponent<CircleCollider2D>().radius = 85 * 0.45f;
    }

    // The 13 effect pools, named after Match3_Manager's fields, with the prefabs each needs.
    static Pool_Manager[] Pools(Transform parent)
    {
        // A bare effect prefab with only the given components and nothing filled in.
        GameObject Fx(string name, params Type[] c) => Prefab(name, null, c);
        GameObject Line(string name, params Type[] c) => Prefab(name, go =>
        {
            Effect_L_LINE line = go.GetComponent<Effect_L_LINE>();
            line.m_ImageScale = 1f;
            // Both line effects get a scale of 1 and a two-entry sprite list.
            line.m_list_sprite = new[] { new Sprite(), new Sprite() };
        }, c);
        GameObject debris = Prefab("Effect_Particle", go =>
        {
            var pieces = new List<Transform>();
            // Four hidden debris pieces per Effect_Particle, handed to the script as its list.
            for (int i = 0; i < 4; i++) pieces.Add(Off(Add<UISprite>("Piece" + i, go.transform)).transform);
            go.GetComponent<Effect_particle>().m_List_Particle = pieces;
        }, typeof(Effect_particle));
        // Each pair is a pool name and its prefab; Effect_Particle reuses the debris prefab made
        // above.
        var prefabs = new (string, GameObject)[]
        {
            ("Effect_Boom", Fx("Effect_Boom")), ("Effect_Charging", Fx("Effect_Charging")),
            ("Effect_JamParticle", Fx("Effect_JamParticle", typeof(MeshRenderer))), ("Effect_LINE", Line("Effect_LINE", typeof(Effect_L_LINE))),
            ("Effect_Bomb", Fx("Effect_Bomb", typeof(ParticleSystem), typeof(Effect_AutoDestruct))), ("Effect_Target", Fx("Effect_Target")),
            ("Effect_L_LINE", Line("Effect_L_LINE", typeof(Effect_L_LINE), typeof(SpriteRenderer))), ("Effect_Particle", debris),
            ("Effect_Star", Fx("Effect_Star", typeof(ParticleSystem))), ("Effect_Sparkle", Fx("Effect_Sparkle", typeof(ParticleSystem))),
            ("Effect_Leap", Fx("Effect_Leap", typeof(ParticleSystem))), ("Effect_Trail", Fx("Effect_Trail")),
            ("Effect_PickupStar", Fx("Effect_PickupStar", typeof(ParticleSystem), typeof(Effect_AutoDestruct))),
        };
        // Every pool gets its template and a size of 5; their order here is the order in which
        // they are made under Pools.
        return Array.ConvertAll(prefabs, p =>
        {
            Pool_Manager pool = Add<Pool_Manager>(p.Item1, parent);
            pool.m_prefab = p.Item2;
            pool.m_poolSize = 5;
            return pool;
        });
    }

    // The planet above the board: clip panels whose first child is the sprite, spines, the tree under its scaler.
    static Object_InGamePlanet Planet(Transform parent)
    {
        // The UIPlayTween on the planet's own object lets Match3_Manager play the planet's tweens
        // through it.
        Object_InGamePlanet p = Add<Object_InGamePlanet>("Planet", parent);
        p.gameObject.AddComponent<UIPlayTween>();
        UIPanel baseClip = Add<UIPanel>("Base_Clip", p.transform), plantClip = Add<UIPanel>("Plant_Clip", p.transform);
        // Build.Set writes non-public fields by name; a renamed field makes GetField return null
        // and the call throw, so these strings must track Object_InGamePlanet's field names.
        Build.Set(p, "baseClipPanel", baseClip);
        Build.Set(p, "plantClipPanel", plantClip);
        Build.Set(p, "planetBaseSprite", Obj("Planet_Base", baseClip.transform, typeof(UISprite), typeof(TweenScale)).GetComponent<UISprite>());
        Build.Set(p, "planetGrowSprite", Obj("Planet_Grow", plantClip.transform, typeof(UISprite), typeof(TweenScale)).GetComponent<UISprite>());
        foreach (string spine in new[] { "humanSpine", "animalSpine" })
        {
            SkeletonAnimation s = Add<SkeletonAnimation>(spine, p.transform);
            // Loads, for example, SpineSkeleton/Character/humanSpine_SkeletonData for the human
            // spine; the child name, the asset name and the field name are all the same string.
            s.skeletonDataAsset = Resources.Load<SkeletonDataAsset>("SpineSkeleton/Character/" + spine + "_SkeletonData");
            Build.Set(p, spine, s);
        }
        // The tree spine sits under its own scaler, so the scaler can be resized apart from the
        // spine's own transform.
        SkeletonAnimation tree = Add<SkeletonAnimation>("Tree", Obj("Tree_Scale", p.transform).transform);
        Obj("Tree_Top", tree.transform);
        Build.Set(p, "treeSpine", tree);
        Transform pets = Obj("Layer_Pet", p.transform).transform;
        var petList = new List<SkeletonAnimation>();
        // Three hidden pet spines, collected into the private list in child order.
        for (int i = 0; i < 3; i++) petList.Add(Off(Add<SkeletonAnimation>("Pet" + i, pets)));
        p.m_Layer_Pet = pets.gameObject;
        Build.Set(p, "m_PetList", petList);
        // Pet slots start as an empty list.
        Build.Set(p, "petSlotList", new List<PlanetPetSlot>());
        GameObject gain = Off(Obj("GainPet", p.transform, typeof(TweenScale)));
        Build.Set(p, "gainPetObj", gain);
        Build.Set(p, "helpmeLabel", Text("HelpMe", gain.transform));
        p.m_HelpObj = Off(Obj("HelpObj", p.transform, typeof(TweenScale)));
        // The box is a child of the progress layer, so hiding the layer also hides the ring and
        // text.
        GameObject progress = Obj("Layer_Progress", p.transform), box = Obj("ProgressBox", progress.transform);
        p.m_Layer_Progress = progress;
        Build.Set(p, "progressBox", box);
        Build.Set(p, "progressRing", Add<UISprite>("Ring", box.transform));
        Build.Set(p, "progressText", Text("Progress", box.transform));
        // butterflyPrefab and Object_FlyingHeart are loaded from Inspector paths that this file
        // does not register.
        Build.Set(p, "butterflyPrefab", Resources.Load<GameObject>("Inspector/Butterfly"));
        Build.Set(p, "allClearObj", Off(Obj("AllClear", p.transform)));
        return p;
    }

    // Item buttons (their BoxColliders are the tutorial's), the backdrop tween, and the hammer in the engine's frame.
    static void Items(Transform ui, UIPanel enginePanel, Transform items, out BoxCollider mix, out BoxCollider hammer)
    {
        // The item manager needs the engine panel as well as its own buttons.
        Item_Manager im = Add<Item_Manager>("Item_Manager", ui);
        im.m_Panel_engine = enginePanel;
        UIButton b = Button(im, "Clicked_Item_Mix", im.transform);
        // Each item button gets a BoxCollider that is returned through out, for the tutorial to
        // target.
        mix = b.gameObject.AddComponent<BoxCollider>();
        im.m_Sprite_Mix = b.GetComponent<UISprite>();
        // Each button's count label is named Count and sits under that button.
        im.m_Label_Mix_Count = Text("Count", b.transform);
        b = Button(im, "Clicked_Item_Hammer", im.transform);
        hammer = b.gameObject.AddComponent<BoxCollider>();
        im.m_Sprite_Hammer = b.GetComponent<UISprite>();
        im.m_Label_Hammer_Count = Text("Count", b.transform);
        im.m_Tween_item_back = Tween<TweenAlpha>(Obj("Item_Back", ui, typeof(UISprite)));
        im.m_Effect_Mix = Off(Add<UIPlayTween>("Effect_Mix", im.transform));
        // The hammer spine and its effect texture live in the engine's item layer, so they share
        // the board's position and frame.
        im.m_Hammer = Off(Add<SkeletonAnimation>("Hammer", items));
        im.m_Hammer.skeletonDataAsset = Resources.Load<SkeletonDataAsset>("SpineSkeleton/Item/hammer_SkeletonData");
        // The hammer plays the clip named "animation" from its skeleton data.
        im.m_Hammer.AnimationName = "animation";
        im.m_Texture_Hammer_Effect = Off(Add<UITexture>("Hammer_Effect", items)).transform;
        im.m_Effect_Explosion = Add<ParticleSystem>("Explosion", items);
    }

    // The debug control panel (control mode, map shape, colour count and its label) and the two cheats.
    static void Control(Transform parent, Match3_Manager m3, MatchPuzzle_engine eng)
    {
        Match_Control mc = Add<Match_Control>("Match_Control", parent);
        mc.m_engine = eng;
        // The colour count label starts at "0" until the control panel sets it.
        mc.m_colors = Build.Label("Colors", mc.transform, "0");
        // One button per control mode, map shape and colour step, each named after the method it
        // calls on Match_Control.
        foreach (string m in new[] { "Set_Control_SWIPE", "Set_Control_SWIPE_BLAST", "Set_Control_BLAST", "Set_Control_DRAG",
                                     "Set_Map_SQUARE", "Set_Map_HEXA", "Set_Color_UP", "Set_Color_DOWN" })
            Button(mc, m, mc.transform);
        // The two cheats call Match3_Manager, although their buttons sit under the control panel.
        Button(m3, "CheatClear", mc.transform);
        Button(m3, "CheatFail", mc.transform);
    }

    // Fail popup: title, continue by ad (hidden from the second failure), retry, exit; hearts shown while open.
    static GameObject FailPopup(Transform popups, Match3_Manager m3, Trans_Manager tr)
    {
        GameObject go = Off(Obj("Popup_Fail", popups, typeof(UIPanel), typeof(UISprite)));
        ScriptPopupFail fail = go.AddComponent<ScriptPopupFail>();
        tr.m_Fail_Title = Text("Title", go.transform);
        // The continue button calls Match3_Manager, while retry below calls the popup's own
        // script; the exit button also goes to Match3_Manager.
        tr.m_Fail_Continue = Text("Label", Button(m3, "Button_AD_Clicked", go.transform).transform);
        UIButton retry = Button(fail, "Button_Retry_Clicked", go.transform);
        tr.m_Fail_Retry = Text("Label", retry.transform);
        Add<UISprite>("Heart", retry.transform);
        tr.m_Fail_Exit = Text("Label", Button(m3, "Button_Exit_Clicked", go.transform).transform);
        // The retry button's transform is what the popup script holds as its next button.
        fail.m_Button_Next = retry.transform;
        // HeartInfo carries a UIPlayTween, a HeartCounter and a position tween; the script keeps
        // the UIPlayTween to play the heart display.
        GameObject hearts = Obj("HeartInfo", go.transform, typeof(UIPlayTween), typeof(HeartCounter));
        Tween<TweenPosition>(hearts);
        fail.m_HeartInfo = hearts.GetComponent<UIPlayTween>();
        fail.m_Heart_Icon = Add<UISprite>("Heart_Icon", hearts.transform).transform;
        fail.m_Object_FlyingHeart_Prefab = Resources.Load<GameObject>("Inspector/Object_FlyingHeart");
        return go;
    }

    // Result panel: score rows (each label under its own row), total, the bottom line, next and ad buttons.
    static void Result(Transform root, Trans_Manager tr)
    {
        // The result screen starts hidden, with its own panel and an alpha tween on the same
        // object.
        Result_Manager rm = Off(Add<Result_Manager>("Result_Manager", root));
        Tween<TweenAlpha>(rm.gameObject);
        rm.gameObject.AddComponent<UIPanel>();
        rm.m_Texture_BG = Add<UITexture>("BG", rm.transform);
        // A 720×1280 background.
        rm.m_Texture_BG.width = 720; rm.m_Texture_BG.height = 1280;
        // Each row is an object with Title and Value labels; the title goes out to a Trans_Manager
        // field and the value label is returned for Result_Manager.
        UILabel Row(string name, int y, out UILabel title)
        {
            Transform row = Obj(name, rm.transform).transform;
            row.localPosition = new Vector3(0, y);
            title = Text("Title", row);
            return Text("Value", row);
        }
        // Rows stand at y = 200, 135, 70 and 5, 65 pixels apart.
        rm.m_Label_stage_clear = Row("Row_Stage", 200, out tr.m_Stage_Clear);
        rm.m_Label_game_bonus = Row("Row_Game", 135, out tr.m_Game_Bonus);
        rm.m_Label_pet_bonus = Row("Row_Pet", 70, out tr.m_Pet_Bonus);
        rm.m_Label_ad_bonus = Row("Row_Ad", 5, out tr.m_Ad_Bonus);
        // The value label's parent is the Row_Ad object, so this hides the whole ad row, title
        // included.
        Off(rm.m_Label_ad_bonus.transform.parent.gameObject);
        rm.m_Label_total = Text("Total", rm.transform);
        rm.m_Bottom_Line = Obj("Bottom_Line", rm.transform).transform;
        // The bottom line's tween ends at y = 135, the height of the game bonus row.
        Tween<TweenPosition>(rm.m_Bottom_Line.gameObject).to = new Vector3(0, 135);
        TweenPosition slide = Tween<TweenPosition>(Obj("Board", rm.transform));
        // The board starts 1280 pixels down, the background's full height, and is the only tweener
        // in the result's list.
        slide.from = new Vector3(0, -1280);
        rm.m_List_Tweener = new[] { slide };
        // Next and AD buttons both start hidden.
        rm.m_Next_Button = Off(Button(rm, "Next_Clicked", rm.transform).gameObject);
        tr.m_Result_Next = Text("Label", rm.m_Next_Button.transform);
        rm.m_AD_Button = Off(Button(rm, "AD_Clicked", rm.transform).gameObject);
    }

    // Grow screen: the planet's new parent, the plant spine, exp bar, stars (one template), lobby/next buttons, effects.
    static void Grow(Transform root, Trans_Manager tr)
    {
        // The grow screen starts hidden, with an AnimatedAlpha and its own panel on the same
        // object.
        Grow_Manager gm = Off(Add<Grow_Manager>("Grow_Manager", root));
        gm.gameObject.AddComponent<AnimatedAlpha>();
        gm.gameObject.AddComponent<UIPanel>();
        gm.m_Panel_Planet = Obj("Panel_Planet", gm.transform, typeof(UIPanel)).transform;
        gm.m_Plant = Add<SkeletonAnimation>("Plant", Obj("Plant_Root", gm.transform).transform);
        // A MeshRenderer is added on the plant spine's object, and Plant_Top is placed under the
        // spine.
        gm.m_Plant.gameObject.AddComponent<MeshRenderer>();
        gm.m_Plant.skeletonDataAsset = Resources.Load<SkeletonDataAsset>("SpineSkeleton/Plants/plant_SkeletonData");
        Obj("Plant_Top", gm.m_Plant.transform);
        gm.m_Progressbar = Bar("Progressbar", gm.transform);
        // Only one star is made; it is the single entry in the star list, with a hidden Got child.
        UISprite star = Add<UISprite>("Star", Obj("Stars", gm.transform).transform);
        Off(Obj("Got", star.transform, typeof(UISprite)));
        gm.m_list_star = new List<UISprite> { star };
        // Button_Next is a hidden container holding both the lobby and next buttons, so one switch
        // shows or hides the pair.
        gm.m_Button_Next = Off(Obj("Button_Next", gm.transform));
        tr.m_Grow_Exit = Text("Label", Button(gm, "GOTO_Lobby", gm.m_Button_Next.transform).transform);
        tr.m_Grow_Next = Text("Label", Button(gm, "GOTO_GAME", gm.m_Button_Next.transform).transform);
        gm.m_Label_Cong = Off(Obj("Label_Cong", gm.transform));
        tr.m_Grow_Cong = Text("Cong", gm.m_Label_Cong.transform);
        tr.m_Grow_Cong2 = Text("Cong2", gm.m_Label_Cong.transform);
        tr.m_Complete = Text("Complete", gm.transform);
        gm.m_Effect_light = Off(Add<Animator>("Effect_light", gm.transform));
        gm.m_Effect_leaf = Off(Obj("Effect_leaf", gm.transform, typeof(ParticleSystem)));
        // Four hidden fire effects, Fire0 to Fire3, each with a sprite and sprite animation.
        gm.m_Effect_Fire = new GameObject[4];
        for (int i = 0; i < 4; i++) gm.m_Effect_Fire[i] = Off(Obj("Fire" + i, gm.transform, typeof(UISprite), typeof(UISpriteAnimation)));
        // The planet-clean popup is an Inspector prefab: a panel with a frame and a body holding a
        // spine child, whose name is used as it stands.
        gm.m_POPUP_PlanetClean = Prefab("POPUP_PlanetClean", go =>
        {
            Obj("Frame", go.transform, typeof(UISprite));
            Obj("동물", Obj("Body", go.transform).transform, typeof(SkeletonAnimation), typeof(MeshRenderer));
        }, typeof(UIPanel));
        gm.Stencil_Material = Resources.Load<Material>("Materials/Stencil");
        gm.m_Pet_Slot_Spine_Fill_Shader = Resources.Load<Shader>("Shaders/Spine-Fill");
    }

    // Tutorial: finger, text bubble, the four mask sprites, the skip button (gone with the manager off planet 0).
    static void Tutorial(Transform root, Trans_Manager tr, BoxCollider mix, BoxCollider hammer)
    {
        Tutorial_Manager tm = Add<Tutorial_Manager>("Tutorial_Manager", root);
        // Finger and text bubble start hidden; the four mask sprites stay visible.
        tm.m_FingerSprite = Off(Add<UISprite>("Finger", tm.transform));
        tm.m_TextBubble = Off(Obj("TextBubble", tm.transform, typeof(UISprite)));
        tm.m_TextBubble_arrow = Obj("Arrow", tm.m_TextBubble.transform, typeof(UISprite)).transform;
        tm.m_TextBubble_Text = Text("Text", tm.m_TextBubble.transform);
        tm.m_Sprite_up = Add<UISprite>("Mask_up", tm.transform).transform;
        tm.m_Sprite_down = Add<UISprite>("Mask_down", tm.transform).transform;
        tm.m_Sprite_right = Add<UISprite>("Mask_right", tm.transform).transform;
        tm.m_Sprite_left = Add<UISprite>("Mask_left", tm.transform).transform;
        // The item colliders made in Items let the tutorial point at the mix and hammer buttons.
        tm.m_Collider_item_MIX = mix;
        tm.m_Collider_item_HAMMER = hammer;
        tr.m_Tutorial_Skip = Text("Label", Button(tm, "SkipBtnClicked", tm.transform).transform);
    }

    // The board as `screen` prints it: a header (state, moves, score, the tile whose block wobbles as a hint), then a
    // row per board row (y = 0 on top), three characters a cell: the piece (colour 0-5; bombs @ colour, X 3x3, R row,
    // C column; obstructions L/P lock, V vine, S stone, M moss, * star; . empty), its health or top (c/C chain, b/B
    // bubble, by hits left), g for glass; between cells | wood, ! iron; under a row --- wood, === iron.
    public static IEnumerable<string> Board()
    {
        // Finds the manager in the live scene, so Board yields nothing outside the game scene or
        // before the engine has made any tiles.
        Match3_Manager m3 = Object.FindObjectOfType(typeof(Match3_Manager)) as Match3_Manager;
        if (m3 == null || m3.m_engine.m_TILE_LIST.Count == 0) yield break;
        // Tiles are placed by their own x and y, which must lie in 0 to 7 to fit this array.
        var tiles = new MatchPuzzle_tile[8, 8];
        foreach (MatchPuzzle_tile t in m3.m_engine.m_TILE_LIST) tiles[t.x, t.y] = t;
        var rows = new List<string>();
        string hint = "";
        for (int y = 0; y < 8; y++)
        {
            string row = "", under = "";
            for (int x = 0; x < 8; x++)
            {
                MatchPuzzle_tile t = tiles[x, y];
                // A missing tile fills four spaces in both the row and the line beneath it,
                // keeping the columns aligned.
                if (t == null) { row += "    "; under += "    "; continue; }   // a HEXA board (debug panel) leaves gaps
                MatchPuzzle_block b = t.m_block;
                // Bombs index "@XRC" by colour, so colour 2 prints "R ". Obstructions: colour 1
                // prints "L ", any other up to 2 prints "P ", 3 to 6 print V plus health, 7 to 9
                // print S plus health, 10 prints "M ", and anything higher prints "* ".
                string cell = b == null ? ". " : b.m_type == MatchPuzzle_block.BLOCK_TYPE.BLOCK ? b.m_color + " "
                    : b.m_type == MatchPuzzle_block.BLOCK_TYPE.BOOM ? "@XRC"[b.m_color] + " "
                    : b.m_color <= 2 ? (b.m_color == 1 ? "L " : "P ") : b.m_color <= 9 ? (b.m_color <= 6 ? "V" : "S") + b.m_health
                    : b.m_color == 10 ? "M " : "* ";
                // A top replaces the cell's second character: a chain-type top (up to CHAIN_2)
                // with health 2 prints C, a bubble with health 1 prints b; health picks the letter
                // by position, so it must be 1 or 2.
                if (b != null && b.m_top_obj != null)
                    cell = cell[0] + (b.m_top_obj.m_type <= TOP_KIND.CHAIN_2 ? "cC" : "bB")[b.m_top_obj.m_health - 1].ToString();
                // Any tilted block marks the hint; when several are tilted, the last one in
                // top-to-bottom, left-to-right scan order is reported.
                if (b != null && b.transform.localEulerAngles.z != 0) hint = $" hint {x},{y}";
                // Each cell is four characters: two for the piece, g or a space for glass, then
                // the right-hand line mark.
                row += cell + (t.m_root != null ? "g" : " ") + Line(t, 90, " |!", 1);
                under += Line(t, 180, "   ---===", 3) + " ";
            }
            rows.Add(row.TrimEnd());
            // The line under a row is printed only when at least one cell has a line below it.
            if (under.Trim() != "") rows.Add(under.TrimEnd());
        }
        // The header comes first, though the rows are built before it, because the hint is known
        // only after the scan.
        yield return $"board: {m3.m_engine.GetState()} moves {m3.m_SWICH_COUNT} score {m3.GetScore()}{hint}";
        foreach (string row in rows) yield return row;
    }

    /// <summary>
    /// The line type selects a slice of marks: with width 1 and " |!", type 1 gives "|"; with width
    /// 3 and "   ---===", type 2 gives "===". A missing link counts as type 0, the blank slice.
    /// </summary>
    static string Line(MatchPuzzle_tile t, int angle, string marks, int w) =>
        marks.Substring((t.m_Dic_LineLink.TryGetValue(angle, out MatchPuzzle_line l) ? (int)l.m_type : 0) * w, w);

    // ------------------------------------------------------------------------------------------ the map tool

    static void BuildMapTool()
    {
        Transform root = UIRoot(out Camera cam);
        // A cell: block, top and root sprites (the 85-wide block sprite sets the grid); a line: its own sprite.
        GameObject tile = Prefab("TileData", go =>
        {
            // The cell prefab holds root, block and top sprites as children, made in that order.
            TileData t = go.GetComponent<TileData>();
            t.m_sprite_root = Add<UISprite>("Root", go.transform);
            t.m_sprite_block = Add<UISprite>("Block", go.transform);
            t.m_sprite_top = Add<UISprite>("Top", go.transform);
            t.m_sprite_block.width = t.m_sprite_block.height = 85;
        }, typeof(TileData), typeof(BoxCollider));
        // A line prefab is one 85-wide sprite with a BoxCollider for clicks.
        GameObject line = Prefab("LineData", go => go.GetComponent<UISprite>().width = 85, typeof(LineData), typeof(BoxCollider), typeof(UISprite));

        MapTool_Manager mt = Add<MapTool_Manager>("MapTool_Manager", root);
        mt.m_camera = cam;
        mt.m_TileData_Prefab = tile;
        mt.m_LineData_Prefab = line;
        // The chained assignment sets planet, level and pattern info all to "1", while their input
        // fields below start empty.
        mt.m_Info_planet = mt.m_Info_level = mt.m_Info_pattern = "1";
        mt.m_Panel_Map = Obj("Panel_Map", mt.transform).transform;
        mt.m_Panel_Line_vertical = Obj("Panel_Line_vertical", mt.transform).transform;
        mt.m_Panel_Line_horizontal = Obj("Panel_Line_horizontal", mt.transform).transform;
        // The popup starts hidden; its button calls OnPopupButtonClicked.
        mt.m_popup = Off(Obj("Popup", mt.transform));
        mt.m_popup_header = Text("Header", mt.m_popup.transform);
        mt.m_popup_main = Text("Main", mt.m_popup.transform);
        Button(mt, "OnPopupButtonClicked", mt.m_popup.transform);
        mt.m_Cursor = Off(Add<UISprite>("Cursor", mt.transform));

        // The palette: one button a kind, each passing its own sprite.
        Transform palette = Obj("Palette", mt.transform).transform;
        // Each palette button calls OnBlockButtonClicked with its own sprite as the argument, so
        // the clicked sprite tells the tool which kind to paint.
        UISprite Kind(string name, string sprite)
        {
            GameObject go = Build.Button(name, palette, mt, "OnBlockButtonClicked");
            UISprite s = go.GetComponent<UISprite>();
            s.spriteName = sprite;
            go.GetComponent<UIButton>().onClick[0].parameters[0].obj = s;
            return s;
        }
        // Each palette sprite is the first-level sprite of its kind, taken from TileData or
        // LineData.
        mt.m_Button_Normal = Kind("Button_Normal", TileData.GetSpriteName(BLOCK_KIND.NORMAL, 1));
        mt.m_Button_Special = Kind("Button_Special", TileData.GetSpriteName(BLOCK_KIND.SPECIAL, 1));
        mt.m_Button_Close = Kind("Button_Close", TileData.GetSpriteName(BLOCK_KIND.OBSTRUCT, 1));
        mt.m_Button_Top = Kind("Button_Top", TileData.GetSpriteName(TOP_KIND.CHAIN_1));
        mt.m_Button_Root = Kind("Button_Root", TileData.GetSpriteName(ROOT_KIND.GLASS));
        mt.m_Button_Line = Kind("Button_Line", LineData.GetSpriteName(LINE_KIND.WOOD));

        Transform inputs = Obj("Inputs", mt.transform).transform;
        UIInput Field(string name, string value, string submit = null)
        {
            UIInput i = Add<UIInput>(name, inputs);
            i.value = value;
            // The submit target goes into Build.Submit keyed by the input, not onto the input
            // itself; inputs without a method get no entry.
            if (submit != null) Build.Submit[i] = new EventDelegate(mt, submit);
            return i;
        }
        mt.m_Input_planet = Field("Input_planet", "", "OnUIInputChanged");
        mt.m_Input_level = Field("Input_level", "", "OnUIInputChanged");
        mt.m_Input_pattern = Field("Input_pattern", "", "OnUIInputChanged");
        mt.m_Input_rand = Field("Input_rand", "", "OnRandomInputChanged");
        // Obstacle healths start at 1 and their counts at 0.
        mt.m_Input_STONE_health = Field("Input_STONE_health", "1");
        mt.m_Input_CHAIN_health = Field("Input_CHAIN_health", "1");
        mt.m_Input_BUBBLE_health = Field("Input_BUBBLE_health", "1");
        mt.m_Input_STONE_num = Field("Input_STONE_num", "0");
        mt.m_Input_CHAIN_num = Field("Input_CHAIN_num", "0");
        mt.m_Input_BUBBLE_num = Field("Input_BUBBLE_num", "0");

        Transform buttons = Obj("Buttons", mt.transform).transform;
        // One command button per method, each named after it and calling MapTool_Manager with no
        // arguments.
        foreach (string m in new[] { "OnRandomButtonClicked", "OnFillButtonClicked", "OnClearButtonClicked", "OnSaveButtonClicked",
                                     "OnLoadButtonClicked", "OnNextButtonClicked", "OnPreviewButtonClicked", "OnNewButtonClicked",
                                     "OnQuitButtonClicked" })
            Button(mt, m, buttons);
    }
}
