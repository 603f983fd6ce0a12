/// <summary>
/// Platform service contract: setup, availability check, pause forwarding and reporting its service
/// type.
/// </summary>
internal interface IPlatformService
{
    void Init();

    bool IsAvailable();

    void OnApplicationPause(bool pauseStatus);

    ServiceType GetServiceType();
}
