/// <summary>
/// Purchase outcomes: Purchased 0, Cancelled 1, Refunded 2.
/// </summary>
public enum PaymentState
{
    Purchased = 0,
    Cancelled = 1,
    Refunded = 2,
}
