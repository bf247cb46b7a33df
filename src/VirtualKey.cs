/// <summary>
/// Windows virtual-key codes of the keys the hotkeys use.
/// </summary>
public enum VirtualKey
{
    VK_RETURN = 0x0D,
    VK_SHIFT = 0x10,
    VK_CONTROL = 0x11,
    VK_MENU = 0x12,
    VK_ESCAPE = 0x1B,
    VK_SPACE = 0x20,
}
