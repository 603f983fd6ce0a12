/// <summary>
/// Test builds log ad details and register test devices.
/// </summary>
public enum BuildType
{
    Release,
    Test,
}
