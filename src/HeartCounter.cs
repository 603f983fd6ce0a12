/*
 * Refreshes the heart labels every frame: during a free-heart period the count is blank, the free
 * icon shows and the time comes from CheckHeartFree; otherwise the count and the time come from
 * Net_ST.
 */
using UnityEngine;

public class HeartCounter : MonoBehaviour
{
    public UILabel heartCountText;
    public UILabel heartTimeText;
    public UILabel heartNetworkText;
    public GameObject hearFreeIcon;

    void Update()
    {
        hearFreeIcon.SetActive(Singleton<CheckHeartFree>.I.isFree);

        if (Singleton<CheckHeartFree>.I.isFree) {
            heartCountText.text = string.Empty;
            heartTimeText.text = string.Format("{0:D2}:{1:D2}",Singleton<CheckHeartFree>.I.min, Singleton<CheckHeartFree>.I.sec);
        }
        else {
            heartCountText.text = Net_ST.I.INVEN_HEART.ToString();
            heartTimeText.text = Net_ST.I.IsConnect() ? string.Format("{0:D2}:{1:D2}", Net_ST.I.INVEN_HEART_SEC / 60, Net_ST.I.INVEN_HEART_SEC % 60) : string.Empty;
        }
    }
}
