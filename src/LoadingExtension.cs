using System.Collections;
using UnityEngine;

/// <summary>
/// Shows the loading popup over a parent while a placement is open.
/// </summary>
public static class LoadingExtension
{
    public static IEnumerator ProcessShowPlacement(this TapjoyManager tapjoyManager, Transform parent)
    {
        GameObject _loading = STM.I.PopupLoading(parent);
        yield return tapjoyManager.ProcessShowPlacement("offerwall");
        Object.Destroy(_loading);
    }
}
