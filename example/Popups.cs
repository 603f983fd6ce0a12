/*
 * Builds in code the popups and lobby objects that scripts load by path, registering one factory
 * per path with Player. Most factories start from Popup<T>, a UIPanel root with the popup's
 * script, then create named children and assign them to the script's fields. Buttons are wired by
 * method name, so a tap calls that method on the script. Closable adds the closing UIPlayTween and
 * a "Close" button before running the per-popup callback, which is why Ok, Exit and PetList can
 * find "Close" by name. Shadow gives most popups a backdrop, and prefabs that other prefabs point
 * at are fetched with Resources.Load by the same path strings registered here.
 */
using System;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

// The prefabs the boot and the lobby load by path (Prefabs/Loading, Prefabs/Ui_Popup/*, Prefabs/Lobby/*) and the
// inspector prefabs the lobby's objects point at ("Inspector/*"), with the parts their scripts look up.
static class Popups
{
    /// <summary>
    /// Registration only maps paths to factories; nothing is built until a path is loaded, so the
    /// order of these lines does not matter to the factories.
    /// </summary>
    public static void Register()
    {
        Player.RegisterPrefab("Prefabs/Loading", Loading);
        Player.RegisterPrefab("Prefabs/Ui_Popup/PopupEyeCatch", EyeCatch);
        // The loading popup is a bare UIPanel with no script and no children.
        Player.RegisterPrefab("Prefabs/Ui_Popup/PopupLoading", () => Build.Obj("PopupLoading", null, typeof(UIPanel)));
        Player.RegisterPrefab("Prefabs/Ui_Popup/FlyItem", () => Build.Obj("FlyItem", null, typeof(UIPanel), typeof(ScriptFlyItem)));
        // The three OK variants share one factory and Ok branches on the name it is given, so each
        // name here must match one of the checks inside Ok exactly.
        Player.RegisterPrefab("Prefabs/Ui_Popup/PopupOk", () => Ok("PopupOk"));
        Player.RegisterPrefab("Prefabs/Lobby/PopupOk_Custom", () => Ok("PopupOk_Custom"));
        Player.RegisterPrefab("Prefabs/Lobby/PopupOk_Reward", () => Ok("PopupOk_Reward"));
        Player.RegisterPrefab("Prefabs/Ui_Popup/PopupPolicy", Policy);
        Player.RegisterPrefab("Prefabs/Ui_Popup/PopupExit", Exit);
        Player.RegisterPrefab("Prefabs/Ui_Popup/PopupText", Text);
        Player.RegisterPrefab("Prefabs/Ui_Popup/PopupOption", Option);
        Player.RegisterPrefab("Prefabs/Ui_Popup/PopupShopLite", Shop);
        // The big banner and ranking popups need nothing beyond Closable's parts except the
        // backdrop, so their callbacks only assign the shadow.
        Player.RegisterPrefab("Prefabs/Ui_Popup/PopupBigBanner", () => Closable<ScriptPopupBannerBig>("PopupBigBanner", s => s.m_sprite_shadow = Shadow(s)));
        Player.RegisterPrefab("Prefabs/Ui_Popup/PopupRanking", () => Closable<ScriptPopupRanking>("PopupRanking", s => s.m_sprite_shadow = Shadow(s)));
        Player.RegisterPrefab("Inspector/PopupCoupon", Coupon);
        Player.RegisterPrefab("Prefabs/Ui_Popup/PopupFiveStar", FiveStar);
        Player.RegisterPrefab("Prefabs/Ui_Popup/PopupSocial", Social);
        Player.RegisterPrefab("Prefabs/Lobby/PopupSynopsis", Synopsis);
        Player.RegisterPrefab("Prefabs/Lobby/PopupClearPetGain", ClearPetGain);
        Player.RegisterPrefab("Prefabs/Lobby/PopupGachaResult", GachaResult);
        Player.RegisterPrefab("Prefabs/Lobby/PopupPetList", PetList);
        Player.RegisterPrefab("Prefabs/Lobby/Object_Bottle", Bottle);
        Player.RegisterPrefab("Prefabs/Lobby/Object_TV", TV);
        Player.RegisterPrefab("Prefabs/Lobby/PetEmptyArrow", () => Build.Obj("PetEmptyArrow", null, typeof(UISprite), typeof(UIButton), typeof(TweenPosition)));
        // The same PopupPanel prefab serves as both the flag and the tutorial view of the options
        // popup.
        Player.RegisterPrefab("Inspector/PopupPanel", () => View<ScriptPopupPanel>("PopupPanel").gameObject);
        // The row template is loaded inside the lambda, so the load runs when the language view is
        // built, after every path here has been registered.
        Player.RegisterPrefab("Inspector/PopupLanguage", () => View<ScriptPopupLanguage>("PopupLanguage", l => l.m_item = Resources.Load<GameObject>("Inspector/LanguageItem")).gameObject);
        Player.RegisterPrefab("Inspector/LanguageItem", () => Build.Obj("LanguageItem", null, typeof(UILabel), typeof(UIButton)));
        Player.RegisterPrefab("Inspector/PetListSlot", PetListSlot);
        Player.RegisterPrefab("Inspector/PetInfoDummy", PetInfoDummy);
    }

