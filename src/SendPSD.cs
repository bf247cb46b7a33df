using System;
using UnityEngine;

/// <summary>
/// The PSD service's reply to an upload. data.succ > 0 means the file was accepted and data.caseId
/// names the job to poll; otherwise data.errorMsg says why it was refused.
/// </summary>
[Serializable]
public class SendPSD
{
    public int code;
    public string msg;
    public SendPSD_body data = new SendPSD_body();

    public static SendPSD fromJson(string json)
    {
        return JsonUtility.FromJson<SendPSD>(json);
    }
}

[Serializable]
public class SendPSD_body
{
    public int succ;
    public string errorMsg;
    public string caseId;
}
