/// <summary>
/// Product purchase kinds: Consumable 0, NonConsumable 1, Subscription 2.
/// </summary>
public enum ProductBuyType
{
    Consumable = 0,
    NonConsumable = 1,
    Subscription = 2,
}
