/*
 * A countdown timer: StartCountTime records Time.time and a limit. While running, Update
 * recomputes the elapsed time each frame, and once it exceeds the limit it stops and invokes
 * OnCountEnd once. GetCountTime returns the last computed elapsed value.
 */
using System;
using UnityEngine;

public class ScreenRecordHelper : MonoBehaviour
{
    /// <summary>
    /// 是否正在录制
    /// </summary>
    private bool isRecording;

    /// <summary>
    /// 录制的时长
    /// </summary>
    private float recordDuration;

    /// <summary>
    /// 开始录制时的时间
    /// </summary>
    private float startTime;

    private float dur;

    public Action OnCountEnd;

    private void Update()
    {
        if (isRecording)
        {
            // Based on Time.time, so the count follows Unity's scaled game time.
            recordDuration = Time.time - startTime;
            if (recordDuration > dur)
            {
                StopCountTime();
                OnCountEnd?.Invoke();
            }
        }
    }

    /// <summary>
    /// 开始计时
    /// </summary>
    public void StartCountTime( float dur)
    {
        isRecording = true;
        startTime = Time.time;
        this.dur = dur;
    }

    /// <summary>
    /// 停止计时
    /// </summary>
    public void StopCountTime()
    {
        isRecording = false;
    }

    /// <summary>
    /// 获取正在录制的时长
    /// </summary>
    public float GetCountTime()
    {
        // After stopping, the value is kept until the next start is followed by an Update.
        return recordDuration;
    }
}
