/*
 * Wraps Unity microphone capture for voice messages. It requests microphone authorization, records
 * into a muted AudioSource, and runs an async countdown that raises tip callbacks near the limit.
 * On stop it trims the clip to the captured samples and reports it through callbacks. StartRecord
 * must come before StopRecord, and the shared isRecording flag is what ends the countdown loop.
 * The audio mixer stays paused while recording and is resumed when starting fails or a live
 * recording is ended.
 */
using System;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

/// <summary>
/// 录音录屏相关
/// </summary>
public class IMRecorder
{
    /// <summary>
    /// Codes passed to OnError: 1 when no microphone device exists, 2 when Microphone.Start leaves
    /// the default device not recording.
    /// </summary>
    private const int ErrorCode_HAVE_NO_DEVICE = 1;
    private const int ErrorCode_INIT_FAIL = 2;
    public bool isAuth;
    public bool isRecording;
    private AudioSource recordAudio;
    private const int recordLength = 60;
    private const int frequency = 44100;
    /// <summary>
    /// Minimum length in seconds a sent recording must reach; anything shorter raises
    /// OnRecordTooShort instead of OnRecordEnd.
    /// </summary>
    private float recordMinLength; //1秒
    private int actualLength;
    /// <summary>
    /// Countdown threshold in seconds; once remainTime is at or below it, TimeCount calls OnTipTime
    /// every second.
    /// </summary>
    private float recordTipTime;
    private int remainTime;
    private FSTask timeCounter;
    public System.Action OnRecordBegin;
    public Action<int> OnTipTime;
    public Action OnRecordTooShort;

    public Action<AudioClip, float> OnRecordEnd;


    public Action OnRecordCancel;

    public Action<int> OnError;

    public Action<bool> OnAuthResult;
    /// <summary>
    /// Compared against the major*1000000+minor*1000+patch code built in IsLowMacVersion.
    /// </summary>
    private const int LowMacVersion = 10014014;
    private int macVersionCode = 0;

    public IMRecorder(float min = 1f, float tip = 10f)
    {
        // The source only holds the microphone clip, so it is muted and kept across scene loads.
        recordAudio = new GameObject().AddComponent<AudioSource>();
        recordAudio.gameObject.name = "RecordAudio";
        recordAudio.loop = false;
        recordAudio.mute = true;
        UnityEngine.Object.DontDestroyOnLoad(recordAudio);
        recordMinLength = min;
        recordTipTime = tip;
        isAuth = false;
        remainTime = recordLength;
    }

    public void OnDestroy()
    {
        UnityEngine.Object.Destroy(recordAudio.gameObject);
    }

    public void StartGetAuth()
    {
        // The result arrives asynchronously, so GetAuth re-reads the authorization state when the
        // request completes.
        AsyncOperation asyncOp = Application.RequestUserAuthorization(UserAuthorization.Microphone);
        asyncOp.completed += GetAuth;
    }

    private void GetAuth(AsyncOperation op)
    {
        isAuth = Application.HasUserAuthorization(UserAuthorization.Microphone);
        Debug.LogFormat("auth callback {0}", isAuth);
        OnAuthResult?.Invoke(isAuth);
    }
    
    /// <summary>
    /// 获取并更新Mac Os 版本号
    /// </summary>
    private bool IsLowMacVersion()
    {
        // A parsed code is cached, so later calls skip string parsing.
        if (macVersionCode > 0)
        {
            return macVersionCode < LowMacVersion;
        }

        var version = DeviceInfo.OSVersion;
        
        var strList = version.Split('.');
        Debug.LogFormat("Mac OX version = {0}", version);
        if (strList.Length == 3)
        {
            int majorVersion = 0;
            Int32.TryParse(strList[0], out majorVersion);
            int minorVersion = 0;
            Int32.TryParse(strList[1], out minorVersion);
            int bugVersion = 0;
            Int32.TryParse(strList[2], out bugVersion);
            if (majorVersion > 0)
            {
                // Example: "10.15.7" gives 10*1000000+15*1000+7 = 10015007, which is not below
                // LowMacVersion, so the method returns false.
                macVersionCode = majorVersion * 1000000 + minorVersion * 1000 + bugVersion;
                return macVersionCode < LowMacVersion;
            }
        }

        // Strings without three parts, or with a major part that is missing or zero, count as low
        // and are not cached, so the next call parses again.
        return true;
    }
    