    // A popup root: UIPanel and its script.
    static T Popup<T>(string name) where T : MonoBehaviour => Build.Obj(name, null, typeof(UIPanel), typeof(T)).GetComponent<T>();

    // A popup whose UIPlayTween calls Closed when the close tweens end, with a close button.
    static GameObject Closable<T>(string name, Action<T> parts) where T : MonoBehaviour
    {
        // The root carries both the UIPanel and the script T, so p.transform is the popup's root.
        T p = Popup<T>(name);
        // NGUI's EventDelegate binds "Closed" by name on p, so every T passed here needs a method
        // of that name.
        p.gameObject.AddComponent<UIPlayTween>().onFinished.Add(new EventDelegate(p, "Closed"));
        // Ok, Exit and PetList later look up "Close" with transform.Find. Renaming it makes Find
        // return null, and their .gameObject call then throws.
        Build.Button("Close", p.transform, p, "Close");
        // The callback runs last, so it sees the close button and UIPlayTween already in place.
        // Unlike View, the callback is called without a null check, so every caller must pass one.
        parts(p);
        return p.gameObject;
    }

    // The dimmed backdrop: it fades in on opening (the popup is ready once that tween has stopped) and out when the
    // popup's UIPlayTween plays on closing; a tap on it closes the popup.
    static GameObject Shadow(MonoBehaviour popup, Type widget = null)
    {
        // Without a widget type the backdrop is a UI2DSprite. Coupon, FiveStar and Social pass
        // UISprite instead. GetComponent<UIWidget> works for either because both are NGUI widgets.
        var go = Build.Obj("m_sprite_shadow", popup.transform, widget ?? typeof(UI2DSprite), typeof(UIEventTrigger));
        // Starting at zero alpha keeps the backdrop invisible until the opening fade runs.
        go.GetComponent<UIWidget>().alpha = 0f;
        var open = Build.Tween<TweenAlpha>(go, 1, 0.2f);
        // Only the opening fade is enabled here, so it starts at once. The closing fade below
        // stays as Build.Tween left it until the popup's UIPlayTween plays it.
        open.from = 0f; open.to = 1f; open.enabled = true;
        var close = Build.Tween<TweenAlpha>(go, 0, 0.2f);
        close.from = 1f; close.to = 0f;
        // A tap on the backdrop calls the same Close method as the close button.
        go.GetComponent<UIEventTrigger>().onClick.Add(new EventDelegate(popup, "Close"));
        return go;
    }

    // A view the options popup opens over itself, with its close button.
    static T View<T>(string name, Action<T> parts = null) where T : ScriptPopupPanel
    {
        // Unlike Closable, a view gets no UIPlayTween and no backdrop, and its callback is
        // optional.
        T p = Popup<T>(name);
        Build.Button("Close", p.transform, p, "Close");
        parts?.Invoke(p);
        return p;
    }

