using System;
using UnityEngine;

/// <summary>
/// The PSD service's reply to a progress poll. code 1 is a network failure that HttpHelper builds
/// itself. data.succ &lt;= 0 is a failure with data.errorMsg; otherwise data.percent (0 to 100) runs
/// until data.finished > 0, when the model and its two textures can be fetched from the three URLs.
/// </summary>
[Serializable]
public class GetProgress
{
    public int code;
    public string msg;
    public GetProgress_body data = new GetProgress_body();

    public static GetProgress fromJson(string json)
    {
        return JsonUtility.FromJson<GetProgress>(json);
    }
}

[Serializable]
public class GetProgress_body
{
    public int succ;
    public string errorMsg;
    public float percent;
    public int finished;
    public string fbxUrl;
    public string faceUrl;
    public string bodyUrl;
}
