using System.Runtime.InteropServices;

/// <summary>
/// One camera frame in shared memory slot 0: RGB24 pixels, width * height * 3 bytes of a fixed
/// 921600-byte (640x480) buffer, so the struct fits MemoryMapper's slot.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct FaceImage
{
    public int width;
    public int height;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 921600)]
    public byte[] bytes;
}

/// <summary>
/// One recording preview frame in shared memory slot 1: RGBA32 pixels in the same fixed buffer.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct RecordImage
{
    public int width;
    public int height;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 921600)]
    public byte[] bytes;
}