    public bool CheckAuth()
    {
        return Application.HasUserAuthorization(UserAuthorization.Microphone);
    }

    public void ShowAuthTip()
    {
        VeryFacade.Instance.ShowHint(I18NEx.Str("QueryMicrophone"), true);
    }

    public void StartRecord()
    {
        // The mixer is paused before the device check; each failure branch below resumes it.
        AudioModule.PauseMixer(true);
        if (Microphone.devices != null)
        {
            foreach (var name in Microphone.devices)
            {
                Debug.LogFormat("microphone device : {0}", name);
            }
        }

        if (Microphone.devices.Length < 1)
        {
            AudioModule.PauseMixer(false);
            OnError?.Invoke(ErrorCode_HAVE_NO_DEVICE);
        }
        else
        {
            if (recordAudio == null)
            {
                recordAudio = new GameObject().AddComponent<AudioSource>();
                recordAudio.gameObject.name = "RecordAudio";
            }

            recordAudio.clip = Microphone.Start(null, true, 68, frequency);
            if (!Microphone.IsRecording(null))
            {
                AudioModule.PauseMixer(false);
                OnError?.Invoke(ErrorCode_INIT_FAIL);
            }
            else
            {
                OnRecordBegin?.Invoke();
                isRecording = true;
                remainTime = recordLength;
                // The task is stored but not awaited. Its loop ticks from remainTime 60 down to 0,
                // which is 61 ticks, unless StopRecord clears isRecording sooner.
                timeCounter = TimeCount();
            }
        }
    }

    private async FSTask TimeCount()
    {
        Debug.LogFormat("remaintime {0}", remainTime);
        while (remainTime >= 0 && isRecording)
        {
            if (remainTime <= recordTipTime)
                OnTipTime(remainTime);
            await FSTask.Delay(1000);
            remainTime--;
        }
    }

    public void StopRecord(bool send = true, bool timeout = false)
    {
        // Clearing the flag first makes the countdown loop exit at its next check.
        isRecording = false;
        //防止没有获得权限造成的异常
        if (!Microphone.IsRecording(null))
        {
            OnRecordCancel?.Invoke();
            return;
        }

        // Reads the number of samples captured so far; this must happen before Microphone.End.
        actualLength = Microphone.GetPosition(null);
        Debug.Log("ActualLength == " + actualLength);
        Microphone.End(null);
        recordAudio.Stop();
        AudioModule.PauseMixer(false);

        if (!send)
        {
            OnRecordCancel?.Invoke();
        }
        else
        {
            // Example: 88200 samples / 44100 = 2 seconds.
            float time = actualLength / frequency;
            Debug.LogFormat("recordTime {0}", time);
            if (time < recordMinLength || actualLength == 0)
            {
                OnRecordTooShort();
            }
            else
            {
                var clip = recordAudio.clip;
                // Without a timeout, only the first actualLength samples are copied into a new
                // clip, which drops the unused part of the buffer. On timeout, the buffer clip is
                // sent unchanged and its length is reported as 60.
                if (!timeout)
                {
                    var data = new float[actualLength];
                    clip.GetData(data, 0);
                    clip = AudioClip.Create(clip.name, actualLength, clip.channels, frequency, false);
                    clip.SetData(data, 0);
                }

                remainTime = recordLength;


                if (send && clip != null)
                {
                    OnRecordEnd(clip, timeout ? 60f : clip.length);
                }
            }
        }
    }
}
