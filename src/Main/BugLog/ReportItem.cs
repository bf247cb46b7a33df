/*
 * Holds one error report: its file type, a title, message and stack trace in MetaInfo, and
 * optionally the raw bytes of the player log, loaded by ReadFiles.
 */
using System;
using UnityEngine;
using System.IO;

namespace Main.BugLog
{
    public class MetaInfo
    {
         public string name;    // 错误信息title
         public string message; // 错误信息
         public string stackTrace; // 错误堆栈信息
    }

    public class ReportItem
    {
        public string fileType;
        public MetaInfo metaInfo;
        public byte[] bytes;
        public ReportItem(string fileType, string name, string message, string stackTrace){
            this.metaInfo = new MetaInfo();
            this.fileType = fileType;
            this.metaInfo.name = name;
            this.metaInfo.message = message;
            this.metaInfo.stackTrace = stackTrace;
        }

        private string logPath
        {
            get { return Environment.ExpandEnvironmentVariables(Application.persistentDataPath + "/Player.log"); }
        } 

        public string logPathCopy
        {
            get { return Environment.ExpandEnvironmentVariables(Application.persistentDataPath + "/Player.txt"); }
        }

        /// <summary>
        /// Copies Player.log to Player.txt, overwriting any earlier copy, and reads the bytes from
        /// the copy; when the log is missing, bytes keeps its previous value, null on a new item.
        /// </summary>
        public void ReadFiles()
        {
            if(File.Exists(logPath))
            {
                File.Copy(logPath, logPathCopy , true);
                this.bytes = File.ReadAllBytes(logPathCopy);
            }
        }
    }
}
