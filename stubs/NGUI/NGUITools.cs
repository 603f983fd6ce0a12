// Stand-in for NGUI's NGUITools (AddChild, DestroyChildren, FindInParents) and NGUIText.StripSymbols.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public static class NGUITools
{
    // A copy of prefab under parent, at the parent's origin with no rotation and unit scale.
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab, parent.transform);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
        go.transform.localScale = Vector3.one;
        return go;
    }

    // The children leave t at once (so a layout right after no longer sees them) and are destroyed at
    // the end of the frame.
    public static void DestroyChildren(Transform t)
    {
        for (int i = t.childCount - 1; i >= 0; i--)
        {
            Transform c = t.GetChild(i);
            c.parent = null;
            Object.Destroy(c.gameObject);
        }
    }

    public static T FindInParents<T>(GameObject go) where T : Component => FindInParents<T>(go.transform);

    // The first T on t or above it.
    public static T FindInParents<T>(Transform t) where T : Component
    {
        for (; t != null; t = t.parent)
        {
            T c = t.GetComponent<T>();
            if (c != null) return c;
        }
        return null;
    }

    internal static List<Transform> ActiveChildren(Transform t)
    {
        var list = new List<Transform>();
        for (int i = 0; i < t.childCount; i++)
            if (t.GetChild(i).gameObject.activeSelf) list.Add(t.GetChild(i));
        return list;
    }
}

public static class NGUIText
{
    // NGUI's inline markup: [rrggbb], [rrggbbaa], [-], [b] [i] [u] [s] [c] [sub] [sup] and [url=..], with
    // their closing forms.
    static readonly Regex Symbols = new Regex(@"\[(?:[0-9a-fA-F]{6}(?:[0-9a-fA-F]{2})?|-|/?(?:[biusc]|sub|sup|url(?:=[^\]]*)?))\]");

    public static string StripSymbols(string text) => Symbols.Replace(text, "");
}
