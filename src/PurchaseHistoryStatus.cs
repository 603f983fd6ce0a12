/// <summary>
/// Four purchase history statuses valued 0 to 3, each matching its name's numeric suffix.
/// </summary>
public enum PurchaseHistoryStatus
{
    PH00 = 0,
    PH01 = 1,
    PH02 = 2,
    PH03 = 3,
}
