using UnityEngine;

// The boot scene: SceneCi under the UI root (server errors open on its parent), its popup parent, the logo
// animation, the terms popup prefab, and GUI_Mgr with the server connection.
static class CiScene
{
    public static void Register() => Player.RegisterScene("CiScene", Make);

    static void Make()
    {
        Transform root = Build.UiRoot();
        if (GameObject.Find("GUI_Mgr") == null) Build.Obj("GUI_Mgr", null, typeof(NetSocket));
        var ci = Build.Add<SceneCi>("SceneCi", root);
        ci.m_PopupParent = Build.Obj("PopupParent", root, typeof(UIPanel));
        ci.m_PopupPolicy = Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupPolicy");
        ci.m_ani_ci = Build.Obj("m_ani_ci", ci.transform, typeof(UISprite), typeof(AF_SPRITE_ANI)).GetComponent<AF_SPRITE_ANI>();
    }
}
