using UnityEngine;
using System;
using ObsaTo;

/// <summary>
/// Scene singleton that exposes its managers through static properties. Each Awake overwrites
/// appAppManager, so the last instance to wake wins.
/// </summary>
public class AppManager : MonoBehaviour
{
    public static AppManager appAppManager = null;
    private ForceUpdate.ForceUpdateManager m_ForceUpdateManager = null;
    private AppVersionManager m_AppVersion = null;
    private BIManager m_Bi = null;

    void Awake()
    {
        appAppManager = this;

        // InitAppVersion and InitBI throw when their component is missing, and a throw here skips
        // every later Init step, leaving those fields null.
        InitAppVersion();
        InitForceUpdateManager();
        InitBI();
        InitBugReport();
    }

    /// <summary>
    /// Throws until some AppManager has run Awake. After that the value can still be null if Awake
    /// threw before assigning it.
    /// </summary>
    public static ForceUpdate.ForceUpdateManager ForceUpdateManager
    {
        get
        {
            if (appAppManager == null)
                throw new System.InvalidOperationException("Game manager instance doesn't exist.d");

            return appAppManager.m_ForceUpdateManager;
        }
    }

    public static AppVersionManager AppVersion
    {
        get
        {
            if (appAppManager == null)
                throw new System.InvalidOperationException("Game manager instance doesn't exist.");

            return appAppManager.m_AppVersion;
        }
    }

    public static BIManager BI
    {
        get
        {
            if (appAppManager == null)
                throw new System.InvalidOperationException("Game manager instance doesn't exist.");

            return appAppManager.m_Bi;
        }

    }

    private void InitForceUpdateManager()
    {
        m_ForceUpdateManager = new ForceUpdate.ForceUpdateManager();
    }

    private void InitAppVersion()
    {
        // GetComponentInChildren also checks this GameObject itself, but by default it skips
        // inactive children.
        m_AppVersion = GetComponentInChildren<AppVersionManager>();
        if (m_AppVersion == null)
            throw new System.NullReferenceException("You don't have a AppVersionManager along with the game manager.");
    }

    private void InitBI()
    {
        m_Bi = GetComponentInChildren<BIManager>();
        if (m_Bi == null)
            throw new System.NullReferenceException("You don't have a BIManager along with the game manager.");
    }

    private void InitBugReport()
    {

    }

    public static void QuitGame()
    {
        Application.Quit();
    }

}
