/// <summary>
/// This build's settings: build type, publisher, versions and the store, policy and media links. The
/// links are placeholders for the game's pages. G.BuildSettings is this class.
/// </summary>
public class BuildSettings
{
    public const BuildType Build = BuildType.Release;
    public const PublisherType PublisherType = global::PublisherType.Norvevan;

    // Compared with the server's ver_and / ver_ios: a lower build is sent to the store.
    public const int ApkVersion_GOOGLE = 1;
    public const int ApkVersion_APPLE = 1;

    public const bool IsAdmobEnabled = true;
    public const bool IsAdmobBannerEnabled = true;

    public const string UrlEncodedProductName = "Match3Game";
    public const string PatchUrl_GOOGLE = "market://details?id=com.example.match3game";
    public const string PatchUrl_APPLE = "https://itunes.apple.com/app/id0000000000";
    public const string ShareLink = "https://play.google.com/store/apps/details?id=com.example.match3game";

    public const string LinkUrl_KO_TERMS_OF_USE = "https://www.example.com/ko/terms";
    public const string LinkUrl_EN_TERMS_OF_USE = "https://www.example.com/en/terms";
    public const string LinkUrl_KO_PRIVACY = "https://www.example.com/ko/privacy";
    public const string LinkUrl_EN_PRIVACY = "https://www.example.com/en/privacy";
    public const string LinkUrl_OUR_COMPANY = "https://www.example.com";
    public const string LinkUrl_SUPPORT_MAIL = "support@example.com";
    public const string LinkUrl_Media_FACEBOOK = "https://www.facebook.com/";
    public const string LinkUrl_Media_YOUTUBE = "https://www.youtube.com/";
}
