/*
 * Copies directory trees recursively and creates directories on demand, building paths with the
 * separator from PlatformUtil.Sprit.
 */
using System.IO;

public class FileUtils
{
    /// <summary>
    /// 拷贝文件或者目录。
    /// </summary>
    /// <param name="from"></param>
    /// <param name="to"></param>
    public static void CopyFolder(string from, string to)
    {
        // The target is created first so the files and subfolders copied below always have a
        // destination; each subfolder recurses, and existing files are overwritten.
        if (!Directory.Exists(to))
        {
            Directory.CreateDirectory(to);
        }

        //文件夹拷贝
        foreach (string sub in Directory.GetDirectories(from))
            CopyFolder(sub + PlatformUtil.Sprit, to + PlatformUtil.Sprit + Path.GetFileName(sub) + PlatformUtil.Sprit);

        //文件拷贝
        foreach (string file in Directory.GetFiles(from))
            File.Copy(file, to + PlatformUtil.Sprit + Path.GetFileName(file), true);
    }

    /// <summary>
    /// 创建文件夹
    /// </summary>
    /// <param name="dirPath">文件夹路径</param>
    public static void CreateDirectory(string dirPath)
    {
        // An empty path returns without touching the file system.
        if(dirPath == string.Empty)
        {
            return;
        }
        if (!Directory.Exists(dirPath))
        {
            Directory.CreateDirectory(dirPath);
        }
    }
}
