/// <summary>
/// Holds only an initialization flag, which Init sets once.
/// </summary>
public class CustomUnityAds
{
    public bool IsInitialized { get; private set; }

    public void Init()
    {
        if (IsInitialized)
        {
            return;
        }

        IsInitialized = true;
    }
}
