using UnityEngine;

/// <summary>
/// Resizes a readable texture in place.
/// </summary>
public class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        Texture2D scaled = LoadUtils.ResizeTexture(tex, LoadUtils.ImageFilterMode.Biliner, newWidth, newHeight);
        tex.Resize(newWidth, newHeight);
        tex.SetPixels(scaled.GetPixels());
        tex.Apply();
        Object.Destroy(scaled);
    }
}
