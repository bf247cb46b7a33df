/*
 * Static settings shared across the app: screen size and scale values that any code can reassign
 * while running, plus fixed process names, display titles, a relative updater path and set window
 * sizes for the main view and the menu.
 */
using UnityEngine;

public class AppVar {    
    public static int screenWidth = 1720;
    public static int screenHeight = 960;
    public static float appScale = 1.25f;
    public static float scaleRate = 1;
    public const string LauncherName = "FentaRoVirtualTool";
    public const string MainName = "FentaRoVirtualView";
    public const string UIName = "FentaRoVirtualMenu";
    public const string UpdateTool = "../update.exe";

    public const string MainNameShow = "AcFun面捕助手";
    public const string UINameShow = "AcFun面捕助手工具栏";

    public const int UIWidth = 430;
    public const int UIHeight = 700;
    public const int MainWidth = 1280;
    public const int MainHeight = 720;
    public const float MainDefAspect = 1.6931217f;
}