    /// <summary>
    /// Wraps Build.Label for the fields that hold the label's GameObject rather than the UILabel.
    /// </summary>
    static GameObject LabelObj(string name, Transform parent) => Build.Label(name, parent).gameObject;

    static GameObject Loading()
    {
        var go = Build.Obj("Loading", null, typeof(UIPanel));
        // The Fade child goes from alpha 0 to 1 and is enabled at once, so the loading screen
        // darkens as soon as it is built.
        var fade = Build.Tween<TweenAlpha>(Build.Obj("Fade", go.transform, typeof(UI2DSprite)), 0, 0.5f);
        fade.from = 0f; fade.to = 1f; fade.enabled = true;
        return go;
    }

    static GameObject EyeCatch()
    {
        var p = Popup<ScriptPopupEyeCatch>("PopupEyeCatch");
        // The UIPlayTween has no onFinished handler here, unlike the popups built through
        // Closable.
        p.gameObject.AddComponent<UIPlayTween>();
        p.m_sprite = Build.Obj("m_sprite", p.transform, typeof(UISprite), typeof(AF_SPRITE_ANI));
        p.m_centerWidget = Build.Add<UIWidget>("m_centerWidget", p.transform);
        // The centre widget grows from half size and fades in from alpha 0. Only the from values
        // are set here.
        Build.Tween<TweenScale>(p.m_centerWidget.gameObject).from = Vector3.one * 0.5f;
        Build.Tween<TweenAlpha>(p.m_centerWidget.gameObject).from = 0f;
        return p.gameObject;
    }

    // PopupOk, PopupOk_Custom (+ m_smallTextLabel) and PopupOk_Reward (+ m_itemIcon).
    static GameObject Ok(string name)
    {
        return Closable<ScriptPopupOk>(name, p =>
        {
            Transform t = p.transform;
            p.m_titleLabel = LabelObj("m_titleLabel", t);
            p.m_textLabel = LabelObj("m_textLabel", t);
            p.m_sprite_shadow = Shadow(p);
            // OK and Cancel both call Close. Anything that tells the two choices apart lives in
            // the script.
            p.m_BtnOk = Build.Button("m_BtnOk", t, p, "Close");
            p.m_BtnCancel = Build.Button("m_BtnCancel", t, p, "Close");
            Build.Label("Label", p.m_BtnCancel.transform, "취소");
            // This relies on Closable having created "Close" before the callback runs.
            p.m_BtnClose = t.Find("Close").gameObject;
            // The extra small text label exists only on PopupOk_Custom. On the other two variants
            // the field is left unassigned.
            if (name == "PopupOk_Custom") p.m_smallTextLabel = LabelObj("m_smallTextLabel", t);
            if (name == "PopupOk_Reward")
            {
                p.m_itemIcon = Build.Obj("m_itemIcon", t, typeof(UISprite));
                // The reward icon carries the same infinite-heart child name that the lobby's
                // heart icon uses.
                Build.Obj("하트무한아이콘", p.m_itemIcon.transform, typeof(UISprite));
            }
        });
    }

    // The terms popup: OK shows once both toggles are on; its UIPlayTween reports the choice to the sender, then Closed.
    static GameObject Policy()
    {
        // The terms popup is built without Closable, so it has no "Close" button. Close_Back below
        // is its only way back.
        var p = Popup<ScriptPopupPolicy>("PopupPolicy");
        p.gameObject.AddComponent<UIPlayTween>().onFinished.Add(new EventDelegate(p, "Closed"));
        Transform t = p.transform;
        p.m_toggle_apply1 = Build.Obj("m_toggle_apply1", t, typeof(UISprite), typeof(UIToggle));
        p.m_toggle_apply2 = Build.Obj("m_toggle_apply2", t, typeof(UISprite), typeof(UIToggle));
        // The apply button is the one kept in m_buttonOk, which the script shows or hides.
        p.m_buttonOk = Build.Button("Click_Apply", t, p, "Click_Apply");
        Build.Button("Close_Back", t, p, "Close_Back");
        Build.Button("CALL_TERMS_OF_USE", t, p, "CALL_TERMS_OF_USE");
        Build.Button("CALL_PRIVACY", t, p, "CALL_PRIVACY");
        return p.gameObject;
    }

