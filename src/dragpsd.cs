/// <summary>
/// A PSD file dropped onto the window: trigger is raised with the file's path in triggerfile, and
/// the create panel takes it on its next frame.
/// </summary>
public static class dragpsd
{
    public static bool trigger;
    public static string triggerfile;
}
