/*
 * Downloads one audio clip from a URL and plays it through a shared AudioPlayer, driving a
 * FairyGUI view's play button, progress slider, optional time label and state controllers. The
 * constructor resets the UI through Stop and hooks the slider touch events. Init then subscribes
 * Update to AppModule.onUpdate and starts Play(url), which awaits the download, stores the clip
 * and, when auto-play is on, starts playback. Each frame, Update advances a play-time estimate,
 * syncs the slider and, every half second, the label. When the estimate reaches the clip length it
 * calls Stop and then OnPlayFinish. Pause saves the position in _time so that the private Play
 * resumes from it. Dispose unhooks Update and destroys the clip.
 */
using System;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
public class AudioPlayerControl
{
    private AudioPlayer _audioPlayer = null;
    private AudioClip _audioClip = null;
    private bool _audioReady = false;
    private GButton _btnPlay;
    private float _timePlaying = 0;
    private bool _isPlaying = false;
    private GSlider _sliderBar;
    private int _minutes = 0;
    private int _seconds = 0;
    private GTextField _labTime;
    private string _audioUrl;
    private bool _autoPlay = false;
    private float _time = 0f;
    private Controller _stateCtl;
    private bool _disposed = false;
    private bool _clickStop = false;
    private Controller _playStateCtl;
    public System.Action<string> PlayCallback;
    public System.Action<string> StopCallback;
    public System.Action<string> OnPlayFinish;
    public System.Action<GTextField, float,float> _timeUpdateCallback;
    private int _audioClipLength = 0;

    public string AudioUrl => _audioUrl;
    public bool IsPlaying => _isPlaying;
    public AudioClip AudioClip => _audioClip;
    private float _oneSecond = 0;
    private bool _touchingSlider = false;

    /// <summary>
    /// The view must contain the children "btnPlay" and "progress" and the controller "state". The
    /// "time" child and the "playstate" controller are optional, and the code checks each for null
    /// before using it.
    /// </summary>
    public AudioPlayerControl(GComponent view, AudioPlayer audioPlayer, string url, bool autoPlay = true, bool clickStop = false,System.Action <GTextField, float, float> timeUpdateCallback=null) {
        _audioUrl = url;
        _autoPlay = autoPlay;
        _btnPlay = view.GetChild("btnPlay").asButton;
        _btnPlay.onClick.Set(OnClickBtnPlay);
        _sliderBar = view.GetChild("progress").asSlider;
        _stateCtl = view.GetController("state");
        _clickStop = clickStop;
        _timeUpdateCallback = timeUpdateCallback;
        
        //创建时播放状态为stop
        _playStateCtl = view.GetController("playstate");

        var objTimeLabel = view.GetChild("time");
        if (objTimeLabel != null)
            _labTime = objTimeLabel.asTextField;

        // This runs before _audioPlayer is assigned, so the null-conditional skips StopSound. Stop
        // needs _btnPlay and _sliderBar to be set already. Here it only resets the button, slider
        // and label (to "00:00", since _audioClipLength is 0) and sets playstate to "stop".
        Stop(false, false);

        _audioPlayer = audioPlayer;
        // A listener is added to the view's game object only when the scene has none, because
        // Unity plays sound only through an AudioListener.
        AudioListener listener = UnityEngine.Object.FindObjectOfType<AudioListener>();
        if (listener == null)
            view.displayObject.gameObject.AddComponent<AudioListener>();

        InitSliderEvent();
        Init();
    }

    public void Init() {
        // Init is already called from the constructor, so calling it again adds a second Update
        // subscription and restarts the download.
        AppModule.onUpdate += this.Update;
        if(!string.IsNullOrEmpty(_audioUrl))
            Play(_audioUrl);
    }

    public void Dispose() {
        AppModule.onUpdate -= this.Update;
        _audioPlayer.StopSound(_audioUrl);
        if (_audioClip != null)
            UnityEngine.Object.Destroy(_audioClip);
        _audioClip = null;
        // The _disposed flag makes a pending Play(url) destroy its clip when the download returns.
        // Stop(true) then skips the UI resets but still sets playstate and fires StopCallback.
        _disposed = true;
        Stop(true);
    }

