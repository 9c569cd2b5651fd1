/*
 * A lazily created singleton wraps Unity's Microphone API. StartRecord checks microphone
 * authorization, pauses the shared audio mixer and starts a looping capture into the clip of a
 * hidden, muted AudioSource. It reports failures both as a return code and through OnError.
 * StopRecord reads the samples written so far, ends the capture and resumes the mixer;
 * StopRecordWav and StopRecordMonoPCM build on it to return encoded bytes. While a recording runs,
 * GetCurrentVolume polls the live clip for a smoothed loudness from 0 to 100, and
 * InterruptRecording ends the capture without returning any data.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using AudioModule = VeryFS.Framework.Runtime.AudioModule;

///<summary>
///麦克风录制器
///</summary>
public class MicrophoneRecorder
{
    /// <summary>
    /// Created on first access. The constructor builds a scene object, so the first access has to
    /// happen where Unity objects may be created.
    /// </summary>
    public static MicrophoneRecorder Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MicrophoneRecorder();
            }
            return _instance;
        }
    }
    private const string TAG = "[MicrophoneRecorder]";
    private static MicrophoneRecorder _instance = null;

    /// <summary>
    /// These codes are returned by StartRecord and passed to OnError; StartRecord returns 0 on
    /// success.
    /// </summary>
    public const int ErrorCode_HAVE_NO_DEVICE = 101;
    public const int ErrorCode_INIT_FAIL = 102;
    public const int ErrorCode_NO_AUTH = 103;

    /// <summary>目前麦克风权限</summary>
    private bool isAuth = false;

    /// <summary>
    /// Set only after the capture has actually started, and cleared by StopRecord and
    /// InterruptRecording. GetCurrentVolume returns 0 while it is false.
    /// </summary>
    private bool isRecording = false;
    private AudioSource recordAudio;  //录音用的对象

    /// <summary>
    /// Per-channel sample count taken from Microphone.GetPosition in StopRecord; StopRecordWav
    /// reads it again after StopRecord returns.
    /// </summary>
    private int sampleLength;  //录制的采样长度
    /// <summary>
    /// Overwritten by every StartRecord call. StopRecord divides by it to turn samples into
    /// seconds.
    /// </summary>
    private int frequency = 8000;   // 录制音频采样频率

    /// <summary>录制开始</summary>
    public Action OnRecordBegin;

    /// <summary>提示剩余录制时间</summary>
    public Action<int> OnTipTime;

    /// <summary>录制时间过短</summary>
    public Action OnRecordTooShort;

    /// <summary>录制完毕</summary>
    public Action<AudioClip, float> OnRecordEnd;

    /// <summary>录制取消</summary>
    public Action OnRecordCancel;

    /// <summary>出错处理，参数为出错码</summary>
    public Action<int> OnError;

    private MicrophoneRecorder()
    {
        // The AudioSource only holds the microphone clip. It is muted and non-looping, so the
        // capture is never played back.
        recordAudio = new UnityEngine.GameObject().AddComponent<AudioSource>();
        recordAudio.gameObject.name = "MicrophoneRecordAudio";
        recordAudio.loop = false;
        recordAudio.mute = true;

        // Unity applies DontDestroyOnLoad to the component's GameObject, so the holder survives
        // scene loads just as the singleton does.
        UnityEngine.Object.DontDestroyOnLoad(recordAudio);

        isAuth = false;
    }

    /// <summary>
    /// This class is not a MonoBehaviour, so Unity never calls this method; the owner has to call
    /// it explicitly.
    /// </summary>
    public void OnDestroy()
    {
        UnityEngine.Object.Destroy(recordAudio.gameObject);
    }

    private void StartGetAuth()
    {
        // The permission result is not read from the operation itself; RequestAuthCompleted
        // queries authorization again once the operation completes.
        var asyncOP = Application.RequestUserAuthorization(UserAuthorization.Microphone);
        asyncOP.completed += RequestAuthCompleted;
    }
    
    private void RequestAuthCompleted(AsyncOperation op)
    {
        // If permission is still missing after the request, the error goes to whichever OnError
        // the last StartRecord installed.
        isAuth = CheckAuth() == 1;
        Debug.Log("[MicrophoneRecorder]RequestAuthCompleted " + isAuth.ToString());
        
        if (!isAuth)
        {
            HandleError(MicrophoneRecorder.ErrorCode_NO_AUTH);
        }
    }

    private const int LowMacVersion = 10014014;
    private int macVersionCode = 0;

    /// <summary>
    /// The version code is cached after the first successful parse. For example, "12.3.1" gives
    /// 12*1000000 + 3*1000 + 1 = 12003001. Strings that do not have exactly three dot-separated
    /// parts, or whose first part is not positive, return true and are parsed again on the next
    /// call.
    /// </summary>
    private bool IsLowMacVersion()
    {
        if (macVersionCode > 0)
            return macVersionCode < LowMacVersion;


        string mac = DeviceInfo.OSVersion;
        var strs = mac.Split('.');
        Debug.LogFormat("[MicrophoneRecorder]Mac OX version = {0}", mac);
        if (strs.Length == 3)
        {
            int v1 = 0;
            int.TryParse(strs[0], out v1);
            int v2 = 0;
            int.TryParse(strs[1], out v2);
            int v3 = 0;
            int.TryParse(strs[2], out v3);
            if (v1 > 0)
            {
                macVersionCode = v1 * 1000000 + v2 * 1000 + v3;
                return macVersionCode < LowMacVersion;
            }
        }
        return true;
    }


    /// <summary>
    /// 检测麦克风授权
    /// </summary>
    /// <returns>0 未授权，1 已授权</returns>
    private int CheckAuth()
    {
        return Application.HasUserAuthorization(UserAuthorization.Microphone) ? 1 : 0;
    }

    //Toast to go to settings
    private void ShowAuthTip()
    {
        VeryFacade.Instance.ShowHint((string)I18NEx.Str("QueryMicrophone"), false);
    }

    /// <summary>开始录制</summary>
    /// <param name="secondLength">最长录制时长（秒）</param>
    /// <param name="frequency">采样频率 8000，16000，22050，44100，48000</param>
    /// <param name="errorCallback">录制错误回调</param>
    /// <returns>启动录音成功返回0，不成返回对应的错误代码</returns>
    public int StartRecord(int secondLength, int frequency, Action<int> errorCallback)
    {
        // Resets the state left by the previous recording, so the volume smoothing and the stop
        // length start from zero.
        sampleLength = 0;
        _lastValue = 0;
        _cachedLoudness = 0;
        this.frequency = frequency;
        // Each call replaces the error handler. Errors raised later, such as a refused permission
        // request, go to this callback.
        this.OnError = errorCallback;
        Debug.Log("[MicrophoneRecorder]Start Check Microphone Auth");
        var authCode = CheckAuth();

        Debug.Log(TAG + string.Format(" StartRecord secondLength:{0}, frequency:{1},authCode:{2}", secondLength, frequency, authCode));
        
        // Without permission this returns NO_AUTH at once and does not call OnError here. The
        // caller must call StartRecord again once permission is granted.
        if (authCode != 1)
        {
            StartGetAuth();
            return MicrophoneRecorder.ErrorCode_NO_AUTH;
        }

        // The mixer is paused before the device is opened. Each early failure below unpauses it
        // before returning.
        AudioModule.PauseMixer(true);
        if (Microphone.devices != null)
        {
            foreach (var device in Microphone.devices)
            {
                Debug.LogFormat("[MicrophoneRecorder]microphone device : {0}, {1}", device, Microphone.IsRecording(device));
            }
        }

        if (Microphone.devices.Length < 1)
        {
            AudioModule.PauseMixer(false);
            HandleError(MicrophoneRecorder.ErrorCode_HAVE_NO_DEVICE);
            return MicrophoneRecorder.ErrorCode_HAVE_NO_DEVICE;
        }

        Debug.Log("[MicrophoneRecorder]Microphone.Start");
        // Passing null selects the default microphone. With looping on, the buffer holds
        // secondLength + 5 seconds; for example, 60 s at 16000 Hz gives 65 * 16000 = 1,040,000
        // samples per channel before the write position wraps.
        recordAudio.clip = Microphone.Start(null, true, secondLength + 5, frequency);
        
        Debug.Log(TAG + $"Microphone.IsRecording={Microphone.IsRecording(null)}, channels:{recordAudio.clip.channels}");
        if (!Microphone.IsRecording(null))
        {
            AudioModule.PauseMixer(false);
            HandleError(MicrophoneRecorder.ErrorCode_INIT_FAIL);
            return MicrophoneRecorder.ErrorCode_INIT_FAIL;
        }

        // OnRecordBegin fires before isRecording is set, so handlers that call GetCurrentVolume
        // during it get 0.
        OnRecordBegin?.Invoke();
        isRecording = true;

        return 0;
    }

    private void HandleError(int errCode)
    {
        OnError?.Invoke(errCode);
    }

    /// <summary>
    /// 停止录制，返回录制的音频数据
    /// 注意：该函数不关闭Microphone
    /// 通过调用者触发OnRecordEnd回调
    /// </summary>
    /// <returns>采样数据，touche为获取到的音轨数，samples为录制音频的采样数，采样数据长度为(samples * touche)</returns>
    public float[] StopRecord()
    {
        try
        {
            Debug.Log(TAG + $"StopRecord Microphone.IsRecording：{Microphone.IsRecording(null)}");
            // Cleared before anything can fail, so volume polling stops even when the stop throws.
            isRecording = false;

            // When no capture is running (never started, already stopped or interrupted), this
            // returns null and leaves the mixer as it is.
            if (!Microphone.IsRecording(null))
            {
                return null;
            }

            // The position is read before Microphone.End, because End stops the device.
            sampleLength = Microphone.GetPosition(null);
            Debug.Log("[MicrophoneRecorder]SampleLength == " + sampleLength);

            Microphone.End(null);
            AudioModule.PauseMixer(false);
            var recordTime = (float)sampleLength / frequency;
            Debug.LogFormat("[MicrophoneRecorder]recordTime {0}", recordTime);
            // The buffer is sized to the recorded part only, not to the padded clip. For example,
            // 48000 samples in stereo give 96000 interleaved floats, read from offset 0.
            var soundData = new float[sampleLength * recordAudio.clip.channels];
            var clip = recordAudio.clip;
            clip.GetData(soundData, 0);
            return soundData;
        }
        catch (Exception e)
        {
            Debug.LogError("[MicrophoneRecorder]StopRecord Exception:" + e);
            return null;
        }
    }

    /// <summary>
    /// 获取录制音频数据，Wav格式
    /// </summary>
    /// <returns>录制的WAV Byte数据，失败为NULL</returns>
    public byte[] StopRecordWav()
    {
        try
        {
            var srcSamples = StopRecord();
            if (srcSamples == null)
                return null;

            // Uses the sample rate, per-channel count and channel count of the recording that just
            // finished.
            var pcmBytes = AudioUtil.GetPCMData(srcSamples, frequency, sampleLength, recordAudio.clip.channels, true);
            return pcmBytes;

        }
        catch (Exception e)
        {
            Debug.LogError("[MicrophoneRecorder]StopRecordPCM exception:" + e);
            return null;
        }
    }

    //打断录音
    public void InterruptRecording()
    {
        Debug.Log($"[MicrophoneRecorder]InterruptRecording");
        isRecording = false;
        Microphone.End(null);
        AudioModule.PauseMixer(false);
    }

    /*单声道*/
    public byte[] StopRecordMonoPCM()
    {
        try
        {
            var srcSamples = StopRecord();
            if (srcSamples == null)
                return null;

            List<float> channelLeftSamples = new List<float>();
            List<float> channelRightSamples = new List<float>();

            // Steps through the interleaved data one frame at a time and keeps the first channel.
            // For example, stereo [L0,R0,L1,R1] gives [L0,L1].
            for (int i = 0; i < srcSamples.Length; i += recordAudio.clip.channels)
            {
                channelLeftSamples.Add(srcSamples[i]);

                if (recordAudio.clip.channels > 1)
                {
                    channelRightSamples.Add(srcSamples[i + 1]);
                }
            }

            // Encodes the first channel alone, with its own sample count and a channel count of 1.
            return AudioUtil.GetPCMData(channelLeftSamples.ToArray(), frequency, channelLeftSamples.Count, 1, false);
        }
        catch (Exception e)
        {
            Debug.LogError("[MicrophoneRecorder]StopRecordPCM exception:" + e);
            return null;
        }
    }

    //最后一个有效值
    private float _lastValue = 0;
    /// <summary>
    /// Holds the last returned loudness, already rounded and capped at 100.
    /// </summary>
    private float _cachedLoudness = 0;

    /// <summary>
    /// 获取麦克风获取到的实时音量
    /// </summary>
    /// <returns></returns>
    public float GetCurrentVolume()
    {
        if (!isRecording)
        {
            return 0;
        }

        float[] clipSampleData = new float[128];
        // Reads the 128 samples that end just before the current write position. Until 129 samples
        // exist, the method returns 0.
        var micPosition = Microphone.GetPosition(null) - (128 + 1); // go back 128 steps
        if (micPosition < 0)
        {
            return 0;
        }

        recordAudio.clip.GetData(clipSampleData, micPosition);

        float waveMax = 0;
        for (int i = 0; i < clipSampleData.Length; ++i)
        {
            waveMax += Mathf.Pow(clipSampleData[i], 2);
        }

        // 均方
        waveMax = Mathf.Sqrt(waveMax / clipSampleData.Length);

        //超过某个门限的时候，sometime会获取到0，所以进行下缓动
        if (_lastValue > 0)
        {
            // Lets the level fall to at most 60% of the previous reading per call. For example, a
            // previous 0.2 followed by a silent read gives 0.12.
            waveMax = Mathf.Max(waveMax, _lastValue * 0.6f);
        }

        _lastValue = waveMax;

        // The stored _lastValue is the value before this scaling. Worked example: RMS 0.05 becomes
        // 0.0815, its square root is 0.2855, which rounds to 29; on mobile that doubles to 57, and
        // the result is capped at 100.
        waveMax *= 1.63f;

        //开平方根
        waveMax = Mathf.Sqrt(waveMax);

        _cachedLoudness = Mathf.RoundToInt(waveMax * 100);
        if (Application.isMobilePlatform)
        {
            _cachedLoudness *= 2;
        }

        _cachedLoudness = Mathf.Min(_cachedLoudness, 100);
        return _cachedLoudness;
    }
}
