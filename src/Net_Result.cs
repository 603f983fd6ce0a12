/// <summary>
/// Result handed to the Net_ST.QUICK_JOIN / QUICK_LOGIN callbacks.
/// </summary>
public class Net_Result
{
    public bool IsSuccess { get; private set; }

    public Net_Result(bool _isSuccess)
    {
        IsSuccess = _isSuccess;
    }
}