    // A cross-promotion row (the template is the first row, Item_0): a poster, centred by UICenterOnChild; a tap opens its link.
    static GameObject PromoRow(Transform table, MonoBehaviour owner)
    {
        // Every row calls Click_URL on the owner popup, not on the row.
        var row = Build.ButtonSelf("Item_0", table, owner, "Click_URL");
        row.AddComponent<UICenterOnChild>();
        Build.Obj("poster", row.transform, typeof(UITexture));
        return row;
    }

    static GameObject Exit()
    {
        return Closable<ScriptPopupExit>("PopupExit", p =>
        {
            Transform t = p.transform;
            p.m_titleLabel = LabelObj("m_titleLabel", t);
            p.m_textLabel = LabelObj("m_textLabel", t);
            p.m_BtnOk = Build.Button("m_BtnOk", t, p, "Close");
            p.m_BtnCancel = Build.Button("m_BtnCancel", t, p, "Close");
            // Found by name from Closable, as in Ok.
            p.m_BtnClose = t.Find("Close").gameObject;
            p.FbNativeAd = Build.Add<FbNativeAdTarget>("FbNativeAd", t);
            p.m_sprite_shadow = Shadow(p);
            p.m_other_star = Build.Obj("m_other_star", t, typeof(UISprite), typeof(AF_SPRITE_ANI)).GetComponent<AF_SPRITE_ANI>();
            // There are two separate promotion lists, each a scrolling panel holding a table with
            // its own template row. The script chooses which list to use.
            p.m_item_panel = Build.Obj("m_item_panel", t, typeof(UIPanel), typeof(UIScrollView));
            p.m_item_table = Build.Obj("m_item_table", p.m_item_panel.transform, typeof(UITable));
            p.m_item_rowObj = PromoRow(p.m_item_table.transform, p);
            p.m_3_item_panel = Build.Obj("m_3_item_panel", t, typeof(UIPanel), typeof(UIScrollView));
            p.m_3_item_table = Build.Obj("m_3_item_table", p.m_3_item_panel.transform, typeof(UITable));
            p.m_3_item_rowObj = PromoRow(p.m_3_item_table.transform, p);
            Build.ButtonSelf("Click_OUR_COMPANY", t, p, "Click_OUR_COMPANY");
        });
    }

    static GameObject Text()
    {
        return Closable<ScriptPopupText>("PopupText", p =>
        {
            p.m_titleLabel = LabelObj("m_titleLabel", p.transform);
            p.m_textInput = Build.Obj("m_textInput", p.transform, typeof(UIInput));
            // The input's child label is the one kept as m_textlabel, so the script reads or
            // writes the shown text there.
            p.m_textlabel = Build.Label("Label", p.m_textInput.transform);
            p.m_sprite_shadow = Shadow(p);
            // OK calls Button_OK rather than Close, so closing after OK is left to the script.
            p.m_BtnOk = Build.Button("Button_OK", p.transform, p, "Button_OK");
        });
    }

    // An on/off switch of the options popup: its label and knob slide between the tweens' from (on) and to (off).
    static GameObject Switch(ScriptPopupOption p, string method)
    {
        var go = Build.Button(method, p.transform, p, method);
        // The label slides to -40 and the knob to +40 on x. Only the to values are set here, so
        // the on position is whatever from Build.Tween gives.
        Build.Tween<TweenPosition>(Build.Label("OnOff텍스트", go.transform).gameObject).to = new Vector3(-40f, 0f);
        Build.Tween<TweenPosition>(Build.Obj("둥근내부버튼", go.transform, typeof(UISprite))).to = new Vector3(40f, 0f);
        return go;
    }

