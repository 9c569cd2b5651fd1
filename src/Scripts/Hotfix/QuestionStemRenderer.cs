/*
 * Fills a question stem component with the stem text, a type label and an optional voice button. A
 * click on the voice button passes the stem audio's resource path to a callback supplied by the
 * owner. Render can be called repeatedly and re-registers its click handler without creating
 * duplicates. Dispose removes the handler and drops every reference.
 */
using System;
using FairyGUI;
using Dravilix.Morton3D.Player;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 题目题面渲染器
    /// 负责渲染题目题面文本和播放按钮
    /// </summary>
    public class QuestionStemRenderer
    {
        /// <summary>
        /// 题面组件
        /// </summary>
        private GComponent _stemComponent;
        
        /// <summary>
        /// 题目数据
        /// </summary>
        private Question _question;
        
        /// <summary>
        /// 播放音频回调
        /// </summary>
        private Action<GButton, string> _playAudioCallback;

        /// <summary>
        /// 创建题面渲染器
        /// </summary>
        /// <param name="stemComponent">题面组件</param>
        /// <param name="question">题目数据</param>
        /// <param name="playAudioCallback">播放音频回调</param>
        public QuestionStemRenderer(GComponent stemComponent, Question question, Action<GButton, string> playAudioCallback)
        {
            _stemComponent = stemComponent;
            _question = question;
            _playAudioCallback = playAudioCallback;
        }

        /// <summary>
        /// Choice questions are labelled by counting the options marked as answers. Exactly one
        /// gives the single-choice label, while zero or several give the multiple-choice label. A
        /// template that is not a ChoiceQuestionTemplate falls back to single choice, and unknown
        /// types return the raw type string.
        /// </summary>
        public string GetQuestionTypeName()
        {
            var QuestionType = _question.QuestionType;
            switch (QuestionType)
            {
                case "CHOICE":
                    var config = _question.template as Dravilix.Morton3D.Player.ChoiceQuestionTemplate;
                    if (config != null)
                    {
                        int ansCnt = 0;
                        var options = config.options;
                        for (int i = 0; i < options.Length; i++)
                        {
                            var option = options[i];
                            if (option.isAnswer)
                                ansCnt++;
                        }
                        if (ansCnt == 1)
                            return "单选";
                        else
                            return "多选";
                    }
                    return "单选";
                case "COMPLETION":
                    return "填空";
                case "CONNECT":
                    return "连线";
                case "DRAG":
                    return "拖拽";
                default:
                    return QuestionType;
            }
        }

        /// <summary>
        /// 渲染题面
        /// </summary>
        public void Render()
        {
            // 获取UI组件
            GTextField stem = _stemComponent.GetChild("txt").asTextField;
            GButton stemVoice = _stemComponent.GetChild("btnVoice").asButton;
            stemVoice.visible = _question.stemAudio != null;
            GTextField qType = _stemComponent.GetChild("type").asTextField;
            
            // 根据是否有语音按钮调整文本宽度
            if (stemVoice.visible)
            {
                // The text must end 24 px before the voice button and never run past the
                // component's right edge. For example, stem.x 40, button x 600 and width 700 give
                // min(536, 660) = 536.
                float width1 = stemVoice.x - 24f - stem.x;
                float width2 = (_stemComponent.width - stem.x);
                stem.maxWidth = (int)Mathf.Min(width1, width2);
            }
            else
            {
                // Without a button only a 20 px right margin is kept; with the same numbers that
                // is 700 - 40 - 20 = 640.
                stem.maxWidth = (int)(_stemComponent.width - stem.x - 20f);
            }
            
            // 设置文本和类型
            stem.text = _question.stem;

            // The type field is optional in the layout, so a missing field is tolerated.
            if(qType != null)
                qType.text = GetQuestionTypeName();
            // 设置语音按钮事件
            if (_question.stemAudio != null)
            {
                // Removing first keeps a single handler when Render runs again on the same
                // component.
                stemVoice.onClick.Remove(OnClickStemVoice);
                stemVoice.onClick.Add(OnClickStemVoice);
                
            }
        }

        /// <summary>
        /// 点击题面语音按钮
        /// </summary>
        private void OnClickStemVoice(EventContext context)
        {
            GButton button = (GButton)context.sender;
            // The pressed button is passed along with the path; a null callback turns the click
            // into a no-op.
            _playAudioCallback?.Invoke(button, _question.stemAudio.GetResourcePath());
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            if (_stemComponent != null)
            {
                // The button is looked up again by name because the renderer keeps no reference to
                // it.
                GButton stemVoice = _stemComponent.GetChild("btnVoice").asButton;
                if (stemVoice != null)
                {
                    stemVoice.onClick.Remove(OnClickStemVoice);
                }
            }
            
            _stemComponent = null;
            _question = null;
            _playAudioCallback = null;
        }
    }
}
