using System;
using System.Security.Cryptography;
using System.Text;
using GoogleMobileAds.Api;

/// <summary>
/// Admob test-device gate: a test build loads ads only on a registered test device (none is registered
/// here) or once the check is waived; other builds always pass.
/// </summary>
public static class AdmobHelper
{
    public static bool IgnoreCheckAdmobTestDevice { get; set; }

    public static bool CheckAdmobTestDevice()
    {
        return BuildSettings.Build != BuildType.Test || IgnoreCheckAdmobTestDevice;
    }

    // Admob names a device by the MD5 of its id, in upper-case hex.
    public static string GetAdmobDeviceId()
    {
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)));
    }

    public static AdRequest.Builder CheckRequest(AdRequest.Builder builder)
    {
        return BuildSettings.Build == BuildType.Test ? builder.AddTestDevice(GetAdmobDeviceId()) : builder;
    }
}
