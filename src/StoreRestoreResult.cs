/// <summary>
/// Outcome of a whole restore, fixed when it is built; StoreManager passes its initialization flag.
/// </summary>
public class StoreRestoreResult
{
    public bool IsSuccess { get; private set; }

    public StoreRestoreResult(bool isSuccess) { IsSuccess = isSuccess; }
}
