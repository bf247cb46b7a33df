using UnityEngine;

/// <summary>
/// The start-up log text of the tracker; every change is also written to the log.
/// </summary>
public class UILog
{
    private static UILog instance;
    public static UILog Instance
    {
        get
        {
            if (instance == null) { instance = new UILog(); }
            return instance;
        }
    }

    private string _content = "";
    public string content
    {
        get { return _content; }
        set
        {
            _content = value;
            Debug.Log(value);
        }
    }
}
