/*
 * Shows a questionnaire popup in the live room in which the user picks one of five options per
 * question, steps through the questions of the JSON passed at registration, and sends the answers
 * through AppProxy. OnCreate wires the click handlers once. OnRegister stores the JSON, loads the
 * five Spine loaders and renders question zero, and RenderQuestion resets the selection and starts
 * _loadSound for the title audio. Showing, selecting, advancing or submitting, and closing by
 * button each send an analytics event carrying the same question properties. After the last
 * question the OK handler sends EVENT_QUESTION_STATE with body 0, which this mediator handles
 * itself by removing its view and opening a completion window.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using SensorsAnalytics;
using Spine.Unity;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{

[View("LiveRoomQuestion.Main")]
public class LiveRoomQuestionMediator : VeryMediator
{
    /// <summary>
    /// HandleNotification reacts only to this name, with the body selecting whether the completion
    /// window opens.
    /// </summary>
    private static readonly string[] notificationInterests = new string[1] { "EVENT_QUESTION_STATE" };

    protected AppProxy mProxy;

    private GComponent m_root;

    private GComponent m_sound;

    private Transition m_trans;

    private GButton m_ok_button;

    /// <summary>
    /// Selected option index in 0..4, or -1 when nothing is selected; RenderQuestion resets it to
    /// -1 and the OK handler returns early on -1.
    /// </summary>
    private int m_cur_select;

    /// <summary>
    /// Payload from OnRegister args[0]; every read goes through questionnaires[0], so only the
    /// first questionnaire is used, and OnRemove sets it to null.
    /// </summary>
    private JsonData m_json;

    /// <summary>
    /// Title audio URL of the current question, set by _loadSound and replayed by the sound button.
    /// </summary>
    private string m_audio_url;

    /// <summary>
    /// Timer that stops the looping sound-icon transition once the clip length has passed; option
    /// clicks and sound replays cancel it.
    /// </summary>
    private FSTimer m_audio_timer;

    /// <summary>
    /// True between OnRegister and OnRemove, so _loadSound can tell after its download whether the
    /// popup was closed meanwhile.
    /// </summary>
    private bool m_visible;

    /// <summary>
    /// Zero-based index of the question on screen.
    /// </summary>
    private int m_questionIndex;

    private ISoundInstance _soundInstance;

    /// <summary>
    /// Answer records collected across questions; cleared on each registration and sent as a whole
    /// list on every OK click.
    /// </summary>
    private List<JsonData> _answers = new List<JsonData>();

    /// <summary>
    /// Parallel to item1..item5, so entry i animates the option at index i; filled in OnRegister,
    /// disposed and cleared in OnRemove.
    /// </summary>
    private List<UISpineLoader> m_spine_loaders = new List<UISpineLoader>();

    public override string MediatorName => "LiveRoomQuestionMediator";

    public override void OnCreate()
    {
        HotLog.LogTrack(MediatorName, "OnCreate()");
        mProxy = base.Facade.RetrieveProxy("AppProxy") as AppProxy;
        m_root = base.ViewComponent.GetChild("root").asCom;
        // The view must have five option children named item1 to item5; copying i into index gives
        // each click closure its own fixed value instead of the shared loop variable.
        for (int i = 0; i < 5; i++)
        {
            int index = i;
            GComponent item = m_root.GetChild($"item{i + 1}").asCom;
            item.onClick.Add(delegate
            {
                // Returns the previous choice to its unselected look and normal animation before
                // marking the new one.
                if (m_cur_select != -1)
                {
                    m_root.GetChild($"item{m_cur_select + 1}").asCom.GetChild("select").visible = false;
                    m_spine_loaders[m_cur_select].SkeletonAnimation.AnimationState.SetAnimation(0, "normal", loop: false);
                }
                m_cur_select = index;
                // Enables OK now that a choice exists, undoing the grayed, untouchable state set
                // by RenderQuestion.
                m_ok_button.grayed = false;
                m_ok_button.touchable = true;
                m_spine_loaders[index].SkeletonAnimation.AnimationState.SetAnimation(0, "click", loop: false);
                m_root.GetChild($"item{index + 1}").asCom.GetChild("select").visible = true;
                JsonData jsonData = m_json["questionnaires"][0]["questions"];
                JsonData jsonData2 = jsonData[m_questionIndex];
                JsonData jsonData3 = jsonData2["options"];
                // Plays the option's own audio only when the option has a non-empty URL.
                string text = JsonDataExtension.ReadString(jsonData3[m_cur_select], "optionAudioUrl", "");
                if (!string.IsNullOrEmpty(text))
                {
                    _soundInstance = _playSound(text);
                }
                // An option click cancels a running title-audio timer and stops the sound icon,
                // since nothing else would end its endless loop.
                if (m_audio_timer != null)
                {
                    m_audio_timer.Cancel();
                    m_audio_timer = null;
                    m_trans.Stop();
                }
                // questionnaire_num_now is one-based, e.g. index 1 of 3 questions reports 2 with
                // questionnaire_num 3; result carries the chosen option's content.
                Dictionary<string, object> obj = mProxy.BuildLiveTrackProperties();
                obj["popupname"] = JsonDataExtension.ReadString(jsonData2, "title", "");
                obj["context_questionId"] = JsonDataExtension.ReadInt(jsonData2, "id", 0);
                obj["questionnaire_id"] = JsonDataExtension.ReadInt(m_json["questionnaires"][0], "questionnaireId", 0);
                obj["result"] = JsonDataExtension.ReadString(jsonData3[m_cur_select], "content", "");
                obj["questionnaire_num"] = jsonData.Count;
                obj["questionnaire_num_now"] = m_questionIndex + 1;
                obj["question_compose_id"] = JsonDataExtension.ReadLong(m_json["questionnaires"][0], "questionComposeId", 0L);
                SensorsDataAPI.Track("learning_class_popup_select", obj);
            });
        }
        m_sound = m_root.GetChild("sound").asCom;
        // Replays the title audio and loops the icon for the clip length; GetDuration is in
        // seconds, so a 2.5 s clip gives a 2500 ms timer.
        m_sound.onClick.Add(delegate
        {
            if (!string.IsNullOrEmpty(m_audio_url))
            {
                _soundInstance = _playSound(m_audio_url);
                if (m_audio_timer != null)
                {
                    m_audio_timer.Cancel();
                }
                if (_soundInstance != null)
                {
                    m_trans.Play();
                    m_trans.ChangePlayTimes(-1);
                    m_audio_timer = FSTimer.Create((int)(_soundInstance.GetDuration() * 1000f), delegate(bool a)
                    {
                        if (!a)
                        {
                            m_trans.Stop();
                        }
                    });
                }
            }
        });
        // Assigned after the handlers above, which is fine because they only read it when clicked.
        m_trans = m_sound.GetTransition("t0");
        m_ok_button = m_root.GetChild("ok").asButton;
        m_ok_button.onClick.Add(_onOkClickAsync);
        m_root.GetChild("close").asButton.onClick.Add(_hideAndRemove);
        // Aspect ratios below 1.4, e.g. 4:3 at about 1.33, shrink the panel to 80 percent; 16:9 at
        // about 1.78 keeps full size.
        if ((float)Screen.width / (float)Screen.height < 1.4f)
        {
            m_root.scale = new Vector2(0.8f, 0.8f);
        }
    }

    public override void OnRegister(object[] args)
    {
        // A failure while reading the payload or loading spines is logged and swallowed, so the
        // popup still shows.
        try
        {
            HotLog.LogTrack(MediatorName, "OnRegister()");
            m_visible = true;
            m_json = args[0] as JsonData;
            _answers.Clear();
            for (int i = 0; i < 5; i++)
            {
                GComponent component = m_root.GetChild($"item{i + 1}").asCom;
                GLoader3D loader3D = component.GetChild("loader").asLoader3D;
                // One emoji Spine prefab per option slot, numbered to match item1 to item5.
                m_spine_loaders.Add(UISpineLoader.LoadSpine(loader3D, $"prefab/emoji_{i + 1}.prefab"));
            }
            m_questionIndex = 0;
            RenderQuestion(m_questionIndex);
        }
        catch (Exception arg)
        {
            Debug.LogFormat("LiveRoomQuestion Exception", arg.ToString());
        }
    }

    private void RenderQuestion(int index)
    {
        JsonData jsonData = m_json["questionnaires"][0]["questions"];
        JsonData jsonData2 = jsonData[index];
        JsonData jsonData3 = jsonData2["options"];
        // Each question starts with no choice and a disabled OK button.
        m_cur_select = -1;
        m_ok_button.grayed = true;
        m_ok_button.touchable = false;
        // The last question, where index equals Count - 1, gets the second label; earlier ones get
        // the first.
        m_ok_button.title = ((index < jsonData.Count - 1) ? "下一题" : "确定");
        foreach (UISpineLoader spine_loader in m_spine_loaders)
        {
            // The ?. skips loaders that have no SkeletonAnimation.
            spine_loader.SkeletonAnimation?.AnimationState.SetAnimation(0, "normal", loop: false);
        }
        for (int i = 0; i < 5; i++)
        {
            GComponent obj = m_root.GetChild($"item{i + 1}").asCom;
            obj.GetChild("select").visible = false;
            // Reads options 0 to 4, so each question needs at least five options; name and name1
            // get the same text.
            obj.GetChild("name").asTextField.text = JsonDataExtension.ReadString(jsonData3[i], "content", "");
            obj.GetChild("name1").asTextField.text = JsonDataExtension.ReadString(jsonData3[i], "content", "");
        }
        string text = "";
        // A counter is added only for multi-question surveys, e.g. index 0 of 3 gives
        // "(1[size=22]/3[/size])", with the total in smaller FairyGUI UBB text.
        if (jsonData.Count > 1)
        {
            text = $"({index + 1}[size=22]/{jsonData.Count}[/size])";
        }
        m_root.GetChild("title").asTextField.text = JsonDataExtension.ReadString(jsonData2, "title", "") + text;
        // async void and not awaited, so the show event below is sent before the audio has loaded.
        _loadSound();
        Dictionary<string, object> obj2 = mProxy.BuildLiveTrackProperties();
        obj2["popupname"] = JsonDataExtension.ReadString(jsonData2, "title", "");
        obj2["context_questionId"] = JsonDataExtension.ReadInt(jsonData2, "id", 0);
        obj2["questionnaire_id"] = JsonDataExtension.ReadInt(m_json["questionnaires"][0], "questionnaireId", 0);
        obj2["questionnaire_num"] = jsonData.Count;
        obj2["question_compose_id"] = JsonDataExtension.ReadLong(m_json["questionnaires"][0], "questionComposeId", 0L);
        SensorsDataAPI.Track("learning_class_popup_show", obj2);
    }

    /// <summary>
    /// Clearing m_visible first makes a pending _loadSound return after its await instead of
    /// playing into a removed view.
    /// </summary>
    public override void OnRemove()
    {
        HotLog.LogTrack(MediatorName, "OnRemove()");
        m_visible = false;
        for (int i = 0; i < m_spine_loaders.Count; i++)
        {
            if (m_spine_loaders[i] != null)
            {
                m_spine_loaders[i].Dispose();
            }
        }
        m_spine_loaders.Clear();
        m_audio_timer = null;
        m_json = null;
        // The sound is stopped only while it is still playing.
        if (_soundInstance != null && _soundInstance.IsPlaying)
        {
            _soundInstance.Stop();
            _soundInstance = null;
        }
    }

    /// <summary>
    /// Records the answer, sends the collected list, logs analytics, then renders the next question
    /// or announces completion.
    /// </summary>
    private async void _onOkClickAsync()
    {
        if (m_cur_select == -1)
        {
            return;
        }
        AppProxy proxy = base.Facade.RetrieveProxy("AppProxy") as AppProxy;
        JsonData questions = m_json["questionnaires"][0]["questions"];
        JsonData question = questions[m_questionIndex];
        JsonData array = question["options"];
        JsonData curSelect = array[m_cur_select];
        // The option's sequence field, not its list position, is sent as the option number.
        int optionId = JsonDataExtension.ReadInt(curSelect, "sequence", 0);
        string optionContent = JsonDataExtension.ReadString(curSelect, "content", "");
        // Builds a record when the answer count minus one does not exceed the current index, e.g.
        // the first click at index 0 with an empty list gives -1 <= 0 and appends.
        if (_answers.Count - 1 <= m_questionIndex)
        {
            JsonData oneQuestionAnswer = new JsonData();
            oneQuestionAnswer["questionId"] = JsonDataExtension.ReadInt(question, "id", 0);
            oneQuestionAnswer["sequence"] = JsonDataExtension.ReadInt(question, "sequence", 0);
            oneQuestionAnswer["title"] = JsonDataExtension.ReadString(question, "title", "");
            JsonData answer = new JsonData();
            answer["optionContent"] = optionContent;
            answer["optionSequence"] = optionId;
            oneQuestionAnswer["answers"] = new JsonData();
            // Forces answers to be a JSON array so it serialises as a list even with a single
            // entry.
            oneQuestionAnswer["answers"].SetJsonType(JsonType.Array);
            oneQuestionAnswer["answers"].Add(answer);
            _answers.Add(oneQuestionAnswer);
        }
        // The whole answer list is sent after each question; the third argument joins the user id
        // with the current Unix time in milliseconds.
        proxy.SendQuestionData(proxy.UserId, JsonDataExtension.ReadInt(m_json["questionnaires"][0], "questionnaireId", 0), $"{proxy.UserId}_{TimeSource.UnixTimeMilliseconds()}", _answers);
        string evtName = "learning_class_popup_next_select";
        // The last question reports a submit event; earlier ones report next-select.
        if (m_questionIndex == questions.Count - 1)
        {
            evtName = "learning_class_popup_submit";
        }
        Dictionary<string, object> properties = mProxy.BuildLiveTrackProperties();
        properties["popupname"] = JsonDataExtension.ReadString(question, "title", "");
        properties["context_questionId"] = JsonDataExtension.ReadInt(question, "id", 0);
        properties["result"] = JsonDataExtension.ReadString(curSelect, "content", "");
        properties["questionnaire_id"] = JsonDataExtension.ReadInt(m_json["questionnaires"][0], "questionnaireId", 0);
        properties["questionnaire_num"] = questions.Count;
        properties["questionnaire_num_now"] = m_questionIndex + 1;
        properties["question_compose_id"] = JsonDataExtension.ReadLong(m_json["questionnaires"][0], "questionComposeId", 0L);
        SensorsDataAPI.Track(evtName, properties);
        if (m_questionIndex < questions.Count - 1)
        {
            m_questionIndex++;
            RenderQuestion(m_questionIndex);
        }
        else
        {
            // Body 0 marks completion, and HandleNotification then closes this popup and opens
            // PopupQuestionComplete.
            base.Facade.SendNotification("EVENT_QUESTION_STATE", 0);
        }
    }

    /// <summary>
    /// Downloads and plays the current question's title audio, then starts downloads of the option
    /// audio so option clicks can play it.
    /// </summary>
    private async void _loadSound()
    {
        JsonData questions = m_json["questionnaires"][0]["questions"];
        m_audio_url = JsonDataExtension.ReadString(questions[m_questionIndex], "titleAudioUrl", "");
        if (!string.IsNullOrEmpty(m_audio_url))
        {
            // Waits for the download before playing; if OnRemove ran meanwhile, m_visible is false
            // and the view is left untouched.
            await new ScratchOnlineRes(ScratchOnlineResType.Audio, m_audio_url).LoadRes();
        }
        if (!m_visible)
        {
            return;
        }
        if (!string.IsNullOrEmpty(m_audio_url))
        {
            _soundInstance = _playSound(m_audio_url);
            m_trans.Play();
            m_trans.ChangePlayTimes(-1);
            // Same loop-and-timer pattern as the sound button: the icon loops for the clip
            // duration in milliseconds.
            m_audio_timer = FSTimer.Create((int)(_soundInstance.GetDuration() * 1000f), delegate(bool a)
            {
                if (!a)
                {
                    m_trans.Stop();
                }
            });
        }
        JsonData array = questions[m_questionIndex]["options"];
        for (int i = 0; i < 5; i++)
        {
            // Option downloads are started without awaiting them.
            string url = JsonDataExtension.ReadString(array[i], "optionAudioUrl", "");
            if (!string.IsNullOrEmpty(url))
            {
                new ScratchOnlineRes(ScratchOnlineResType.Audio, url).LoadRes();
            }
        }
    }

    private ISoundInstance _playSound(string _url)
    {
        // All popup sounds go to the voice channel.
        return AudioModule.PlaySound(_url, AudioChannel.Voice);
    }

    public override string[] ListNotificationInterests()
    {
        return notificationInterests;
    }

    /// <summary>
    /// async void because it awaits the completion window after closing this popup.
    /// </summary>
    public override async void HandleNotification(INotification notification)
    {
        if (notification.Name == "EVENT_QUESTION_STATE")
        {
            _hideAndRemove(null);
            // Only body 0 opens the completion window; any other value just closes.
            if ((int)notification.Body == 0)
            {
                await base.Facade.ShowWindowAsync("PopupQuestionComplete.Main");
            }
        }
    }

    /// <summary>
    /// A non-null context means the close button was pressed, which also logs a close event; the
    /// completion path passes null and skips it.
    /// </summary>
    private void _hideAndRemove(EventContext context)
    {
        try
        {
            if (context != null)
            {
                JsonData jsonData = m_json["questionnaires"][0]["questions"];
                JsonData jsonData2 = jsonData[m_questionIndex];
                JsonData jsonData3 = jsonData2["options"];
                JsonData jsonData4 = null;
                if (m_cur_select >= 0)
                {
                    jsonData4 = jsonData3[m_cur_select];
                }
                Dictionary<string, object> obj = mProxy.BuildLiveTrackProperties();
                obj["popupname"] = JsonDataExtension.ReadString(jsonData2, "title", "");
                obj["context_questionId"] = JsonDataExtension.ReadInt(jsonData2, "id", 0);
                // With no option selected the result is the literal string "null".
                obj["result"] = ((jsonData4 != null) ? JsonDataExtension.ReadString(jsonData4, "content", "") : null) ?? "null";
                obj["questionnaire_id"] = JsonDataExtension.ReadInt(m_json["questionnaires"][0], "questionnaireId", 0);
                obj["questionnaire_num"] = jsonData.Count;
                obj["questionnaire_num_now"] = m_questionIndex + 1;
                obj["question_compose_id"] = JsonDataExtension.ReadLong(m_json["questionnaires"][0], "questionComposeId", 0L);
                SensorsDataAPI.Track("learning_class_popup_close_select", obj);
            }
        }
        catch (Exception ex)
        {
            Debug.Log(MediatorName + " _hideAndRemove " + ex.Message);
        }
        ((GObject)base.ViewComponent).RemoveFromStage();
        base.Facade.RetrieveView("LiveRoomQuestion.Main").RemoveMediators();
    }
}
}
