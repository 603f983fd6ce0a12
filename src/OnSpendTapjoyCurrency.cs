/// <summary>
/// G.EventSystem event: Tapjoy currency was spent; Balance is the amount to grant.
/// </summary>
public class OnSpendTapjoyCurrency
{
    public int Balance { get; set; }
}
