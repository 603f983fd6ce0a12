using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// Small helpers the scene and prefab builders share: a named object with components under a parent.
static class Build
{
    // Every object made without a parent (scene roots, prefab templates), so `screen` can walk the scene.
    public static readonly List<GameObject> Roots = new List<GameObject>();

    // What an input's On Submit calls, as wired in NGUI's inspector (the stand-in's UIInput keeps only its value).
    public static readonly Dictionary<UIInput, EventDelegate> Submit = new Dictionary<UIInput, EventDelegate>();

    public static GameObject Obj(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        else Roots.Add(go);
        foreach (var c in components) go.AddComponent(c);
        return go;
    }

    public static T Add<T>(string name, Transform parent) where T : Component
    {
        return Obj(name, parent, typeof(T)).GetComponent<T>();
    }

    // Sets a non-public [SerializeField] field, as the inspector would.
    public static void Set(Component target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    // NGUI's top object: a UIPanel with the UI camera under it.
    public static Transform UiRoot()
    {
        var root = Obj("UI Root", null, typeof(UIPanel)).transform;
        Obj("Camera", root, typeof(Camera), typeof(UICamera));
        return root;
    }

    public static UILabel Label(string name, Transform parent, string text = "")
    {
        var label = Add<UILabel>(name, parent);
        label.text = text;
        return label;
    }

    // A button (sprite + UIButton) whose click calls target's method, as wired in NGUI's inspector.
    public static GameObject Button(string name, Transform parent, MonoBehaviour target, string method)
    {
        var go = Obj(name, parent, typeof(UISprite), typeof(UIButton));
        go.GetComponent<UIButton>().onClick.Add(new EventDelegate(target, method));
        return go;
    }

    // The same with the button's GameObject as the method's argument (methods taking the clicked object).
    public static GameObject ButtonSelf(string name, Transform parent, MonoBehaviour target, string method)
    {
        var go = Button(name, parent, target, method);
        go.GetComponent<UIButton>().onClick[0].parameters[0].obj = go;
        return go;
    }

    // A tween that waits to be played (group 1 keeps it out of the popup's UIPlayTween).
    public static T Tween<T>(GameObject go, int group = 1, float duration = 0.3f) where T : UITweener
    {
        var tween = go.AddComponent<T>();
        tween.tweenGroup = group;
        tween.duration = duration;
        tween.enabled = false;
        return tween;
    }
}