    private void UpdateTimeLabel() {
        if (_labTime == null)
            return;
        // Remaining seconds are truncated and then increased by 1. For example, length 125.4 and
        // time 10.2 give 115 + 1 = 116, shown as "01:56".
        int remainTimeS = (int)(_audioClip.length - _audioPlayer.time) + 1;
        _minutes = remainTimeS / 60;
        _seconds = remainTimeS % 60;
        _labTime.text = string.Format("{0:00}:{1:00}", _minutes, _seconds);
        _timeUpdateCallback?.Invoke(_labTime, _audioPlayer.time, _audioClip.length);
    }

    /// <summary>
    /// The slider is a 0–100 percentage. For example, 30 s into a 120 s clip gives 25.
    /// </summary>
    private void Update() {
        if (!_isPlaying|| _audioClip == null)
            return;
        
        // The estimate takes the larger of the summed frame time and the player's reported time,
        // so the finish check never lags behind the player.
        _timePlaying += Time.deltaTime;

        //Time.deltaTime在电脑上是60帧一次0.0167多一点，但是在手机上不同设备不同
        if (_audioPlayer.time > _timePlaying)
            _timePlaying = _audioPlayer.time;

        //滑动条处于滑动过程进度应该是用户滑动的位置，不应该偷偷改化
        if (!_touchingSlider)
            _sliderBar.value = _audioPlayer.time / _audioClip.length * 100;

        if (_labTime != null)
        {
            // Subtracting 0.5 instead of zeroing keeps the overshoot. For example, 0.52 leaves
            // 0.02, so refreshes stay on a half-second rhythm.
            _oneSecond += Time.deltaTime;
            if (_oneSecond >= 0.5)
            {
                _oneSecond -= 0.5f;
                UpdateTimeLabel();
            }
        }

        // Stop resets the UI and position before OnPlayFinish is called, so a handler that starts
        // new playback is not undone.
        if (_timePlaying >= _audioClip.length) {
            Stop();
            OnPlayFinish?.Invoke(_audioUrl);
        }
    }

    /// <summary>
    /// Pass dispose=true to skip the UI resets; Dispose uses this. Pass disposeAudioClip=true to
    /// destroy the current clip; Play(url) uses this before it loads a new one. Resetting _time
    /// makes the next Play start from 0.
    /// </summary>
    public void Stop(bool dispose = false, bool disposeAudioClip = false) {
        _isPlaying = false;
        _oneSecond = 0;
        _time = 0f;
        _audioPlayer?.StopSound(_audioUrl);
        if (disposeAudioClip && _audioClip != null)
        {
            UnityEngine.Object.Destroy(_audioClip);
            _audioClip = null;
        }
        
        if (!dispose) {
            if (_labTime != null)
            {
                // The label shows the full length in rounded-up seconds. For example, 126 gives
                // "02:06".
                _minutes = _audioClipLength / 60;
                _seconds = _audioClipLength % 60;
                _labTime.text = string.Format("{0:00}:{1:00}", _minutes, _seconds);
                _timeUpdateCallback?.Invoke(_labTime, 0f, _audioClip?.length??0f);
            }
            _btnPlay.selected = false;
            _sliderBar.value = 0;
        }
        
        _playStateCtl?.SetSelectedPage("stop");

        _timePlaying = 0;
        StopCallback?.Invoke(_audioUrl);
    }

    /// <summary>
    /// This reads the button's selected state. Selected starts playback. Unselected pauses, or
    /// stops when clickStop is set. Until a clip has loaded, the button is forced back off.
    /// </summary>
    private void OnClickBtnPlay() {
        if (!_audioReady)
        {
            _btnPlay.selected = false;
            return;
        }
        if (_btnPlay.selected)
        {
            Play();
        }
        else
        {
            if(!_clickStop)
                Pause();
            else
                Stop(false);
        }
    }

    /// <summary>
    /// Calling Pause twice does nothing the second time. The saved _time is the resume point for
    /// the next Play.
    /// </summary>
    public void Pause() {
        if (!_isPlaying)
            return;
        
        _playStateCtl?.SetSelectedPage("pause");
        _audioPlayer.Pause();
        _isPlaying = false;
        _time = _audioPlayer.time;
        _btnPlay.selected = false;
    }

    /// <summary>
    /// This does not check the current state. It sets the flag and asks the player to resume.
    /// </summary>
    public void UnPause() {
        _playStateCtl?.SetSelectedPage("playing");
        _isPlaying= true;
        _audioPlayer.UnPause();
    }

