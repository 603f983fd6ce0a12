using UnityEngine;

/// <summary>
/// The object a native ad is shown on; the ad SDK counts impressions and clicks on it.
/// </summary>
public class FbNativeAdTarget : MonoBehaviour
{
}