    static GameObject Option()
    {
        return Closable<ScriptPopupOption>("PopupOption", p =>
        {
            p.m_sprite_shadow = Shadow(p);
            // The names Button_BGM, Button_FX and Button_NOTI are both the child names and the
            // methods called on the options script.
            p.m_group_BGM = Switch(p, "Button_BGM");
            p.m_group_SFX = Switch(p, "Button_FX");
            p.m_group_NOTI = Switch(p, "Button_NOTI");
            p.m_PopupLanguage = Resources.Load<GameObject>("Inspector/PopupLanguage");
            // Both fields point at the one PopupPanel prefab.
            p.m_PopupFlag = p.m_PopupTutorial = Resources.Load<GameObject>("Inspector/PopupPanel");
            foreach (string m in new[] { "Button_Language", "Button_Flag", "Button_Support", "Button_Tutorial", "Button_Social", "ShowIntro" })
                Build.Button(m, p.transform, p, m);
        });
    }

    // The shop: star items on the left tab ("왼쪽탭"), the others on the right; one ShopItemButton per shop item.
    static GameObject Shop()
    {
        return Closable<ScriptPopupShopLite>("PopupShopLite", p =>
        {
            Transform t = p.transform;
            p.m_sprite_shadow = Shadow(p);
            // The shop's backdrop also carries a blur controller, which the other backdrops lack.
            p.m_sprite_shadow.AddComponent<MaskedUIBlurController>();
            p.m_tabButtonList = new List<GameObject>();
            p.m_tabItemList = new List<GameObject>();
            // Order matters: index 0 is the left tab and index 1 the right, and the item placement
            // below indexes m_tabItemList by that order.
            foreach (string tab in new[] { "왼쪽탭", "오른쪽탭" })
            {
                var button = Build.ButtonSelf(tab, t, p, "TabClicked");
                Build.Label("Label", button.transform);
                p.m_tabButtonList.Add(button);
                p.m_tabItemList.Add(Build.Obj(tab + "_Items", t));
            }
            p.m_shopItemBtnList = new List<ShopItemButton>();
            // The item list is read when the factory runs, so the shop holds one button per entry
            // present at that time. An empty list gives a shop with tabs but no items.
            foreach (ShopItemInfoData info in Global_Manager.m_Shop_Item_Res)
            {
                // For example, an item of type Star goes under "왼쪽탭_Items" (index 0). Any other
                // type goes under "오른쪽탭_Items". The child is named "Item_" plus its id.
                var item = Build.Add<ShopItemButton>("Item_" + info.id, p.m_tabItemList[info.itemType == ShopItemType.Star ? 0 : 1].transform);
                // The buy button calls OnButtonClick on its own ShopItemButton, not on the popup.
                item.buyButton = Build.Button("buyButton", item.transform, item, "OnButtonClick").GetComponent<UIButton>();
                p.m_shopItemBtnList.Add(item);
            }
            foreach (string m in new[] { "Show_VideoAd", "Show_Tapjoy", "Show_Restore" }) Build.Button(m, t, p, m);
        });
    }

    static GameObject Coupon()
    {
        return Closable<ScriptPopupCoupon>("PopupCoupon", p =>
        {
            // These three small popups use a UISprite backdrop instead of the default UI2DSprite.
            p.m_sprite_shadow = Shadow(p, typeof(UISprite));
            p.m_textbox_coupon_id = Build.Obj("m_textbox_coupon_id", p.transform, typeof(UIInput));
            Build.Button("Click_UseCoupon", p.transform, p, "Click_UseCoupon");
        });
    }

    static GameObject FiveStar()
    {
        return Closable<ScriptPopupFiveStar>("PopupFiveStar", p =>
        {
            p.m_sprite_shadow = Shadow(p, typeof(UISprite));
            foreach (string m in new[] { "Button_NEVER", "Button_AFTER", "Button_RATING" }) Build.Button(m, p.transform, p, m);
        });
    }

