using UnityEngine;

/// <summary>
/// The NGUI cover image area of a native ad.
/// </summary>
public class FbNativeAdCoverNgui : MonoBehaviour
{
}
