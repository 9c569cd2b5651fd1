/*
 * Drives a FairyGUI voice-recording panel. Init, run from the constructor, picks the "pc" or
 * "mobile" page and wires only that platform's buttons. Every button handler just forwards to a
 * public Action callback, so the owner decides what a click or touch does. The owner calls
 * StartRecord and StopRecord and must call Update every frame to advance the progress bar and
 * countdown. Recording state lives in the view's "state" controller, not in a field. Dispose
 * unhooks the handlers.
 */
using System;
using FairyGUI;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class LowAgeRecordVoice
    {
        private GComponent _view;
        private GButton _btnRecordPC;
        private GButton _btnRecordMobile;
        private GButton _btnCancelVoice;
        private GButton _btnTxt;
        private GButton _btnCapture;
        private Controller _bubbleCtrl;
        public Action OnClickBtnVoicePCCallback;
        public Action OnClickBtnMobileCallback;
        public Action OnClickBtnCancelVoiceCallback;
        public Action OnTouchBeginMobileBtnVoiceCallback;
        public Action OnTouchEndMobileBtnVoiceCallback;
        public Action OnClickCaptureCallback;
        public Action OnClickTextCallback;
        public Action<EventContext> OnTouchMoveMobileBtnVoiceCallback;

        /// <summary>
        /// Used as the divisor in Update. It holds 60 until StartRecord replaces it with the
        /// caller's length.
        /// </summary>
        private float _maxRecordTime = 60f;
        /// <summary>
        /// Seconds elapsed since StartRecord, accumulated from frame deltas in Update.
        /// </summary>
        private float _curRecordTime = 0;
        public LowAgeRecordVoice(GComponent view)
        {
            _view = view;
            Init();
        }

        public bool isMobilePlatform => UnityEngine.Application.isMobilePlatform;
        /// <summary>
        /// Only one platform's buttons are fetched, so the other platform's fields stay null.
        /// Dispose relies on ?. to skip them.
        /// </summary>
        public void Init()
        {
            var platformCtrl = _view.GetController("platform");
            platformCtrl.SetSelectedPage(isMobilePlatform ? "mobile" : "pc");
            _bubbleCtrl = _view.GetController("bubble");
            if(isMobilePlatform)
            {
                InitMobile();
            }
            else
            {
                InitPC();
            }
            // The capture and text buttons are wired on both platforms.
            var btnCapture = _view.GetChild("btnCapture").asButton;
            btnCapture.onClick.Add(OnClickCapture);
            var btnTxt = _view.GetChild("btnTxt").asButton;
            btnTxt.onClick.Add(OnClickText);
        }

        private void OnClickCapture()
        {
            OnClickCaptureCallback?.Invoke();
        }
        private void OnClickText()
        {
            OnClickTextCallback?.Invoke();
        }

        private GTextField _tipPc;
        private void InitPC()
        {
            var btnVoice = _view.GetChild("btnVoice_PC").asButton;
            btnVoice.onClick.Add(OnClickBtnVoicePC);
            _btnRecordPC = btnVoice;
            _btnCancelVoice = _view.GetChild("btnCancelVoice").asButton;
            _btnCancelVoice.onClick.Add(OnClickBtnCancelVoice);
            _tipPc = _view.GetChild("tipPc").asTextField;
        }
        private GTextField _tipMobile;
        private GTextField _coutDownMobile;
        
        private void InitMobile()
        {
            _btnRecordMobile = _view.GetChild("btnVoice_Mobile").asButton;
            _btnRecordMobile.onTouchBegin.Add(OnTouchBeginMobileBtnVoice);
            _btnRecordMobile.onTouchEnd.Add(OnTouchEndMobileBtnVoice);
            _btnRecordMobile.onTouchMove.Add(OnTouchMoveMobileBtnVoice);
            _tipMobile = _view.GetChild("tipMobile").asTextField;
            _coutDownMobile = _view.GetChild("countDownMobile").asTextField;
        }

        /// <summary>
        /// The capture and text buttons are looked up again by child name because Init kept them
        /// only in locals.
        /// </summary>
        public void Dispose()
        {
            _btnRecordPC?.onClick.Remove(OnClickBtnVoicePC);
            _btnCancelVoice?.onClick.Remove(OnClickBtnCancelVoice);
            _btnRecordMobile?.onTouchBegin.Remove(OnTouchBeginMobileBtnVoice);
            _btnRecordMobile?.onTouchEnd.Remove(OnTouchEndMobileBtnVoice);
            _btnRecordMobile?.onTouchMove.Remove(OnTouchMoveMobileBtnVoice);
            var btnCapture = _view.GetChild("btnCapture").asButton;
            btnCapture.onClick.Remove(OnClickCapture);
            var btnTxt = _view.GetChild("btnTxt").asButton;
            btnTxt.onClick.Remove(OnClickText);
        }

        private void OnClickBtnVoicePC()
        {
            OnClickBtnVoicePCCallback?.Invoke();
        }
        private void OnClickBtnCancelVoice()
        {
            OnClickBtnCancelVoiceCallback?.Invoke();
        }

        /// <summary>
        /// The getter compares the "state" controller page, so anything else that changes that page
        /// also changes this value.
        /// </summary>
        public bool IsRecording
        {
            get
            {
                return _view.GetController("state").selectedPage == "Recording";
            }
            // Each set resets the bubble to "blue" and mirrors the flag into the active button's
            // "recording" controller.
            private set
            {
                var controller = _view.GetController("state");
                controller.selectedPage = value ? "Recording" : "Idle";
                BubblePage = "blue";
                if (isMobilePlatform)
                {
                    var mobileController = _btnRecordMobile.GetController("recording");
                    mobileController.selectedPage = value ? "true" : "false";
                }
                else
                {
                    var pcController = _btnRecordPC.GetController("recording");
                    pcController.selectedPage = value ? "true" : "false";
                }
            }
        }
        /// <summary>
        /// Writes only to the current platform's button; Update passes a 0–100 scale.
        /// </summary>
        public void SetPercent(double percent)
        {
            if (isMobilePlatform)
            {
                _btnRecordMobile.GetChild("progress").asProgress.value = percent;
            }
            else
            {
                _btnRecordPC.GetChild("progress").asProgress.value = percent;
            }
        }

        /// <summary>
        /// The bar is zeroed before the state flips, and the timer restarts from 0 for the new
        /// maximum.
        /// </summary>
        public void StartRecord(float maxLength)
        {
            SetPercent(0);
            IsRecording = true;
            _maxRecordTime = maxLength;
            _curRecordTime = 0;
        }

        public void StopRecord()
        {
            IsRecording  = false;
        }

        /// <summary>
        /// Update never stops recording by itself; StopRecord must come from the owner. Elapsed
        /// time grows from Time.deltaTime.
        /// </summary>
        public void Update()
        {
            if(IsRecording)
            {
                // 最大时长为 maxRecordTime
                _curRecordTime += Time.deltaTime;
                // For example, 30 s into a 60 s recording gives 50.
                SetPercent((_curRecordTime/_maxRecordTime)*100);
                // The countdown starts in the last 10 seconds. With a 60 s maximum and 50.3 s
                // elapsed, Ceil(9.7) shows "10秒".
                if(_curRecordTime >= _maxRecordTime -10)
                {
                    var secondsLeft = Mathf.CeilToInt(_maxRecordTime - _curRecordTime);
                    // Once elapsed reaches or passes the maximum, the ceiling is 0 or negative, so
                    // the text stays at "0秒".
                    if(secondsLeft >0)
                    {
                        SetCountDown($"{secondsLeft}秒");
                    } else
                    {
                        SetCountDown("0秒");
                    }
                }
            }
        }

        /// <summary>
        /// On mobile, the target depends on the bubble page: "blue" writes the tip and clears the
        /// countdown field. Any other page writes only the countdown field. On PC the tip always
        /// gets the text.
        /// </summary>
        public void SetCountDown(string tipText )
        {
            if(isMobilePlatform)
            {
                if(_bubbleCtrl.selectedPage == "blue")
                {
                    _tipMobile.text = tipText;
                    _coutDownMobile.text = "";
                } else
                {
                    _coutDownMobile.text = tipText;
                }
            }
            else
            {
                _tipPc.text = tipText;
            }
        }

        private void OnTouchBeginMobileBtnVoice()
        {
            OnTouchBeginMobileBtnVoiceCallback?.Invoke();
        }
        
        private void OnTouchMoveMobileBtnVoice(EventContext context)
        {
            OnTouchMoveMobileBtnVoiceCallback?.Invoke(context);
        }
        
        private void OnTouchEndMobileBtnVoice()
        {
            OnTouchEndMobileBtnVoiceCallback?.Invoke();
        }

        /// <summary>
        /// Always false on PC, where the mobile button is null. Only the vertical offset is tested;
        /// x is ignored.
        /// </summary>
        public bool IsGlobalPointNearBtnRecordMobile(Vector2 globalPoint, float maxDistanceAbove)
        {
            if (_btnRecordMobile == null)
                return false;
            // FairyGUI local y grows downward from the button's top edge, so a negative y lies
            // above the button.
            var p = _btnRecordMobile.GlobalToLocal(globalPoint);
            // 上面直接判定认为在范围内
            if(p.y >= 0 )
            {
                return true;
            }
            // 下面则根据距离参数
            var distance = -p.y;
            // For example, local y of -30 with maxDistanceAbove 50 gives a distance of 30, which
            // returns true.
            return distance <= maxDistanceAbove;
        }

        /// <summary>
        /// Gets and sets the bubble controller's page. The IsRecording setter forces it back to
        /// "blue".
        /// </summary>
        public string BubblePage
        {
            get
            {
                return _bubbleCtrl.selectedPage;
            }
            set
            {
                _bubbleCtrl.SetSelectedPage(value);
            }
        }
    }
}
