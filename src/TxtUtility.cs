using System.IO;
using System.Linq;
using System.Text;

public class TxtUtility
{
    /// <summary>
    /// The lines of a UTF-8 text file, blank lines left out.
    /// </summary>
    public static string[] ReadTxtLine(string path)
    {
        return File.ReadAllLines(path, Encoding.UTF8).Where(l => l.Trim().Length > 0).ToArray();
    }
}