    public float time {
        get {
            // This reads the shared player's position, which is not specific to this control's
            // URL.
            return _audioPlayer.time;
        }
    }

    public bool isPlaying
    {
        get
        {
            // This reports the shared player's state, which can differ from IsPlaying, this
            // control's own flag.
            return _audioPlayer.IsPlaying;
        }
    }

    /// <summary>
    /// Playback starts at _time: 0 after Stop, or the saved position after Pause or a slider seek.
    /// </summary>
    private void Play() {
        _playStateCtl?.SetSelectedPage("playing");
        _isPlaying = true;
        _audioPlayer.Play(_audioUrl, _audioClip, _time);
        PlayCallback?.Invoke(_audioUrl);
    }

    private void UpdateAudioTime() {
        if (_audioClip != null) {
            float audioClipLength = _audioClip.length;
            // For example, a 120 s clip with the slider at 50 gives 60 s. At 100 the clamp gives
            // 119.9, keeping the seek short of the end.
            float targetTime = audioClipLength * (float)_sliderBar.value * 0.01f;
            targetTime = Mathf.Min(targetTime, _audioClip.length-0.1f);
            _audioPlayer.time = targetTime;
            // Setting _timePlaying restarts the finish check from the new position. Setting _time
            // makes a paused control resume there.
            _timePlaying = targetTime;
            _sliderBar.value = targetTime / _audioClip.length * 100;
            _time = targetTime;
            UpdateTimeLabel();
        }
    }

    /// <summary>
    /// The touch x is divided by the slider width and clamped to 0–1, then scaled to 0–100. For
    /// example, x=150 on a 300-wide slider gives 50. CaptureTouch keeps move and end events coming
    /// while the finger leaves the slider. _touchingSlider stops Update from overwriting the value
    /// during the drag.
    /// </summary>
    protected virtual void InitSliderEvent() {
        _sliderBar.onTouchBegin.Set((EventContext context) => {
            context.CaptureTouch();
            var evt = context.inputEvent;
            var pos = _sliderBar.GlobalToLocal(new Vector2(evt.x, evt.y));
            float maxWidth = _sliderBar.width;
            float targetPos = Mathf.Clamp01((float)(pos.x / maxWidth));
            _sliderBar.value = (double)(targetPos * 100f);
            _touchingSlider = true;
            UpdateAudioTime();
        });

        _sliderBar.onTouchMove.Set((EventContext context) => {
            var evt = context.inputEvent;
            var pos = _sliderBar.GlobalToLocal(new Vector2(evt.x, evt.y));
            float maxWidth = _sliderBar.width;
            float targetPos = Mathf.Clamp01(pos.x / maxWidth);
            _sliderBar.value = targetPos * 100f;
            UpdateAudioTime();
        });

        _sliderBar.onTouchEnd.Set((EventContext context) => {
            _touchingSlider = false;
            UpdateAudioTime();
        });
    }

    /// <summary>
    /// This is async void, so callers cannot await it. The previous clip is destroyed first, and
    /// both controllers show "loading" until the download finishes.
    /// </summary>
    public async void Play(string url)
    {
        _audioReady = false;
        _audioClipLength = 0;
        Stop(false, true);
        _stateCtl.SetSelectedPage("loading");
        _playStateCtl?.SetSelectedPage("loading");
        _audioUrl = url;
        AudioClip audioClip = await WebRequestUtil.GetAudioClip(url, AudioType.MPEG);
        //请求完成后，如果url已经变化了，直接丢弃
        if (url != _audioUrl || _disposed)
        {
            UnityEngine.Object.Destroy(audioClip);
            return;
        }
        // A null clip leaves _audioReady false and the state at "loading", so play clicks stay
        // ignored.
        if (audioClip != null && !_disposed) 
        {
            // The length is rounded up for the stopped label. For example, 125.4 becomes 126.
            _audioClipLength = Mathf.CeilToInt(audioClip.length);
            _audioReady = true;
            _audioClip = audioClip;
            _playStateCtl?.SetSelectedPage("loading");
            _stateCtl.SetSelectedPage("success");
            UpdateTimeLabel(); //先更新ui上显示的长度再开始播放，防止播放时间过程ui闪一下。
            if (_autoPlay) {
                _btnPlay.selected = true;
                Play();
            }
        }
    }
}
}
