/// <summary>
/// Names of notifications that mediators send and listen to.
/// </summary>
public class NotifyMediator
{
    public const string SHOW_ACTION = "show_action";
    public const string SHOW_CREATE = "show_create";
    public const string SHOW_CREATE1 = "show_create1";
    public const string RESET_CREATE1 = "reset_create1";
    public const string SHOW_HOTKEY = "show_hotkey";
    public const string SHOW_CAMERA = "show_camera";
}

/// <summary>
/// Side menu tabs, the body of "set_left".
/// </summary>
public enum LeftButtonEvent
{
    RoleFaceFrame = 3
}