    static GameObject Social()
    {
        return Closable<ScriptPopupSocial>("PopupSocial", p =>
        {
            p.m_sprite_shadow = Shadow(p, typeof(UISprite));
            foreach (string m in new[] { "Show_Achievement", "Show_Leaderboard" }) Build.Button(m, p.transform, p, m);
        });
    }

    // The intro: padeObj fades the story in and out (its value drives the script).
    static GameObject Synopsis()
    {
        // The intro has no close button and no backdrop. Only its fade object is built.
        var p = Popup<ScriptPopupSynopsis>("PopupSynopsis");
        p.padeObj = Build.Obj("padeObj", p.transform, typeof(UISprite), typeof(TweenAlpha)).GetComponent<TweenAlpha>();
        // The fade runs from 0 to 1, and the script reads its value while it plays.
        p.padeObj.from = 0f; p.padeObj.to = 1f;
        return p.gameObject;
    }

    // The pet won by a cleared planet: it flies to the "팻도감" button; the backdrop's fade-out ends in Closed.
    static GameObject ClearPetGain()
    {
        var p = Popup<ScriptPopupClearPetGain>("PopupClearPetGain");
        var bg = Build.Obj("closeTweenBG", p.transform, typeof(UI2DSprite));
        // Only from (0) is set on the backdrop fade. Its onFinished calls Closed, so this popup
        // closes when that fade ends rather than through a UIPlayTween.
        p.closeTweenBG = Build.Tween<TweenAlpha>(bg);
        p.closeTweenBG.from = 0f;
        p.closeTweenBG.onFinished.Add(new EventDelegate(p, "Closed"));
        p.closeTweenUI = Build.Tween<TweenScale>(Build.Obj("closeTweenUI", p.transform, typeof(UIWidget)));
        // The UI part shrinks to zero scale as the popup closes.
        p.closeTweenUI.to = Vector3.zero;
        var pet = Build.Obj("petMoveTween", p.transform);
        // The pet object moves with its own position tween while its scale tween shrinks it to 0.3
        // on its way to the pet list button.
        p.petMoveTween = Build.Tween<TweenPosition>(pet);
        Build.Tween<TweenScale>(pet).to = Vector3.one * 0.3f;
        p.m_Pet_Spine = Build.Add<SkeletonAnimation>("m_Pet_Spine", pet.transform);
        return p.gameObject;
    }

    static GameObject GachaResult()
    {
        var p = Popup<ScriptPopupGachaResult>("PopupGachaResult");
        // The gacha result has only a close button: it gets no UIPlayTween, no backdrop and no
        // Closed wiring.
        Build.Button("Close", p.transform, p, "Close");
        return p.gameObject;
    }

    static GameObject PetList()
    {
        return Closable<ScriptPopupPetList>("PopupPetList", p =>
        {
            Transform t = p.transform;
            // The popup's own panel is the root UIPanel that Popup<T> added.
            p.m_Popuop_Panel = p.GetComponent<UIPanel>();
            p.m_Pet_Scroll = Build.Obj("m_Pet_Scroll", t, typeof(UIPanel), typeof(UIScrollView)).GetComponent<UIScrollView>();
            p.m_Pet_Table = Build.Obj("m_Pet_Table", p.m_Pet_Scroll.transform, typeof(UITable)).GetComponent<UITable>();
            // Pets are laid out three to a row.
            p.m_Pet_Table.columns = 3;
            p.m_Pet_Slot_Item_Prefab = Resources.Load<GameObject>("Inspector/PetListSlot");
            p.m_Click_Info_Object_Dummy = Resources.Load<GameObject>("Inspector/PetInfoDummy");
            // This is the close button Closable made.
            p.m_Close_Button = t.Find("Close").gameObject;
            p.m_Normal_Gacha_Button = Shaking(p, "OnNormalGacha");
            p.m_Free_Gacha_Button = Shaking(p, "OnDailyGacha");
            Build.Button("OnOpenShopPopup", t, p, "OnOpenShopPopup");
        });
    }

