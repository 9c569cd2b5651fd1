/*
 * Runs a questionnaire from JsonData passed as args[0], one question at a time, always through
 * questionnaires[0].questions, with five options drawn into item1 to item5 alongside emoji spine
 * animations. Clicking an item marks it, enables OK, plays the option audio and sends a tracking
 * event. OK records the answer, uploads every answer collected so far and tracks. It then renders
 * the next question, or on the last one sends EVENT_QUESTION_STATE with body 0, which this same
 * mediator handles by hiding and opening the completion popup. Each question's title audio is
 * loaded, played and paired with a looping transition that a timer stops after the sound's
 * duration.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupQuestion.Main")]
    public class PopupQuestionMediator : VeryMediator
    {
        /// <summary>
        /// A const copy so it works as a case label in HandleNotification.
        /// </summary>
        private const string EVENT_QUESTION_STATE = HotEvents.EVENT_QUESTION_STATE;

        private static readonly string[] notificationInterests = new[] { EVENT_QUESTION_STATE };

        protected AppProxy mProxy;
        
        private PopupWindow Window;
        private GComponent m_sound;
        private Transition m_trans;
        private GButton m_ok_button;
        private GButton m_close_button;
        /// <summary>
        /// -1 means no option is chosen; RenderQuestion resets it, and OK and close both check it.
        /// </summary>
        private int m_cur_select;
        private JsonData m_json;
        private string m_audio_url;
        /// <summary>
        /// Indexed like the items (0 to 4); filled in OnRegister and cleared in OnRemove.
        /// </summary>
        private List<UISpineLoader> m_spine_loaders = new List<UISpineLoader>();
        /// <summary>
        /// Answers accumulated across questions; the full list is uploaded on each OK.
        /// </summary>
        private List<JsonData> _answers = new List<JsonData>();
        private FSTimer m_audio_timer;
        /// <summary>
        /// Lets _loadSound, which resumes after an await, skip playback once the popup has been
        /// removed.
        /// </summary>
        private bool m_visible;
        private int m_questionIndex;

        private ISoundInstance _soundInstance;
        public override string MediatorName => "PopupQuestionMediator";
        public override void OnCreate() {
            HotLog.LogTrack(MediatorName, "OnCreate()");
            mProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            Window = ViewComponent as PopupWindow;
            // Copies i into index so each click closure captures its own item number rather than
            // the shared loop variable.
            for (int i = 0; i < 5; ++i) {
                int index = i;
                GComponent item = Window.contentPane.GetChild($"item{i + 1}").asCom;
                item.onClick.Add(() => {
                    // Unmarks the previous choice and resets its emoji animation before switching.
                    if (m_cur_select != -1) {
                        Window.contentPane.GetChild($"item{m_cur_select + 1}").asCom.GetChild("select").visible = false;
                        m_spine_loaders[m_cur_select].SkeletonAnimation.AnimationState.SetAnimation(0, "normal", false);
                    }
                    m_cur_select = index;
                    // OK becomes usable only after a choice; RenderQuestion grays it out again for
                    // each question.
                    m_ok_button.grayed = false;
                    m_ok_button.touchable = true;
                    m_spine_loaders[index].SkeletonAnimation.AnimationState.SetAnimation(0, "click", false);
                    Window.contentPane.GetChild($"item{index + 1}").asCom.GetChild("select").visible = true;
                    var questions = m_json["questionnaires"][0]["questions"];
                    var question = questions[m_questionIndex];
                    var options = question["options"];
                    var url =options[m_cur_select].ReadString("optionAudioUrl");
                    if (!string.IsNullOrEmpty(url)) {
                        _soundInstance = _playSound(url);
                    }

                    // A choice stops the looping title-audio transition and drops its timer.
                    if (m_audio_timer != null) {
                        m_audio_timer.Cancel();
                        m_audio_timer = null;
                        m_trans.Stop();
                    }

                    // Selection tracking; questionnaire_num_now is 1-based, so m_questionIndex 1
                    // reports 2.
                    JsonData properties = new JsonData();
                    properties["popupname"] = question.ReadString("title");
                    properties["context_questionId"] = question.ReadInt("id");
                    properties["questionnaire_id"] = m_json["questionnaires"][0].ReadInt("questionnaireId");
                    properties["result"] = options[m_cur_select].ReadString("content");
                    properties["questionnaire_num"] = questions.Count;
                    properties["questionnaire_num_now"] = m_questionIndex + 1;
                    properties["question_compose_id"] = m_json["questionnaires"][0].ReadLong("questionComposeId");
                    mProxy.TrackSensorsEvent("learning_class_popup_select", properties);
                });
            }

            m_sound = Window.contentPane.GetChild("sound").asCom;
            // Replays the title audio and loops the transition for the sound's length; GetDuration
            // is multiplied by 1000, so 2.5 becomes 2500 ms.
            m_sound.onClick.Add(() => {
                if (!string.IsNullOrEmpty(m_audio_url)) {
                    _soundInstance = _playSound(m_audio_url);

                    if (m_audio_timer != null) m_audio_timer.Cancel();
                    if (_soundInstance != null) {
                        m_trans.Play();
                        m_trans.ChangePlayTimes(-1);
                        // The callback stops the transition only when the timer was not cancelled.
                        m_audio_timer = FSTimer.Create((int)(_soundInstance.GetDuration() * 1000), a => {
                            if (!a) m_trans.Stop();
                        });
                    }
                }
            });
            // Assigned after the sound handler is attached, which is fine because the handler
            // reads m_trans only when clicked.
            m_trans = m_sound.GetTransition("t0");

            m_ok_button = Window.contentPane.GetChild("ok").asButton;
            m_ok_button.onClick.Add(_onOkClickAsync);

            m_close_button = Window.contentPane.GetChild("btn_close").asButton;
            m_close_button.onClick.Add(OnClickClose);
        }

        public override void OnRegister(object[] args) {
            HotLog.LogTrack(MediatorName, "OnRegister()");

            m_visible = true;
            // args[0] must be JsonData; the as-cast yields null for anything else.
            m_json = args[0] as JsonData;
            _answers.Clear();
            for (int i = 0; i < 5; ++i) {
                var item = Window.contentPane.GetChild($"item{i + 1}").asCom;
                GLoader3D loader = item.GetChild("loader").asLoader3D;
                // One loader per item is appended on each registration; OnRemove clears the list
                // so the indexes line up again next time.
                m_spine_loaders.Add(UISpineLoader.LoadSpine(loader, $"prefab/emoji_{i + 1}.prefab", 1, null, false));
            }

            var questions = m_json["questionnaires"][0]["questions"];
            //题目大于1显示返回按钮
            m_close_button.visible = questions.Count > 1;
            m_questionIndex = 0;
            RenderQuestion(m_questionIndex);
        }

        /// <summary>
        /// Resets the selection and the OK button, fills the option texts and title, starts loading
        /// the title audio and tracks a show event for the question at index.
        /// </summary>
        private void RenderQuestion(int index)
        {
            var questions = m_json["questionnaires"][0]["questions"];
            var question = questions[index];
            var options =question["options"];

            m_cur_select = -1;
            m_ok_button.grayed = true;
            m_ok_button.touchable = false;
            // Every question except the last gets the next-question label, and the last gets the
            // confirm label; with 3 questions, indexes 0 and 1 get next and 2 gets confirm.
            m_ok_button.title = index < questions.Count - 1 ? "下一题" : "确定";

            foreach (var spine in m_spine_loaders) {
                // ?. skips loaders whose SkeletonAnimation is still null.
                spine.SkeletonAnimation?.AnimationState.SetAnimation(0, "normal", false);
            }

            // Reads options[0] through options[4], so every question must supply at least five
            // options.
            for (int i = 0; i < 5; ++i) {
                var item = Window.contentPane.GetChild($"item{i + 1}").asCom;
                item.GetChild("select").visible = false;
                item.GetChild("name").asTextField.text = options[i].ReadString("content");
                item.GetChild("name1").asTextField.text = options[i].ReadString("content");
            }

            string pageNumStr = "";
            if (questions.Count > 1)
            {
                // Adds a page counter with the total in smaller text; index 0 of 3 gives
                // "(1[size=22]/3[/size])". A single question shows none.
                pageNumStr = $"({index+1}[size=22]/{questions.Count}[/size])";
            }
            Window.contentPane.GetChild("title").asTextField.text = question.ReadString("title") + pageNumStr;


            // Not awaited, so the tracking below runs while the audio is still loading.
            _loadSound();

            // 打点
            var dic = mProxy.BuildLiveTrackProperties();
            dic["popupname"] = question.ReadString("title");
            dic["context_questionId"] = question.ReadInt("id");
            
            dic["questionnaire_id"] = m_json["questionnaires"][0].ReadInt("questionnaireId");
            
            dic["questionnaire_num"] = questions.Count;
            
            dic["question_compose_id"] = m_json["questionnaires"][0].ReadLong("questionComposeId");
            
            SensorsDataAPI.Track("learning_class_popup_show", dic);
        }

        public override void OnRemove() {
            HotLog.LogTrack(MediatorName, "OnRemove()");

            // Clearing m_visible stops any pending _loadSound from playing audio after removal.
            m_visible = false;
            for (int i = 0; i < m_spine_loaders.Count; ++i) {
              if (m_spine_loaders[i] != null) m_spine_loaders[i].Dispose();
            }
            m_spine_loaders.Clear();

            m_audio_timer = null;
            m_json = null;
            // Stops the current sound only when it is still playing.
            if (_soundInstance != null && _soundInstance.IsPlaying)
            {
                _soundInstance.Stop();
                _soundInstance = null;
            }
        }

        /// <summary>
        /// Selections are guarded by -1 even though RenderQuestion also makes OK untouchable until
        /// a choice is made.
        /// </summary>
        private async void _onOkClickAsync() {
            if (m_cur_select == -1)
                return;

            var proxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var questions = m_json["questionnaires"][0]["questions"];
            var question = questions[m_questionIndex];

            var options = question["options"];
            var curSelect = options[m_cur_select];
                
            // The option's "sequence" field serves as its id in the uploaded answer.
            int optionId = curSelect.ReadInt("sequence");

            var answerContent = curSelect.ReadString("content");
            
            //如果是之前记录过答案就不记录 上传答案 
            if (_answers.Count - 1 <= m_questionIndex)
            {
                // With an empty list on question 0 the test is -1 <= 0, so the entry is added;
                // after one entry on question 1 it is 0 <= 1, so another is added.
                JsonData data = new JsonData();
                data["questionId"] = question.ReadInt("id");
                data["sequence"] = question.ReadInt("sequence"); //题目的sequnce
                data["title"] = question.ReadString("title");
                
                JsonData answer = new JsonData();
                answer["optionContent"] = answerContent;
                answer["optionSequence"] = optionId;
            
                data["answers"] = new JsonData();
                data["answers"].SetJsonType(JsonType.Array);
                data["answers"].Add(answer);
                _answers.Add(data);
            }
            
            // Uploads the whole answer list each time, keyed by user id plus the current Unix
            // milliseconds, for example "42_" followed by the time.
            proxy.SendQuestionData(proxy.UserId, m_json["questionnaires"][0].ReadInt("questionnaireId"), $"{proxy.UserId}_{TimeSource.UnixTimeMilliseconds()}", _answers);

            // 打点
            var evtName = "learning_class_popup_next_select";
            // The last question reports a submit event, and earlier ones report a next-select
            // event.
            if (m_questionIndex == questions.Count - 1)
            {
                evtName = "learning_class_popup_submit";
            }
            var properties = mProxy.BuildLiveTrackProperties();
            properties["popupname"] = question.ReadString("title");
            properties["context_questionId"] = question.ReadInt("id");
            properties["result"] = curSelect.ReadString("content");
            properties["questionnaire_id"] = m_json["questionnaires"][0].ReadInt("questionnaireId");
            properties["questionnaire_num"] = questions.Count;
            properties["questionnaire_num_now"] = m_questionIndex + 1;
            properties["question_compose_id"] = m_json["questionnaires"][0].ReadLong("questionComposeId");
            
            SensorsDataAPI.Track(evtName, properties);

            // Advances and re-renders, or after the last question notifies completion with body 0,
            // which HandleNotification turns into the completion popup.
            if (m_questionIndex < questions.Count - 1)
            {
                m_questionIndex ++;
                RenderQuestion(m_questionIndex);
            }
            else
            {
                Facade.SendNotification(EVENT_QUESTION_STATE, 0, null);
            }
        }

        private async void _loadSound() {
            var questions = m_json["questionnaires"][0]["questions"];
            // Set before the await so the sound button can already replay this URL.
            m_audio_url = questions[m_questionIndex].ReadString("titleAudioUrl");

            if (!string.IsNullOrEmpty(m_audio_url))
            {
                var titleAudio = new ScratchOnlineRes(ScratchOnlineResType.Audio, m_audio_url);
                // The load is awaited, and m_visible is checked afterwards because the popup may
                // have been removed meanwhile.
                await titleAudio.LoadRes();
            }
            if (!m_visible) return;

            if (!string.IsNullOrEmpty(m_audio_url))
            {
                _soundInstance = _playSound(m_audio_url);
                m_trans.Play();
                m_trans.ChangePlayTimes(-1);
                // The timer runs for the sound's duration in milliseconds, then stops the looping
                // transition unless it was cancelled.
                m_audio_timer = FSTimer.Create((int)(_soundInstance.GetDuration()*1000), a => {
                    if (!a) m_trans.Stop();
                });
            }

            var options = questions[m_questionIndex]["options"];
            //预加载选项音频
            for (int i = 0; i < 5; i++)
            {
                var optionAudio = options[i].ReadString("optionAudioUrl");
                if(string.IsNullOrEmpty(optionAudio))
                    continue;
                var audio = new ScratchOnlineRes(ScratchOnlineResType.Audio, optionAudio);
                audio.LoadRes();
            }
            
        }

        private ISoundInstance _playSound(string _url) {
            // Title and option audio share the Voice channel.
            return AudioModule.PlaySound(_url, AudioChannel.Voice);
        }
        
        public override string[] ListNotificationInterests() {
            return notificationInterests;
        }

        /// <summary>
        /// The window hides for any body, but only body 0 (completion) opens the completion popup;
        /// the cast requires the body to be a boxed int.
        /// </summary>
        public override async void HandleNotification(INotification notification) {
            switch (notification.Name)
            {
                case EVENT_QUESTION_STATE:
                    Window.Hide();
                    if((int)notification.Body == 0)
                        await Facade.ShowWindowAsync("PopupQuestionComplete.Main");
                    break;
                default:
                    break;
            }
            
        }

        /// <summary>
        /// Hides and tracks the close; with no selection the result is sent as the string "null".
        /// </summary>
        private void OnClickClose()
        {
            Window.Hide();

            var questions = m_json["questionnaires"][0]["questions"];
            var question = questions[m_questionIndex];

            var options = question["options"];
            JsonData curSelect = null;
            if (m_cur_select >= 0)
            {
                curSelect = options[m_cur_select];
            }
            var dic = mProxy.BuildLiveTrackProperties();
            dic["popupname"] = question.ReadString("title");
            dic["context_questionId"] = question.ReadInt("id");
            dic["result"] = curSelect?.ReadString("content") ?? "null";
            dic["questionnaire_id"] = m_json["questionnaires"][0].ReadInt("questionnaireId");
            dic["questionnaire_num"] = questions.Count;
            dic["questionnaire_num_now"] = m_questionIndex + 1;
            dic["question_compose_id"] = m_json["questionnaires"][0].ReadLong("questionComposeId");
            SensorsDataAPI.Track("learning_class_popup_close_select", dic);
        }
    }
}
