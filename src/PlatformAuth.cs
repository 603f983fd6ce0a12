/*
 * Each call passes the service's enum name to SignIn, so one class serves every ServiceType.
 * ProcessAuth polls once a frame until Authenticate's callback answers, then writes the outcome
 * into the caller's AuthResult. ProcessGetSocialInfo fills SocialInfo only while signed in.
 */
using System;
using System.Collections;

/// <summary>
/// Sign-in to one platform service (Facebook, Google Play Games or Game Center) through its SDK. G.Platform
/// keeps one per ServiceType.
/// </summary>
public class PlatformAuth : IAuthBase
{
    private readonly ServiceType _serviceType;

    public PlatformAuth(ServiceType serviceType) { _serviceType = serviceType; }

    private string Service { get { return _serviceType.ToString(); } }

    public bool IsAuth() { return SignIn.IsSignedIn(Service); }

    public string GetId() { return IsAuth() ? SignIn.PlayerId : string.Empty; }

    public IEnumerator ProcessGetSocialInfo(SocialInfo info)
    {
        if (IsAuth())
        {
            info.Id = GetId();
            info.Name = SignIn.PlayerName;
        }
        yield break;
    }

    public IEnumerator ProcessAuth(AuthResult authResult)
    {
        // Null means no answer yet; the loop below yields one frame at a time until the callback
        // sets it.
        bool? _isSignedIn = null;
        SignIn.Authenticate(Service, ok => _isSignedIn = ok);
        while (_isSignedIn == null) yield return null;

        authResult.IsSuccess = _isSignedIn.Value;
        // Only a failed Game Center sign-in sets IsGameCenterFail; failures of other services
        // leave it false.
        authResult.IsGameCenterFail = !_isSignedIn.Value && _serviceType == ServiceType.GameCenter;
    }

    public void LogoutAuth() { SignIn.SignOut(Service); }

    public void ShowAchievementsUi(Action closedAction) { SignIn.ShowAchievements(Service); }

    public void ShowLeaderboardUi(string leaderboardId) { SignIn.ShowLeaderboard(Service, leaderboardId); }
}