    // A gacha button that shakes every few seconds (its tweens stay out of the popup's closing UIPlayTween).
    static GameObject Shaking(MonoBehaviour popup, string method)
    {
        var go = Build.Button(method, popup.transform, popup, method);
        var shake = go.AddComponent<ShakeButton>();
        // Both shake tweens sit on the button itself, and the shake script drives them.
        shake.tweenScale = Build.Tween<TweenScale>(go);
        shake.tweenRot = Build.Tween<TweenRotation>(go);
        shake.tweenTargetBtn = go.GetComponent<UIButton>();
        // The shake waits three seconds between runs.
        shake.waitTime = 3f;
        return go;
    }

    // One pet of the pet list: a tap selects it.
    static GameObject PetListSlot()
    {
        var s = Build.Add<PetListSlot>("PetListSlot", null);
        s.gameObject.AddComponent<UIWidget>();
        // The slot's root is the tap target, and a tap calls OnClickSlot on the slot script.
        s.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(s, "OnClickSlot"));
        // The pet's Spine skeleton sits on a child with its own MeshRenderer.
        s.petSpine = Build.Obj("petSpine", s.transform, typeof(SkeletonAnimation), typeof(MeshRenderer)).GetComponent<SkeletonAnimation>();
        return s.gameObject;
    }

    // The info balloon cell of the pet list: child 0 holds the arrow, the text (with two icons) and the bottom marker.
    static GameObject PetInfoDummy()
    {
        var go = Build.Obj("PetInfoDummy", null, typeof(UIWidget));
        // Box is child 0 of the balloon, and the script reaches its parts through it.
        Transform box = Build.Obj("Box", go.transform).transform;
        Build.Obj("화살표", box, typeof(UISprite));
        Transform text = Build.Label("택스트", box).transform;
        Build.Obj("Icon1", text, typeof(UISprite));
        Build.Obj("Icon2", text, typeof(UISprite));
        Build.Obj("하단검사용", box);
        return go;
    }

    // The bottle drifting across the lobby: the tween's end schedules the next pass, a tap on it asks for the ad.
    static GameObject Bottle()
    {
        var b = Build.Add<Object_Bottle>("Object_Bottle", null);
        // The tween is on the root, so the whole bottle moves, and its end calls OnMoveFinish.
        // Taps are taken by the bottleObj child button below.
        Build.Tween<TweenPosition>(b.gameObject, 0, 6f).onFinished.Add(new EventDelegate(b, "OnMoveFinish"));
        b.bottleObj = Build.Button("bottleObj", b.transform, b, "OnClicked");
        return b.gameObject;
    }

    static GameObject TV()
    {
        var tv = Build.Add<Object_TV>("Object_TV", null);
        // The TV moves like the bottle, with 8 where the bottle passes 6.
        Build.Tween<TweenPosition>(tv.gameObject, 0, 8f).onFinished.Add(new EventDelegate(tv, "OnMoveFinish"));
        tv.tvObj = Build.Obj("tvObj", tv.transform, typeof(UISprite));
        tv.m_item_panel = Build.Obj("m_item_panel", tv.transform, typeof(UIPanel), typeof(UIScrollView));
        // Here UICenterOnChild sits on the table, whereas PromoRow puts it on the row itself.
        tv.m_item_table = Build.Obj("m_item_table", tv.m_item_panel.transform, typeof(UITable), typeof(UICenterOnChild));
        // The TV's template row calls Click_URL on the TV script, the same wiring as a promotion
        // row.
        tv.m_item_rowObj = Build.ButtonSelf("Item_0", tv.m_item_table.transform, tv, "Click_URL");
        Build.Obj("poster", tv.m_item_rowObj.transform, typeof(UITexture));
        return tv.gameObject;
    }
}
