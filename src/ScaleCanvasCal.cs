using UnityEngine;

/// <summary>
/// Sets AppVar.scaleRate from the display's DPI and rescales the UI canvases and window with it.
/// </summary>
public class ScaleCanvasCal
{
    /// <summary>
    /// scale is DPI / 96; 0 or less reads the current screen's DPI.
    /// </summary>
    public static void SetScale(float scale)
    {
        if (scale <= 0)
        {
            scale = Screen.dpi > 0 ? Screen.dpi / 96f : 1f;
        }
        AppVar.scaleRate = scale;
        UIRootView root = Object.FindObjectOfType<UIRootView>();
        if (root != null)
        {
            root.ScaleCanvas(scale);
        }
        LoadingSceneUI loading = Object.FindObjectOfType<LoadingSceneUI>();
        if (loading != null)
        {
            loading.ScaleCanvas(scale);
        }
    }
}
