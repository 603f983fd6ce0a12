/*
 * Social login contract; authentication and social info fetching run as IEnumerator coroutine
 * steps.
 */
using System.Collections;

internal interface IAuthBase
{
    bool IsAuth();

    string GetId();

    IEnumerator ProcessGetSocialInfo(SocialInfo info);

    IEnumerator ProcessAuth(AuthResult authResult);

    void LogoutAuth();
}
