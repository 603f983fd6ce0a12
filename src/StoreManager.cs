/*
 * Initialization is only a flag: Init sets it and the three state queries return it, so BuyItem
 * fails at once before Init. Results go to callbacks. Restore reports each owned product through
 * restoreAction before the final result, and ownership is read from Billing.Owned on each call.
 */
using System;
using System.Collections;

/// <summary>
/// In-app purchases through the platform store's billing. A purchase succeeds only when the store
/// reports it paid; prices are in won, from G.GameSettings.InAppProducts.
/// </summary>
public class StoreManager : IStoreManager
{
    private bool _isInitialized;

    public bool IsInitialized() { return _isInitialized; }

    public bool IsLoaded() { return _isInitialized; }

    public bool IsPurchaseEnabled() { return _isInitialized; }

    public void Init() { _isInitialized = true; }

    public void BuyItem(string productKey, Action<PaymentResult> resultAction = null)
    {
        if (!IsPurchaseEnabled())
        {
            resultAction(new PaymentResult(false));
            return;
        }
        Billing.Purchase(productKey, paid => resultAction(new PaymentResult(paid)));
    }

    public void Restore(Action<StoreRestoreResult> resultAction = null, Action<RestoreProductParam> restoreAction = null)
    {
        foreach (string _key in Billing.Owned()) restoreAction(new RestoreProductParam(_key, true));
        // The final result reflects initialization, not whether anything was restored.
        resultAction(new StoreRestoreResult(IsInitialized()));
    }

    public IEnumerator ProcessCheckPurchased(string productKey, Action<bool> completeAction = null)
    {
        completeAction(Array.IndexOf(Billing.Owned(), productKey) >= 0);
        yield break;
    }

    public string GetLocalizedPrice(string productKey)
    {
        InAppProduct _product = G.GameSettings.InAppProducts.Find(p => p.Key == productKey);
        // A PriceKrw of 1200 gives ₩1,200 where the culture groups digits with commas; an unknown
        // key gives an empty string.
        return _product == null ? string.Empty : string.Format("₩{0:#,0}", _product.PriceKrw);
    }
}
