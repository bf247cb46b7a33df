using AppMain;
using UnityEngine;

/// <summary>
/// The drag in progress from an action or expression tile onto a hotkey slot: the floating copy of
/// the tile's icon and the hotkey that dropping it assigns. Begin-drag sets both, end-drag reads
/// them and destroys the copy.
/// </summary>
public static class HotKeyDragObj
{
    public static GameObject dragObj;
    public static ModelHotKey hotkey;
}
