using System.IO;

public class PlatformUtil
{
    /// <summary>
    /// The path separator of the running platform.
    /// </summary>
    public static readonly string Sprit = Path.DirectorySeparatorChar.ToString();
}
