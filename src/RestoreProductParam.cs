/// <summary>
/// One product found by a restore.
/// </summary>
public class RestoreProductParam
{
    public string InAppProductKey { get; private set; }
    public bool IsSuccess { get; private set; }

    public RestoreProductParam(string inAppProductKey, bool isSuccess)
    {
        InAppProductKey = inAppProductKey;
        IsSuccess = isSuccess;
    }
}
