using UnityEngine;

/// <summary>
/// A view the options popup opens over itself (flag, tutorial); it closes by its own close button.
/// </summary>
public class ScriptPopupPanel : MonoBehaviour
{
    public void Close()
    {
        Destroy(gameObject);
    }
}
