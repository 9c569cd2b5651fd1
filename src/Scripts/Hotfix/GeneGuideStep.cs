/*
 * Holds the settings for one step of a guide: which step it is, where the highlighted hint sits
 * and how large and rounded it is, an optional area rectangle (blockArea), how the step counts as
 * finished, and text and audio values. The class only stores data and defines no methods beyond
 * constructors, so any behaviour comes from code that reads these fields.
 */
using FairyGUI;
using Newtonsoft.Json;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using System;
using Newtonsoft.Json.Linq;
using Debug = UnityEngine.Debug;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class GeneGuideStep
    {
        /// <summary>
        /// Members take implicit integer values from 0 (None) upward in declaration order, so
        /// inserting a member in the middle shifts the value of every later member wherever these
        /// values are stored or compared as numbers.
        /// </summary>
        public enum GeneGuideStepType
        {
            None,
            ShowTask,// 展示左侧任务栏
            ClickCodeArea,// 点击创意数字化积木面板
            ShowCursor,// 展示光标闪烁
            ClickKeyboardEntry,// 点击打开键盘按钮
            ShowKeyboard,// 展示键盘非闪烁按钮
            ShowKeyboardBlink,// 展示键盘闪烂
            ClickKeyboard1,// 点击键盘闪烂按钮（第一步）
            ClickKeyboard2,// 点击键盘闪烂按钮（第二步）
            ClickKeyboard3,// 点击键盘闪烂按钮（第三步）
            ClickKeyboard1WhenNoInput,// 没有积木的情况
            ClickKeyboard2WhenNoInput,
            ClickKeyboard3WhenNoInput,
            ClickRunButton,// 点击运行积木
            CompleteIDE,// 结束创意数字化积木面板
            ClickImEntry,// 点击打开表情互动视图
            ShowImView,// 展示互动视图
            ShowFaceBar,// 展示表情切换栏
            ClickFaceIntry,// 点击表情切换入口
            ClickFace,// 点击表情按钮
            ClickSendMsg,// 点击发送按钮
            ShowSendView,// 等待发送表情界面隐藏
            ClickIMClose,// 点击关闭按钮
            CompleteIM,

            LowAgeClickImEntry,// 引导低龄点符号
            LowAgeShowImView,// 展示低龄互动视图
            LowAgeShowClickVoiceBtn,// 展示低龄点击发音按钮（中间）
            
            LowAgeDemoRecording, // 低龄演示开始声音识别大球
            LowAgeDemoStopRecording, // 低龄演示停止声音识别大球
            LowAgeDemoSendResult, // 低龄演示发送表情包
            
            LowAgeClickVoiceBtn,// 低龄点击发音按钮（中间）
            LowAgeRecording,// 低龄点击发音后，显示对话界面
            LowAgeRecordingRemindStop,// 低龄提示点击发音按钮，停止开始对话
            LowAgeShowSendResult,// 低龄发送结果显示，提示语音识别到文字已发送
            LowAgeShowClickExitBtn,// 展示低龄点击退出按钮（之后的步骤不由互动视图发出）

            CompleteLowAgeIM,// 结束低龄表情互动视图
        }
        
        /// <summary>
        /// Stays None (value 0) unless assigned, since the constructor does not set it.
        /// </summary>
        public GeneGuideStepType stepType;
        
        /// <summary>
        /// 提示的起始位置
        /// </summary>
        public Vector2 showPos;

        /// <summary>
        /// 提示的宽高
        /// </summary>
        public Vector2 showArea;
        
        /// <summary>
        /// 提示框是否为圆角，值是半径
        /// </summary>
        public int cornerRadius;
        
        /// <summary>
        /// A rectangle given as a position and a size; a new instance starts at the origin and
        /// covers the FairyGUI root at its size when the instance is created.
        /// </summary>
        public class GeneBlockAreaInfo
        {
            public Vector2 pos;
            public Vector2 size;

            public GeneBlockAreaInfo()
            {
                this.pos = Vector2.zero;
                // Reads GRoot.inst at construction, so the root must already exist, and later
                // screen resizes do not change an existing instance.
                this.size = GRoot.inst.size;
            }
        }
        /// <summary>
        /// The step constructor leaves this null; it holds a value only once something assigns it.
        /// </summary>
        public GeneBlockAreaInfo blockArea;

        #region 步骤的完成条件
        /// <summary>
        /// 步骤的结束类型
        /// </summary>
        public enum StepFinishType
        {
            AudioEnd,// 音频播放自动结束
            ClickHole,// 点击当前挖出的区域
            Notify,// 通过外部发出通知完成
        }
        /// <summary>
        /// Defaults to AudioEnd, the first member, because the constructor leaves it unset.
        /// </summary>
        public StepFinishType finishType;
        #endregion

        #region GeneGuideInfo的备份信息
        /// <summary>
        /// 文案信息
        /// </summary>
        public string desc;

        /// <summary>
        /// 文案方向
        /// </summary>
        public bool descReverse;

        /// <summary>
        /// 要额外播放的音频
        /// </summary>
        public string audioOverride;
        #endregion
        
        /// <summary>
        /// 是否等待音频播放结束
        /// </summary>
        public bool needWaitAudio = true;

        /// <summary>
        /// Gives a 100 by 100 hint at (100, 100) with corner radius 20; desc and audioOverride stay
        /// null, descReverse stays false and needWaitAudio stays true from its initializer.
        /// </summary>
        public GeneGuideStep()
        {
            this.showPos = new Vector2(100, 100);
            this.showArea = new Vector2(100, 100);
            this.cornerRadius = 20;
        }
    }
}
