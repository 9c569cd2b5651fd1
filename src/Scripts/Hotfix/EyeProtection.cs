/*
 * Times how long the user has been in the app with focus, with no pause and no lock screen, and
 * opens an eye-care popup once that time passes a threshold in seconds. The single instance is
 * created on first access. Init zeroes the counters, sets InTiming, fetches the app and course
 * proxies and hooks OnUpdate to the app's per-frame update; Dispose sets None and removes the
 * hook. Status moves InTiming, then Active when time runs out, then Show when the popup opens;
 * Reset returns it to InTiming. Init must run before the first update, because OnUpdate reads both
 * proxies.
 */
using Scripts.Hotfix.Proxies;
using System.Collections.Generic;
using System.IO;
using Dravilix.Morton3D.Runtime;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class EyeProtection
    {
        public static EyeProtection Instance
        {
            get
            {
                // The private constructor runs here, on first access, so the threshold override
                // file is read only once per process.
                if (_instance == null) _instance = new EyeProtection();
                return _instance;
            }
        }

        private static EyeProtection _instance;
        private AppProxy _appProxy;
        private CourseProxy _courseProxy;
        private EEyeProtectonStatus _eyeProtectonStatus = EEyeProtectonStatus.None;
        private float _duration = 0f;
        public float LifeTime;
        /// <summary>
        /// The default threshold is in seconds, because OnUpdate compares it with summed
        /// Time.deltaTime; both platform branches give 2400, and the constructor may replace it.
        /// </summary>
        private float MaxTime = RuntimePlatform.IPhonePlayer == UnityEngine.Application.platform ? 2400 : 2400; //护眼模式触发时间
        private float _1SecondTimer = 0f;
        /// <summary>
        /// Any object can act as a pause key. Membership uses List.Contains, so equal objects count
        /// as the same key.
        /// </summary>
        private List<object> _pauseContexts = new List<object>(); // 护眼模式暂停上下文控制，可以使用任何值

        /// <summary>
        /// 暂停上下文集合
        /// </summary>
        private List<object> PauseContexts => _pauseContexts;

        /// <summary>
        /// 护眼模式状态
        /// </summary>
        public EEyeProtectonStatus EyeProtectonStatus
        {
            get => _eyeProtectonStatus;
            set
            {
                Debug.Log($"[Eye Protect] {_eyeProtectonStatus} -> {value}");
                _eyeProtectonStatus = value;
            }
        }
        
        //添加暂停护眼模式
        public void AddPauseContext(object context)
        {
            // Adding a key that is already present does nothing, so one RemovePauseContext undoes
            // any number of adds of the same key.
            if (!PauseContexts.Contains(context))
            {
                PauseContexts.Add(context);
                return;
            }
        }

        //移除暂停护眼模式
        public void RemovePauseContext(object context)
        {
            if (PauseContexts.Contains(context))
            {
                PauseContexts.Remove(context);
                return;
            }
        }
        

        private EyeProtection()
        {
            // The file must hold one integer. For example "60" sets a 60 second threshold, and
            // surrounding whitespace is allowed by int.TryParse. A missing file or non-numeric
            // text keeps the default.
            string path = UnityEngine.Application.persistentDataPath + "/eyeProtection.txt";
            if (File.Exists(path))
            {
                var text = File.ReadAllText(path);
                if (int.TryParse(text, out int maxTime))
                {
                    MaxTime = maxTime;
                }
            }
        }

        public void Init()
        {
            _duration = 0f;
            _1SecondTimer = 0f;
            EyeProtectonStatus = EEyeProtectonStatus.InTiming;

            // The proxies are looked up by name and cast with as, so a wrong name leaves a null
            // that OnUpdate would dereference.
            _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            _courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            
            // Dispose removes one handler, so each Init needs a matching Dispose, or OnUpdate runs
            // more than once per frame.
            AppModule.onUpdate += OnUpdate;
        }

        public void Dispose()
        {
            // Setting None also makes the OnUpdate check fail, even if the handler were still
            // attached.
            EyeProtectonStatus = EEyeProtectonStatus.None;

            AppModule.onUpdate -= OnUpdate;
        }

        private void OnUpdate()
        {
            // Time counts only while there are no pause keys, the status is InTiming or Active,
            // the window has focus and the course lock screen is off.
            var check = (PauseContexts.Count <= 0 && (EyeProtectonStatus != EEyeProtectonStatus.None && EyeProtectonStatus != EEyeProtectonStatus.Show)) && UnityEngine.Application.isFocused && !_courseProxy.lockScreenData.LockScreen;

            if (!check)
            {
                return;
            }

            // Paused, unfocused or locked time is skipped rather than lost, so the total resumes
            // from where it stopped.
            _duration += Time.deltaTime;

            _1SecondTimer += Time.deltaTime;
            if (_1SecondTimer > 1.0f)
            {
                // Subtracting one second keeps the overshoot instead of dropping it: 1.02 becomes
                // 0.02.
                _1SecondTimer--;
            }

            if (_duration > MaxTime)
            {
                // Once the time runs out, the status stays Active and the screen check below is
                // retried every frame until one of the listed screens is open.
                if (EyeProtectonStatus == EEyeProtectonStatus.InTiming) EyeProtectonStatus = EEyeProtectonStatus.Active;

                if (EyeProtectonStatus == EEyeProtectonStatus.Active)
                {
                    if (_appProxy.Status == AppStatus.Lobby || _appProxy.Status == AppStatus.ClassCenter_Unit || _appProxy.Status == AppStatus.ClassCenter_Chapter ||
                        _appProxy.Status == AppStatus.MyWorksView || _appProxy.Status == AppStatus.ExtensionsView ||
                        _appProxy.Status == AppStatus.CreativeSpaceView || _appProxy.Status == AppStatus.FreeCreationView ||
                        _appProxy.Status == AppStatus.WrongQuestionBook || _appProxy.Status == AppStatus.UnitFinish || _appProxy.Status == AppStatus.LiveClassList)
                    {
                        // The call is not awaited. The async method runs up to its first await at
                        // once and sets Show there, so the popup is not requested again on the
                        // next frame.
                        ShowEyeProtectionView();
                    }
                    else if (_appProxy.IsFreeCreation && _appProxy.Status == AppStatus.InIDE)
                    {
                        ShowEyeProtectionView();
                    }
                }
            }

            if (EyeProtectonStatus == EEyeProtectonStatus.Show)
            {
                LifeTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// Call this after the popup ends: it clears LifeTime and both counters and sets InTiming,
        /// so OnUpdate starts counting from zero again.
        /// </summary>
        public void Reset()
        {
            LifeTime = 0f;
            _duration = 0f;
            _1SecondTimer = 0f;

            EyeProtectonStatus = EEyeProtectonStatus.InTiming;
        }

        //护眼相关提醒显示函数
        public async FSTask ShowEyeProtectionView(bool wait = false, bool fadeEffect = false, object context = null)
        {
            // Any pause key blocks the popup completely and leaves the status unchanged, so a
            // later call can still show it.
            if (PauseContexts.Count > 0)
            {
                return;
            }

            LifeTime = 0f;

            // Show is set before the fade and frame waits, so OnUpdate stops counting and cannot
            // open a second popup during that time.
            EyeProtectonStatus = EEyeProtectonStatus.Show;
            
            if (fadeEffect)
            {
                await AVGStage.Instance.DoFade(true, context);
            }
           
            await new WaitForEndOfFrame().AsTask();
            await new WaitForEndOfFrame().AsTask();

            // With wait false the window request is fire-and-forget. With wait true the fade-out
            // is started first and then the window task is awaited, so the fade runs while the
            // window opens. Either way, the task's result is not used.
            if (!wait)
            {
                VeryFacade.Instance.ShowWindowAsync("PopupEyecareView.Common");
                #pragma warning disable 4014
                if (fadeEffect)
                {
                    AVGStage.Instance.DoFade(false);
                }
                #pragma warning restore 4014
            }
            else
            {
                var task = VeryFacade.Instance.ShowWindowAsync("PopupEyecareView.Common");
                //fade Dont wait!
                #pragma warning disable 4014
                if (fadeEffect)
                {
                    AVGStage.Instance.DoFade(false);	
                }
                #pragma warning restore 4014
                var startIndex = await task;
            }
        }
    }
}
