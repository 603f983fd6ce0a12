using System.Collections;

/// <summary>
/// Tapjoy offer wall. Currency earned there is spent when the wall closes and reported as an
/// OnSpendTapjoyCurrency event with the amount.
/// </summary>
public class TapjoyManager
{
    public IEnumerator ProcessShowPlacement(string placement)
    {
        int? _balance = null;
        Tapjoy.ShowPlacement(placement, balance => _balance = balance);
        while (_balance == null) yield return null;
        if (_balance > 0) G.EventSystem.Trigger(new OnSpendTapjoyCurrency { Balance = _balance.Value });
    }
}
