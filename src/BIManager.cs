using BI;
using ObsaTo;
using System;
using UnityEngine;


public class BIManager : MonoBehaviour
{
    /// <summary>
    /// Static, so the latest Start of any BIManager sets the start time LogQuitGame measures from.
    /// </summary>
    private static DateTime loginDate;
    public void Start()
    {
        loginDate = DateTime.Now;
    }

    public void LogQuitGame()
    {
        TimeSpan gameTime = DateTime.Now - loginDate;
        BILog.Instance().LogStat_Quit((long)gameTime.TotalMilliseconds);
    }
}
