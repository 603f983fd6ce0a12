/// <summary>
/// A store product: its store key and its price in won.
/// </summary>
public class InAppProduct
{
    public string Key { get; private set; }
    public int PriceKrw { get; private set; }

    public InAppProduct(string key, int priceKrw)
    {
        Key = key;
        PriceKrw = priceKrw;
    }
}
