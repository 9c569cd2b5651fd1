/*
 * Shows the live-course quiz overlay and drives it through start, submit and timeout states.
 * OnRegister plays the start animation and tells other views to turn the stage off and the quiz
 * on; OnRemove reverses both. Start notifications replay the start animation, while Submit and
 * OutOfTime go through LeaveQuiz. LeaveQuiz begins a web view capture, sets the result state and
 * plays the end animation. CloseWindow ends that capture and hides the window, with a 2-second
 * fallback if the animation never completes.
 */
using FairyGUI;
using FairyGUI.Utils;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

using VeryFS.Utilities.Async;


namespace Scripts.Hotfix
{
	/// <summary>
	/// Binds this mediator to the named quiz window, with isMulti set to false.
	/// </summary>
	[View("PopupLiveCourseQuiz.MultiWindowMain", isMulti:false)]
	public class PopupLiveCourseQuizMediator: VeryMediator
	{
	    private PopupWindow window => this.ViewComponent as PopupWindow;
		public override string MediatorName { get { return "PopupLiveCourseQuizMediator"; } }
 
		private Controller stateCtrl;
		private GComponent quizStartAnim;
		private GComponent quizEndAnim;
		private Transition quizStartTrans;
		private Transition quizEndTrans;

		/// <summary>
		/// Throttle for the return button. Example: a click at 10.0 s passes; one at 11.5 s is 1.5
		/// &lt; 2 and is refused without resetting the timestamp, so a click at 12.1 s passes.
		/// </summary>
		private float lastReturnBtnClickTime = 0f;
		private float btnReturnClickInterval = 2f;

	    /// <summary>
	    /// These defaults are replaced in OnCreate by the scene's UIContentScaler design resolution
	    /// when one exists.
	    /// </summary>
	    private float designWidth = 1920f;
        private float designHeight = 1080f;

        public override void OnCreate()
        {
            window.onShowAnimation = (pop) => {};
            (this.ViewComponent as GObject).MakeFullScreen();
            var component = window.contentPane;

            stateCtrl = component.GetController("state");

            component.GetChild("btnReturn").asButton.onClick.Add(() =>
            {
                if (Time.realtimeSinceStartup - lastReturnBtnClickTime < btnReturnClickInterval)
                {
                    Facade.ShowHint("请不要快速点击", true);
                    return;
                }
                else if (PopupLoadingMediator.IsVisible)
                {
                    // While the loading popup is visible, return is refused and the click
                    // timestamp is left unchanged.
                    Facade.ShowHint("正在加载课程中，请稍后...", true);
                    return;
                }
                lastReturnBtnClickTime = Time.realtimeSinceStartup;

                VeryFacade.Instance.SendNotificationImmediately("EVT_SET_MORTON_AIGC_H5_BLUR", false); // 关闭问答窗口之前关闭模糊

                Facade.SendNotification("EVT_LIVE_COURSE_MORTON_QUIZ_EXIT_LIVE");
            }
            );

            var uiContentScaler = GameObject.FindObjectOfType<UIContentScaler>();
            if(uiContentScaler != null)
            {
                // info, design supposed to be 1920*1080
                designWidth = uiContentScaler.designResolutionX;
                designHeight = uiContentScaler.designResolutionY;
            }

            // The null-conditional lookups leave the transitions null when a child is missing;
            // OnQuizStart and LeaveQuizCore check for that.
            quizStartAnim = component.GetChild("quizStart")?.asCom;
            quizEndAnim = component.GetChild("quizEnd")?.asCom;

            quizStartTrans = quizStartAnim?.GetTransition("start");
            quizEndTrans = quizEndAnim?.GetTransition("hide");
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // The start animation plays before the stage-off and quiz-on notifications are sent.
            OnQuizStart();
            Facade.SendNotificationImmediately("EVT_LIVE_COURSE_SET_STAGE_VIEW_ENABLE", false);
            Facade.SendNotification("EVT_LIVE_COURSE_QUIZ_TOGGLE", true);
        }

        public override void OnRemove()
        {
            base.OnRemove();
            Facade.SendNotification("EVT_LIVE_COURSE_SET_STAGE_VIEW_ENABLE", true);
            Facade.SendNotification("EVT_LIVE_COURSE_QUIZ_TOGGLE", false);
            Dispose();
        }

        private static readonly string[] notificationInterests =
        {
            "EVT_LIVE_COURSE_QUIZ_STATE_CHANGE", "EVENT_LIVE_ROOM_NET_ERROR",
        };

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            base.HandleNotification(notification);

            switch (notification.Name)
            {
                case "EVT_LIVE_COURSE_QUIZ_STATE_CHANGE":
                    // The body must be a boxed LiveCourseMortonQuizStatus, or the cast throws.
                    OnQuizStatusChange((LiveCourseMorton.LiveCourseMortonQuizStatus)notification.Body);
                    break;
                case "EVENT_LIVE_ROOM_NET_ERROR":
                    // On a network error, a tips popup offers a reconnect whose callback sends the
                    // refresh notification.
                    var cb = new System.Action(() =>
                    {
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_NET_ERROR_REFRESH");
                    });
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_TIPS", new object[] { "直播已断开，请检查网络后重连！", cb, "重连" });
                    break;
            }
        }

