/*
 * In-app store contract; purchases, restores and owned-item checks report through optional
 * callbacks, the check running as an IEnumerator coroutine, with three readiness queries.
 */
using System;
using System.Collections;

internal interface IStoreManager
{
    bool IsInitialized();
    bool IsLoaded();
    bool IsPurchaseEnabled();

    void Init();

    void BuyItem(string productKey, Action<PaymentResult> resultAction = null);

    void Restore(Action<StoreRestoreResult> resultAction = null, Action<RestoreProductParam> restoreAction = null);

    IEnumerator ProcessCheckPurchased(string productKey, Action<bool> completeAction = null);

    string GetLocalizedPrice(string productKey);
}
