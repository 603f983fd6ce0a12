/*
 * Shows one shop entry's name, count and price, and forwards clicks to the callback given at
 * setup. InitItemButton stores the info and callback and formats the labels by item type and buy
 * type. For free ad items, Update then switches each frame between a countdown with the button
 * disabled and a free label with the button enabled. OnButtonClick hands the stored info back to
 * the callback.
 */
using System;
using System.Linq;
using UnityEngine;


public class ShopItemButton : MonoBehaviour
{
    #region [Variables]

    public UILabel itemName;
    public UILabel itemCount;
    public UIButton buyButton;
    public UILabel priceText;

    protected ShopItemInfoData myInfo = null;
    protected Action<ShopItemInfoData> clickCallbackFunc = null;
    protected DateTime lastAdCheckTime = DateTime.MinValue;
    #endregion [Variables]

    //--------------------------------------------------------------------------
    #region [Public / Protected Methods]
    /// <summary>
    /// info data 받아서 정리
    /// </summary>
    /// <param name="info"></param>
    /// <param name="clickCallback"></param>
    public void InitItemButton(ShopItemInfoData info, Action<ShopItemInfoData> clickCallback)
    {
        myInfo = info;
        clickCallbackFunc = clickCallback;

        // 아이템 이름 셋팅
        if (!string.IsNullOrEmpty(info.name))
        {
            if (itemName != null)
            {
                SetItemName(info.name);
            }
        }
        // 아이템 개수 셋팅
        if (info.itemType == ShopItemType.Heart_Free)
        {
            // Counts include the bonus: count 5 with bonusCount 1 shows as 6H.
            SetItemCountText((info.count + info.bonusCount) + "H");
        }
        else if (info.itemType == ShopItemType.Star)
        {
            // Star counts get group separators, so 12000 shows as 12,000 in a culture that uses
            // commas.
            SetItemCountText((info.count + info.bonusCount).ToString("#,#"));
        }
        else
        {
            SetItemCountText((info.count + info.bonusCount).ToString());
        }
        // 가격 셋팅
        if (myInfo.buyType == ShopItemType.Free_AD)    //free
        {
            SetPriceText(STM.I.Trans("무료"));
        }
        else if (myInfo.buyType == ShopItemType.Money) // 원화 결제
        {
            SetPriceMoney(info.price);
        }
        else
        {
            SetPriceText(info.price.ToString());
        }
    }

    void Update()
    {
        if (myInfo != null && myInfo.buyType == ShopItemType.Free_AD)
        {
            lastAdCheckTime = DateTime.Now;
            // Only acts while the button is disabled, so the free label and enabling happen once
            // per cooldown. Without a connection the button stays disabled and the check repeats
            // next frame.
            if (lastAdCheckTime.Ticks >= myInfo.nextShowTime && !buyButton.enabled)
            {
                SetPriceText(STM.I.Trans("무료"));
                if (Net_ST.I.IsConnect())
                {
                    buyButton.enabled = true;
                    ShakeButton shake_button = buyButton.GetComponent<ShakeButton>();
                    if (shake_button != null)
                    {
                        shake_button.enabled = true;
                    }
                }
            }
            else if (lastAdCheckTime.Ticks < myInfo.nextShowTime)
            {
                buyButton.enabled = false;
                // The remaining ticks become a DateTime only for formatting: 90 seconds left shows
                // as 1:30.
                DateTime timeLeft = new DateTime(myInfo.nextShowTime - lastAdCheckTime.Ticks);
                SetPriceText(String.Format("{0}:{1:D2}", timeLeft.Minute, timeLeft.Second));
                ShakeButton shake_button = buyButton.GetComponent<ShakeButton>();
                if (shake_button != null)
                {
                    // Stop disables the ShakeButton until the enabling branch above turns it on
                    // again.
                    shake_button.Stop();
                }		
            }
        }
    }

    public void SetItemName(string name)
    {
        itemName.text = name;
    }

    public void SetItemCountText(string countText)
    {
        itemCount.text = countText;
    }

    public void SetButtonEnable(bool enableTo)
    {
        buyButton.enabled = enableTo;
    }

    public void SetPriceText(string text)
    {
        priceText.text = text;
    }

    public void SetPriceMoney(int value)
    {
        if (Application.systemLanguage == SystemLanguage.Korean)
        {
            // With a Korean system language the price is shown in won with separators, so 3300
            // reads as ￦ 3,300.
            SetPriceText(string.Format("￦ {0}", value.ToString("#,#")));
        }
        else
        {
            // Otherwise the price is matched against PriceKrw of the configured products, and the
            // first match's Key is localized. First throws InvalidOperationException if no product
            // matches.
            SetPriceText(G.Store.GetLocalizedPrice(G.GameSettings.InAppProducts.First(item => item.PriceKrw == value).Key));
        }
    }

    /// <summary>
    /// 버튼 클릭, 버튼에서 호출
    /// </summary>
    public void OnButtonClick()
    {
        if (clickCallbackFunc != null)
        {
            clickCallbackFunc(myInfo);
        }
    }
    #endregion [Public / Protected Methods]
}
