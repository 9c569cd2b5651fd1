/*
 * Runs an overlay inside a live-room view that can show a question panel, an answer-result panel
 * and a red-envelope popup. OnCreate builds the overlay from the "Main" UI package, wires the
 * option list, the buttons and header dragging, and collects anchor objects. OnRegister then hides
 * every panel and places the question panel at the anchor the subclass picks. HandleNotification
 * reacts to the two open events by filling the question list or the envelope fields and sending
 * analytics events. Panel visibility changes go through UpdateOverlay, which shows the root while
 * any panel is visible and announces changes in root visibility.
 */
using System.Collections.Generic;
using DG.Tweening;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix {
    public class LiveOverlayBaseMediator : VeryMediator {
        /// <summary>
        /// ListNotificationInterests returns these names, and HandleNotification acts only on these
        /// two.
        /// </summary>
        private static readonly string[] notificationInterests = new string[] {
            "EVENT_LIVE_ROOM_OPEN_QUESTION",
            "EVENT_LIVE_ROOM_OPEN_REDENVELOPE",
        };

        public override string MediatorName => "LiveOverlayMediator";
        /// <summary>
        /// OnRegister uses this as an index into _questionAnchors, so the overlay must contain more
        /// anchors than this index.
        /// </summary>
        protected virtual int questionAnchorIdx => 0;
        
        // 问题
        private GComponent _rootOverlay;
        private GObject _overlayBg;
        private GComponent _questionModule;
        private GList _questionList;
        private Controller _questionTypeCtrl;
        private Controller _questionSelectionCtrl;
        private LRQuestionData _questionData;
        
        /// <summary>
        /// Set only the first time a question becomes visible, so the position recorded then is not
        /// replaced by later questions.
        /// </summary>
        private bool _questionModuleOriginPosRecorded;
        private Vector2 _questionModuleOriginPos;
        /// <summary>
        /// Root children whose names start with "questionAnchor", kept in child order, which gives
        /// each index its meaning.
        /// </summary>
        private GObject[] _questionAnchors;

        // 红包
        private GComponent _redEnvelopeModule;
        private Transition _openEnvelopeAnim;
        private Transition _popupEnvelopeAnim;
        private GLoader _envelopeAvatar;
        private GTextField _envelopeNickName;
        private GTextField _envelopeRewardNum;
        
        private GComponent _answerResultModule;
        private Transition _answerAnim;
        private AppProxy m_proxy;
        /// <summary>
        /// Amount from the last envelope notification, kept so the open button's tracking event can
        /// report it.
        /// </summary>
        private int m_red_envelope_num;
        /// <summary>
        /// Question from the last state-0 notification; the result branch reads its type and option
        /// text, because _questionData is replaced by the result notification.
        /// </summary>
        private LRQuestionData m_last_question;

        public override void OnCreate()
        {
            GComponent root = UIPackage.CreateObject("Main", "LiveChatOverlay").asCom;
            m_proxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            // The size relation keeps the overlay the same size as the view component.
            root.AddRelation(ViewComponent, RelationType.Size);
            ViewComponent.AddChild(root);
            _rootOverlay = root;
            _overlayBg = _rootOverlay.GetChild("bg");
            
            _questionModule = root.GetChild("question").asCom;
            _questionList = _questionModule.GetChild("listQuestion").asList;
            _questionList.itemRenderer = OnFillQuestionItem;
            _questionList.onClickItem.Add(OnClickQuestionItem);
            // Turns off touch scrolling, so the list is resized to fit its options instead.
            _questionList.scrollPane.touchEffect = false;
            _questionTypeCtrl = _questionModule.GetController("type");
            _questionSelectionCtrl = _questionModule.GetController("state");
            _questionModule.GetChild("okButton").onClick.Add(OnSubmitAnswer);

            _answerResultModule = root.GetChild("answerResult").asCom;
            _answerAnim = root.GetTransition("showAnswer");

            GComponent header = _questionModule.GetChild("frame").asCom;
            // Hides only the question panel; UpdateOverlay then decides whether the root stays
            // visible.
            header.GetChild("closeButton").onClick.Add(() => {
                _questionModule.visible = false;
                UpdateOverlay();
            });

            _redEnvelopeModule = root.GetChild("envelope").asCom;
            _openEnvelopeAnim = _redEnvelopeModule.GetTransition("openEnvelopeAnim");
            _popupEnvelopeAnim = _redEnvelopeModule.GetTransition("popupEnvelopeAnim");
            _envelopeAvatar = _redEnvelopeModule.GetChild("avatar").asLoader;
            _envelopeNickName = _redEnvelopeModule.GetChild("nickName").asTextField;
            _envelopeRewardNum = _redEnvelopeModule.GetChild("rewardNum").asTextField;
            // Plays the open animation and tracks the stored amount; it does not hide the
            // envelope, which only the close button does.
            _redEnvelopeModule.GetChild("openButton").onClick.Add(() => {
                _openEnvelopeAnim.Play();

                var track_properties = m_proxy.BuildLiveTrackProperties();
                track_properties["obtained_amount"] = m_red_envelope_num;
                SensorsAnalytics.SensorsDataAPI.Track("coding_live_hongbao_end", track_properties);
            });
            _redEnvelopeModule.GetChild("closeButton").onClick.Add(() => {
                _redEnvelopeModule.visible = false;
                UpdateOverlay();
            });
            
            var anchors = new List<GObject>();
            for (var i = 0; i < root.numChildren; ++i) {
                var child = root.GetChildAt(i);
                if (!child.name.StartsWith("questionAnchor"))
                    continue;
                anchors.Add(child);
            }

            _questionAnchors = anchors.ToArray();
            
            InitDrag();
        }

        public override string[] ListNotificationInterests() {
            return notificationInterests;
        }

        /// <summary>
        /// Root visibility is set to false before UpdateOverlay, so this first call sees no change
        /// and sends no toggle notification.
        /// </summary>
        public override void OnRegister(params object[] args) {
            base.OnRegister(args);
            
            _questionModule.visible = false;
            _redEnvelopeModule.visible = false;
            _answerResultModule.visible = false;
            _rootOverlay.visible = false;

            UpdateOverlay();
            _questionModule.position = _questionAnchors[questionAnchorIdx].position;
        }

        public override void HandleNotification(PureMVC.Interfaces.INotification notification) {
            if (notification.Name == "EVENT_LIVE_ROOM_OPEN_QUESTION") {
                _questionData = (LRQuestionData)notification.Body;
                // Only state 0 shows the panel; any other state hides it before the result branch
                // runs.
                _questionModule.visible = _questionData.state == 0;
                if (_questionModule.visible) {
                    if (!_questionModuleOriginPosRecorded) {
                        _questionModuleOriginPosRecorded = true;
                        _questionModuleOriginPos = _questionModule.position;
                    }
                }
                UpdateOverlay();
                if (_questionData.state == 0) {
                    // Several listed correct answers allow multiple selection by single clicks;
                    // otherwise only one option can be selected.
                    _questionList.selectionMode = _questionData.answers.Length > 1 ? ListSelectionMode.Multiple_SingleClick : ListSelectionMode.Single;
                    // Example: 6 options give 4 columns and a line gap of 20 for the second row; 3
                    // options give 3 columns and a gap of 0.
                    _questionList.columnCount = Mathf.Min(4, _questionData.options.Length);
                    // Setting numItems calls OnFillQuestionItem for each index, which reads
                    // _questionData, so the data must be assigned first.
                    _questionList.numItems = _questionData.options.Length;
                    _questionList.lineGap = _questionData.options.Length <= 4 ? 0 : 20;
                    _questionList.ResizeToFit();
                    _questionTypeCtrl.selectedIndex = _questionData.type == "select" ? 0 : 1;
                    // Clears the previous question's choices and resets the state controller to
                    // its no-selection index.
                    _questionList.ClearSelection();
                    _questionSelectionCtrl.selectedIndex = 0;

                    m_last_question = _questionData;
                    var track_properties = m_proxy.BuildLiveTrackProperties();
                    track_properties["correct_answer_whether"] = true;
                    track_properties["toupiao_type"] = _questionData.type;
                    SensorsAnalytics.SensorsDataAPI.Track("coding_live_toupiao_start", track_properties);
                } else if (_questionData.state == 1) { //显示结果
                    // The list selection is still the user's choice here, because it is cleared
                    // only when the next question arrives.
                    var msg = LivePlayerManager.Instance.GetLiveData<LiveDataQuestion>(Common.MsgType.QUESTION, true);
                    
                    ShowResult(msg.result);
                    UpdateOverlay();

                    var track_properties = m_proxy.BuildLiveTrackProperties();
                    track_properties["toupiao_type"] = m_last_question.type;

                    var submit_information = string.Empty;
                    var selection = _questionList.GetSelection();
                    // Example: options ["A","B","C"] with selection [0,2] give "A,C,", with a
                    // trailing comma.
                    for (var i = 0; i < selection.Count; ++i) {
                        submit_information += m_last_question.options[selection[i]] + ",";
                    }
                    track_properties["submit_information"] = submit_information;
                    track_properties["correct_or_not"] = msg.result.ToString();
                    // An empty selection is reported as a timeout and any selection as complete.
                    track_properties["end_type"] = selection.Count == 0 ? "time_out" : "complete";
                    SensorsAnalytics.SensorsDataAPI.Track("coding_live_toupiao_end", track_properties);
                }
            }
				else if (notification.Name == "EVENT_LIVE_ROOM_OPEN_REDENVELOPE") {
                _redEnvelopeModule.visible = true;
                _popupEnvelopeAnim.Play();
                var data = (LRRedEnvelopeData)notification.Body;
                _envelopeAvatar.url = data.avatar;
                _envelopeNickName.text = data.name;
                // Fills the "rewardNum" template variable in the text, and FlushVars applies it.
                _envelopeRewardNum.SetVar("rewardNum", $"{data.num}").FlushVars();
                m_red_envelope_num = data.num; //暂存一下，用于关闭时的track
                UpdateOverlay();

                var track_properties = m_proxy.BuildLiveTrackProperties();
                track_properties["receive_amount"] = data.num;
                SensorsAnalytics.SensorsDataAPI.Track("coding_live_hongbao_start", track_properties);
            }
        }
        
        /// <summary>
        /// List item renderer: sets the option text and matches each item's type controller to the
        /// question type, 0 for "select" and 1 otherwise.
        /// </summary>
        private void OnFillQuestionItem(int index, GObject obj) {
            obj.text = _questionData.options[index];
            obj.asCom.GetController("type").selectedIndex = _questionData.type == "select" ? 0 : 1;
        }
        private void OnClickQuestionItem() {
            // The list reports -1 when nothing is selected, which maps to state 0; any selection
            // gives state 1.
            _questionSelectionCtrl.selectedIndex = _questionList.selectedIndex == -1 ? 0 : 1;
        }
        /// <summary>
        /// Does nothing when no option is selected; otherwise it passes the current question and
        /// the selected indices to the live question data.
        /// </summary>
        private void OnSubmitAnswer() {
            var selection = _questionList.GetSelection();
            if (selection.Count == 0)
                return;
            
            var msg = LivePlayerManager.Instance.GetLiveData<LiveDataQuestion>(Common.MsgType.QUESTION, true);
            msg.CommitAnswer(_questionData, selection);
        }
        
        /// <summary>
        /// The root is visible while any panel is visible, and the background only while the
        /// envelope is visible. The toggle notification is sent only when root visibility flips,
        /// and it carries the new visibility and the root.
        /// </summary>
        private void UpdateOverlay() {
            var origVisible = _rootOverlay.visible;
            _rootOverlay.visible = _questionModule.visible || _redEnvelopeModule.visible || _answerResultModule.visible;
            _overlayBg.visible = _redEnvelopeModule.visible;
            if (origVisible != _rootOverlay.visible) {
                Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { _rootOverlay.visible, _rootOverlay });
            }
        }
        
        private void ShowResult(bool result) {
            _answerResultModule.GetController("result").selectedIndex = result ? 0 : 1;
            
            _questionModule.visible = false;
            // UpdateOverlay runs again when the result animation ends.
            _answerAnim.Play(() => {
                UpdateOverlay();
            });
        }
        
        /// <summary>
        /// The header is marked draggable, but its own drag is cancelled with PreventDefault. A
        /// press inside dragArea starts a drag of the whole question panel instead, kept inside the
        /// view's size as it was when this ran.
        /// </summary>
        private void InitDrag() {
            GComponent header = _questionModule.GetChild("frame").asCom;
            GObject dragArea = header.GetChild("dragArea");

            header.draggable = true;
            _questionModule.dragBounds = new Rect(0, 0,  ViewComponent.width, ViewComponent.height);
            header.onDragStart.Add(context =>
            {
                context.PreventDefault();
                var pos = dragArea.GlobalToLocal(context.inputEvent.position);
                if (pos.x >= 0 && pos.x <= dragArea.width && pos.y >= 0 && pos.y <= dragArea.height) {
                    // context.data holds the touch id, which StartDrag needs to follow the same
                    // pointer.
                    _questionModule.StartDrag((int) context.data);
                }
            });
        }


    }

    /// <summary>
    /// Bound to the live-room view on the background layer, and uses the default anchor 0.
    /// </summary>
    [View("LiveRoom.Main", UILayer.BG)]
    public class LiveOverlayMediator : LiveOverlayBaseMediator {

    }
    
    [View("PopupLiveChat.Main", UILayer.BG)]
    public class LiveOverlaySpedialMediator : LiveOverlayBaseMediator {
        /// <summary>
        /// Places the question panel at the second anchor in this view.
        /// </summary>
        protected override int questionAnchorIdx => 1;
    }
    
    /// <summary>
    /// Pairs a time value with a chat entry.
    /// </summary>
    class BubbleData {
        public float time;
        public ChatInfo info;
    }
}
