/*
 * Holds the root canvas scaling and the window sizing.
 */
using UnityEngine;

public class UIRootView : MonoBehaviour
{

    private void Awake()
    {
        ScaleCanvasCal.SetScale(0);
    }


    public void ScaleCanvas(float scale = 0)
    {
        // It uses AppVar.scaleRate for everything, so with a rate of 1.5 and a 1080-pixel screen
        // height it passes 100, 216, 645 and 1050.
        GetComponent<UnityEngine.UI.CanvasScaler>().scaleFactor = AppVar.scaleRate;
        WindowsTools.SetWndWithSystemMetrics(100, Screen.currentResolution.height / 5,
            (int)(430 * AppVar.scaleRate), (int)(700 * AppVar.scaleRate));
    }


}