        private void OnQuizStatusChange(LiveCourseMorton.LiveCourseMortonQuizStatus state)
        {
            switch (state)
            {
                case LiveCourseMorton.LiveCourseMortonQuizStatus.Start:
                    OnQuizStart();
                    break;
                case LiveCourseMorton.LiveCourseMortonQuizStatus.Submit:
                    OnQuizStop();
                    break;
                case LiveCourseMorton.LiveCourseMortonQuizStatus.OutOfTime:
                    OnQuizOutOfTime();
                    break;
                default:
                    Debug.LogError($"[Live Course] [Quiz Window] OnQuizStatusChange unknown state {state}");
                    break;
            }
        }

        private void OnQuizStart()
        {
            // Caches the flag at start; LeaveQuizCore reads it later to close without the end
            // animation.
            _disableAqa = SafeGetDisableAqa();
            if(_disableAqa) 
                Debug.Log($"[Live Course] [Quiz Window] OnQuizStart disableAqa");
            else
            {
                Debug.Log($"[Live Course] [Quiz Window] play start quiz anim.");
                if (quizStartTrans == null)
                {
                    Debug.Log("[Live Course] [Quiz Window] no start quiz anim, skip.");
                    Dispose();
                    return;
                }
                // State 1 lasts while the start animation plays, and Dispose returns it to 0 when
                // the animation completes.
                stateCtrl.selectedIndex = 1;
                quizStartTrans.Play(new PlayCompleteCallback(() =>
                {
                    Debug.Log("[Live Course] [Quiz Window] start quiz anim end.");
                    Dispose();
                })
            );
            }
        }
        private void OnQuizStop()
        {
            // Index 2 becomes the state controller value for a submitted quiz, and 3 (below) for a
            // timeout.
            LeaveQuiz(2);
        }
        private void OnQuizOutOfTime()
        {
            LeaveQuiz(3);
        }

        private async void LeaveQuiz(int index)
        {
            Debug.Log($"[Live Course] [Quiz Window] Leave quiz. reason: {index}.");
            // A hidden window skips the capture and the animation and only resets the state.
            if(!window.isShowing)
            {
                Debug.Log($"[Live Course] [Quiz Window] Window is hide, skip anim.");
                Dispose();
                return;
            }

            
            // The finally block means LeaveQuizCore runs whether the capture succeeds or throws.
            try
            {
                await UIUtil.BeginCaptureWebView(this);
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[Live Course] [Quiz Window] Capture web error: {e.Message}. trace: {e.StackTrace}");
                Dispose();
                window.Hide();
            }
            finally
            {
                LeaveQuizCore(index);
            }

        }

        private bool _disableAqa;

        private bool SafeGetDisableAqa()
        {
            var result = false;
            try
            {
                // Any exception while reading the proxy or its current quiz node yields false.
                result = (Facade.RetrieveProxy("AppProxy") as AppProxy).currentQuizNode.daqa;
            }
            catch(System.Exception e)
            {
                Debug.LogError($"[Live Course] [Quiz Window] try get disableAqa error: {e.Message}");
                result = false;
            }
            return result;
        }

        private async void LeaveQuizCore(int index)
        {
            if(_disableAqa)
            {
                Debug.Log($"[Live Course] [Quiz Window] disableAqa when LeaveQuiz");
                CloseWindow();
                return;
            }

            // The submit or timeout state is set before the short delay and the end animation.
            stateCtrl.selectedIndex = index;
            // 避免界面上的元素未能及时刷新
            await FSTask.Delay(100);

            // 防止状态不同步（有网络延迟等原因），增加超时判定
            if (quizEndTrans != null)
            {
                Debug.Log("[Live Course] [Quiz Window] Play end quiz anim start.");
                quizEndTrans.Play(new PlayCompleteCallback(() =>
                {
                    Debug.Log("[Live Course] [Quiz Window] Play end quiz anim end.");

                    CloseWindow();
                })
            );
                // Fallback: if the window is still showing 2000 ms after the end animation starts,
                // it is closed here. If the callback already closed it, isShowing is false and
                // nothing repeats.
                await FSTask.Delay(2000);
                if(window.isShowing)
                {
                    Debug.Log("[Live Course] [Quiz Window] Quiz anim out of time.");
                    CloseWindow();
                }
            }
            else
            {
                Debug.Log("[Live Course] [Quiz Window] anim error skip.");
                CloseWindow();
            }
        }

        /// <summary>
        /// Only resets the state controller to 0; no resources are released.
        /// </summary>
        private void Dispose()
        {
            stateCtrl.selectedIndex = 0;
        }
        
        private void CloseWindow()
        {
            // Ends the capture begun in LeaveQuiz before resetting state and hiding the window.
            UIUtil.EndCaptureWebView(this);
            Dispose();
            window.Hide();
        }
    }
}
