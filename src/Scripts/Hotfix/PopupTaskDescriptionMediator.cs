/*
 * Shows a full-screen description of the current challenge task, with buttons to start the
 * challenge or just continue, and a speaker button that plays or stops the task's stem audio.
 * OnCreate caches the controllers and text fields, and OnRegister fills them from the CGS data
 * each time the popup opens. The view switches to challenge mode for starred items, and a
 * CMD_GOTO_NEXT_TASK notification closes it. Any audio still playing is stopped when the mediator
 * is removed.
 */
using VeryFS.Framework.Runtime;
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using Scripts.Application.Models;
using Cysharp.Threading.Tasks;
using VeryFS.Utilities.Async;
using Newtonsoft.Json;

namespace Scripts.Hotfix
{
    [View("PopupTaskDescription.ChuangGuanSai", 0)]
    public class PopupTaskDescriptionMediator : VeryMediator
    {
        public override string MediatorName => "PopupTaskDescriptionMediator";
        private GComponent _mainView;

        private AppProxy _appProxy;
        private CGSData _cgsData;

        private GTextField _labTaskDesc;
        private GTextField _labNormalTaskDesc;
        private Controller _isContinueC;
        private Controller _speakerC;
        private Controller _titleModeC;
        private GComponent _btnSpeaker;

        public override void OnCreate()
        {
            ViewComponent.MakeFullScreen();
            _mainView = ViewComponent.GetChildAt(0).asCom;
            _isContinueC = _mainView.GetController("isContinue");
            _titleModeC = _mainView.GetController("titleMode");
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            _labTaskDesc = _mainView.GetChild("labTaskChallenge").asTextField;
            _labNormalTaskDesc = _mainView.GetChild("labTaskNormal").asTextField;

            var btnChallenge = _mainView.GetChild("btnChallenge").asButton;
            btnChallenge.onClick.Set(() =>
            {
                Hide();
                // The popup is hidden before the notification is sent, so the challenge begins
                // with it already closed.
                Facade.SendNotification("CGS_BEGIN_CHALLENGE");
            });

            var btnContinue = _mainView.GetChild("btnContinue").asButton;
            btnContinue.onClick.Set(() =>
            {
                Hide();
            });

            var btnSpeaker = _mainView.GetChild("btnVoice").asButton;
            btnSpeaker.onClick.Set(OnClickSpeaker);
            _speakerC = btnSpeaker.GetController("speak");

            _btnSpeaker = btnSpeaker;
        }

        /// <summary>
        /// Non-null only while stem audio started here is playing; it is the flag for whether a
        /// speaker click stops or plays.
        /// </summary>
        private ISoundInstance _stemSound = null;
        void OnClickSpeaker()
        {
            // The speaker page flips on every click, even when no stem audio exists.
            if (_speakerC.selectedPage == "false")
            {
                _speakerC.SetSelectedPage("true");
            }
            else
            {
                _speakerC.SetSelectedPage("false");
            }

            // A second click stops the playing sound instead of starting another one over it.
            if (_stemSound != null)
            {
                _stemSound.Stop();
                _stemSound = null;
            }
            else if (_cgsData.QuestionInfo != null && _cgsData.QuestionInfo.stemAudio != null)
            {
                _stemSound = AudioModule.PlaySound(_cgsData.QuestionInfo.stemAudio.GetResourcePath());
            }
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            var scratchProxy = Facade.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
            _cgsData = scratchProxy.GetCGSData();
            // The speaker button is hidden when the question has no stem audio.
            _btnSpeaker.visible = _cgsData.QuestionInfo.stemAudio != null;
            _titleModeC.SetSelectedPage("tongGuan");
            var normalDes = _cgsData.TaskDescriptionObj.normalDes;
            // normalDes must contain at least one entry here.
            _labNormalTaskDesc.text = normalDes[0];
            string challengeDes = "";
            var item = _cgsData.GetItemDataByUnitId(_cgsData.LearningLevelId, _cgsData.GetLearningUnit().unitId);
            // Only star types "1", "2", "3" and "3plus" switch to challenge mode; any other type
            // keeps "tongGuan" and leaves the challenge text empty.
            switch (item.starType)
            {
                case "1":
                case "2":
                case "3":
                case "3plus":
                    _titleModeC.SetSelectedPage("challenge");
                    // Each normal line is followed by a newline and then plusDes is appended:
                    // ["A","B"] and "C" give "A\nB\nC".
                    foreach (var text in normalDes)
                    {
                        challengeDes += text + "\n";
                    }
                    challengeDes += _cgsData.TaskDescriptionObj.plusDes;
                    break;
            }
            _labTaskDesc.text = challengeDes;
            _isContinueC.SetSelectedPage(_cgsData.ChallengeFlag ? "true" : "false");
            // The speaker page is reset on every opening, so it starts at "false".
            _speakerC.SetSelectedPage("false");
        }

        public override void OnRemove()
        {
            // Stopping here keeps stem audio from playing on after the popup is gone.
            if (_stemSound != null)
            {
                _stemSound.Stop();
                _stemSound = null;
            }
            base.OnRemove();
        }

        private void Hide()
        {
            (ViewComponent as PopupWindow).Hide();
        }

        static readonly string[] notificationInterests = new[]
        {
            "CMD_GOTO_NEXT_TASK",
        };

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification() {1}", MediatorName, notification.Name);
            switch (notification.Name)
            {
                case "CMD_GOTO_NEXT_TASK":
                    this.Hide();
                    break;
            }
        }
    }
}
