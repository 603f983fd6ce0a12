using UnityEngine;

/// <summary>
/// A texture to download with G.ResourceManager.ProcessLoadTextureFromUrl; Texture2D stays null on failure.
/// </summary>
public class Texture2DRequest
{
    public string Url { get; private set; }
    public Texture2D Texture2D { get; internal set; }

    public Texture2DRequest(string url) { Url = url; }
}
