/*
 * Bridges the AI-hardware blocks to the running-panel UI, the camera, the microphone and the
 * PuppyBotAPI services, all through one lazily created singleton. Static tables turn block names
 * into board-specific animation assets and display layers. Other tables turn gesture and
 * expression names into recognizer class strings, and tone names into (voice id, engine) pairs.
 * Each recognition method turns on the camera or microphone, runs a PuppyBotAPI vision loop or ASR
 * session, and reports a numeric code through a callback after tracking it. The chat loop
 * alternates WaitForUserSpeech and ProcessAIResponseStreaming under a cancellation source shared
 * with StartAIChat and StopAIChat. The TTS entry points try the in-memory cache, then the online
 * cache, then live synthesis, and they share ttsCount and ttsCache; most waits also stop when the
 * running panel is no longer visible.
 */
using System;
using System.Threading;
using UnityEngine;
using ScratchIDE.Proxy;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using System.Collections.Generic;
using FairyGUI;
using LitJson;
using UnityEngine.Networking;
using Scripts.Hotfix.PuppyBot;
using Scripts.Hotfix.PuppyBot.Core;
using Scripts.Hotfix.Hardware;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
namespace Scripts.Hotfix
{
    /**
     * AI 小狗代理类 
     */
    public class AIDogProxy : IAIDogInterface
    {
        /// <summary>
        /// Maps block gesture names to the classname strings returned by the gesture recognizer;
        /// EnableGestureRecognition compares each requested name's value with every returned
        /// classname. Several keys share one value (数字2, 比耶 and 剪刀 all map to Two), so one detected
        /// class can satisfy whichever of them comes first in the requested list. A requested name
        /// missing from this table can never match.
        /// </summary>
        public static readonly Dictionary<string, string> GestureMap = new Dictionary<string, string>
        {
            {"数字1",   "One"},
            {"数字2",   "Two"},
            {"数字3",   "Three"},
            {"数字4",   "Four"},
            {"数字5",   "Five"},
            {"数字6",   "Six"},
            {"数字7",   "Seven"},
            {"数字8",   "Eight"},
            {"数字9",   "Nine"},
           {"比耶",    "Two"},
           {"剪刀",    "Two"},
           {"布",      "Five"},
           {"拳头",    "Fist"},
           {"石头",    "Fist"},
           {"666",     "Six"},
           {"手掌",    "Five"},
           {"比心",    "Heart_single"},
           {"OK",      "Ok"},
           {"祈祷",    "Prayer"},
           {"作揖",    "Congratulation"},
           {"作别",    "Honour"},
           {"单手比心", "Heart_single"},
           {"点赞",   "Thumb_up"},
           {"Diss",   "Thumb_down"},
           {"我爱你",   "ILY"},
           {"掌心向上", "Palm_up"},
           {"双手比心1", "Heart_1"},
           {"双手比心2", "Heart_2"},
           {"双手比心3", "Heart_3"},
           {"Rock", "Rock"},
           {"竖中指", "Insult"},
           {"-", "Face"},
        };
        //意图要做表情
        public static readonly Dictionary<string, string> EmotionMap = new Dictionary<string, string>
        {
            {"愤怒", "angry"},
            {"厌恶", "disgust"},
            {"恐惧", "fear"},
            {"高兴", "happy"},
            {"伤心", "sad"},
            {"惊讶", "surprise"},
            {"撅嘴", "pouty"},
            {"鬼脸", "grimace"},
            {"张嘴", "OpenMouth"},
            {"抬头", "LiftHead"},
            {"低头", "DownHead"},
            {"向左看", "LeftHead"},
            {"向右看", "RightHead"},
            {"眨眼", "Blink"},
            {"左眨眼", "LeftBlink"},
            {"右眨眼", "RightBlink"},
        };
        /// <summary>
        /// Background animations during which the mediator shows the camera image.
        /// ShowBackgroundAnim tests the final translated name against this list and hides the image
        /// for any other name.
        /// </summary>
        private static readonly List<string> cameraOpenAnimations = new List<string>()
        {
            "人脸识别",
            "手势识别"
        };
        
        // 狗类动画映射
        // EN内部名称(外部用户看不到此名称)
        // 动画prefab路径
        // 动画音频路径
        private static readonly Dictionary<string, AnimationDef> emojiDic_aiDog = new Dictionary<string, AnimationDef>
        {
            { "斜眼笑", new AnimationDef("", "aiDog/1.prefab", "aiDog/1.mp3") },
            { "倒霉", new AnimationDef("", "aiDog/2.prefab", "aiDog/2.mp3") },
            { "你好有本领", new AnimationDef("", "aiDog/3.prefab", "aiDog/3.mp3") },
            { "奥特曼", new AnimationDef("", "aiDog/4.prefab", "aiDog/4.mp3")},
            { "比心", new AnimationDef("", "aiDog/5.prefab", "aiDog/5.mp3")},
            { "666" , new AnimationDef("", "aiDog/6.prefab", "aiDog/6.mp3")},
            { "人脸识别", new AnimationDef("", "aiDog/7.prefab", "")},
            { "伤心", new AnimationDef("", "aiDog/8.prefab", "aiDog/8.mp3")},
            { "击掌", new AnimationDef("", "aiDog/9.prefab", "")},
            { "前进", new AnimationDef("", "aiDog/10.prefab", "")},
            { "右看", new AnimationDef("", "aiDog/11.prefab", "")},
            { "后退", new AnimationDef("", "aiDog/12.prefab", "")},
            { "吐血", new AnimationDef("", "aiDog/13.prefab", "aiDog/13.mp3")},
            { "喜欢", new AnimationDef("", "aiDog/14.prefab", "aiDog/14.mp3")},
            { "害怕", new AnimationDef("", "aiDog/15.prefab", "aiDog/15.mp3")},
            { "左看", new AnimationDef("", "aiDog/16.prefab", "")},
            { "开心", new AnimationDef("", "aiDog/17.prefab", "aiDog/17.mp3")},
            { "我-剪刀平剪刀", new AnimationDef("", "aiDog/18.prefab", "aiDog/ping.mp3")},
            { "我-剪刀胜布", new AnimationDef("", "aiDog/19.prefab", "aiDog/ying.mp3")},
            { "我-剪刀输石头", new AnimationDef("", "aiDog/20.prefab", "aiDog/shu.mp3")},
            { "我-布平布", new AnimationDef("", "aiDog/21.prefab", "aiDog/ping.mp3")},
            { "我-布胜石头", new AnimationDef("", "aiDog/22.prefab", "aiDog/ying.mp3")},
            { "我-布输剪刀", new AnimationDef("", "aiDog/23.prefab", "aiDog/shu.mp3")},
            { "我-石头平石头", new AnimationDef("", "aiDog/24.prefab", "aiDog/ping.mp3")},
            { "我-石头胜剪刀", new AnimationDef("", "aiDog/25.prefab", "aiDog/ying.mp3")},
            { "我-石头输布", new AnimationDef("", "aiDog/26.prefab", "aiDog/shu.mp3")},
            { "手势识别", new AnimationDef("", "aiDog/27.prefab", "")},
            { "拳头手势", new AnimationDef("", "aiDog/28.prefab", "")},
            { "点赞", new AnimationDef("", "aiDog/29.prefab", "aiDog/29.mp3")},
            { "石化", new AnimationDef("", "aiDog/30.prefab", "aiDog/30.mp3")},
            { "石头剪刀布", new AnimationDef("", "aiDog/31.prefab", "")},
            { "红温", new AnimationDef("", "aiDog/32.prefab", "aiDog/32.mp3")},
            { "跳舞", new AnimationDef("", "aiDog/33.prefab", "aiDog/33.mp3")},
            { "默认张嘴", new AnimationDef("", "aiDog/34.prefab", "")},
            { "默认闭嘴", new AnimationDef("", "aiDog/35.prefab", "")},
            { "听状态", new AnimationDef("", "aiDog/36.prefab", "")},
            { "识别失败反馈", new AnimationDef("", "aiDog/37.prefab", "")},
            { "惊呆了", new AnimationDef("", "aiDog/38.prefab", "aiDog/38.mp3")},
            { "睡眠", new AnimationDef("", "aiDog/39.prefab", "aiDog/39.mp3")},
            { "酷", new AnimationDef("", "aiDog/40.prefab", "aiDog/40.mp3")},
            { "眩晕", new AnimationDef("", "aiDog/41.prefab", "aiDog/41.mp3")},
            { "AI文字识别", new AnimationDef("", "aiDog/42.prefab", "")},
            { "卖萌", new AnimationDef("", "aiDog/43.prefab", "aiDog/43.mp3")},
            { "闪光狗眼", new AnimationDef("", "aiDog/44.prefab", "aiDog/44.mp3")},
            { "亲亲", new AnimationDef("", "aiDog/45.prefab", "aiDog/45.mp3")},
            { "AI加载", new AnimationDef("", "aiDog/46.prefab", "")},
            { "夸赞", new AnimationDef("", "aiDog/47.prefab", "aiDog/47.mp3")},
        };

        /// <summary>
        /// LiteAir-board counterpart of the aiDog asset table, read by GetAnimationDef when the
        /// board name equals DravilixLiteAir's. Keys are the translated names produced by
        /// TranslateAnimName_liteAir, so renaming a key here means renaming the matching value
        /// there. The Name argument is empty in every entry of both asset tables, and some entries
        /// carry an empty Music path.
        /// </summary>
        private static readonly Dictionary<string, AnimationDef> emojiDic_liteAir = new Dictionary<string, AnimationDef>
        {
            { "奥特曼", new AnimationDef("", "liteAir/1.prefab", "liteAir/1.mp3") },
            { "开心", new AnimationDef("", "liteAir/2.prefab", "liteAir/2.mp3") },
            { "倒霉", new AnimationDef("", "liteAir/3.prefab", "liteAir/3.mp3")},
            { "低头", new AnimationDef("", "liteAir/4.prefab", "")},
            { "眩晕", new AnimationDef("", "liteAir/5.prefab", "liteAir/5.mp3")},
            { "尴尬", new AnimationDef("", "liteAir/6.prefab", "liteAir/6.mp3")},
            { "舞蹈", new AnimationDef("", "liteAir/7.prefab", "liteAir/7.mp3")},
            { "害怕", new AnimationDef("", "liteAir/8.prefab", "liteAir/8.mp3")},
            { "吐血", new AnimationDef("", "liteAir/9.prefab", "liteAir/9.mp3")},
            { "红温", new AnimationDef("", "liteAir/10.prefab", "liteAir/10.mp3")},
            { "惊呆了", new AnimationDef("", "liteAir/11.prefab", "liteAir/1.mp3")},
            { "伤心", new AnimationDef("", "liteAir/12.prefab", "liteAir/12.mp3")},
            { "斜眼笑", new AnimationDef("", "liteAir/13.prefab", "liteAir/13.mp3")},
            { "夸赞", new AnimationDef("", "liteAir/14.prefab", "liteAir/14.mp3")},
            { "卖萌", new AnimationDef("", "liteAir/15.prefab", "liteAir/15.mp3")},
            { "默认", new AnimationDef("", "liteAir/16.prefab", "")},
            { "你好有本领", new AnimationDef("", "liteAir/17.prefab", "liteAir/17.mp3")},
            { "亲亲", new AnimationDef("", "liteAir/18.prefab", "")},
            { "闪光狗眼", new AnimationDef("", "liteAir/19.prefab", "")},
            { "胜利", new AnimationDef("", "liteAir/20.prefab", "liteAir/20.mp3")},
            { "失败", new AnimationDef("", "liteAir/21.prefab", "")},
            { "石化", new AnimationDef("", "liteAir/22.prefab", "liteAir/22.mp3")},
            { "AI加载", new AnimationDef("", "liteAir/23.prefab", "")},
            { "识别失败反馈", new AnimationDef("", "liteAir/24.prefab", "")},
            { "收音", new AnimationDef("", "liteAir/25.prefab", "")},
            { "睡眠", new AnimationDef("", "liteAir/26.prefab", "liteAir/26.mp3")},
            { "说话", new AnimationDef("", "liteAir/27.prefab", "")},
            { "思考", new AnimationDef("", "liteAir/28.prefab", "")},
            { "抬头", new AnimationDef("", "liteAir/29.prefab", "")},
            { "喜欢", new AnimationDef("", "liteAir/30.prefab", "liteAir/30.mp3")},
            { "再见", new AnimationDef("", "liteAir/31.prefab", "")},
            { "张嘴", new AnimationDef("", "liteAir/32.prefab", "")},
            { "酷", new AnimationDef("", "liteAir/33.prefab", "liteAir/33.mp3")},
            { "右眨眼", new AnimationDef("", "liteAir/34.prefab", "")},
            { "左眨眼", new AnimationDef("", "liteAir/35.prefab", "")},
            { "向右看", new AnimationDef("", "liteAir/36.prefab", "")},
            { "向左看", new AnimationDef("", "liteAir/37.prefab", "")},
            { "人脸识别", new AnimationDef("", "liteAir/38.prefab", "")},
            { "手势识别", new AnimationDef("", "liteAir/39.prefab", "")},
            { "石头剪刀布", new AnimationDef("", "liteAir/40.prefab", "")},
            { "我-布平布", new AnimationDef("", "liteAir/41.prefab", "liteAir/ping.mp3")},
            { "我-布胜石头", new AnimationDef("", "liteAir/42.prefab", "liteAir/ying.mp3")},
            { "我-布输剪刀", new AnimationDef("", "liteAir/43.prefab", "liteAir/shu.mp3")},
            { "我-剪刀平剪刀", new AnimationDef("", "liteAir/44.prefab", "liteAir/ping.mp3")},
            { "我-剪刀胜布", new AnimationDef("", "liteAir/45.prefab", "liteAir/ying.mp3")},
            { "我-剪刀输石头", new AnimationDef("", "liteAir/46.prefab", "liteAir/shu.mp3")},
            { "我-石头平石头", new AnimationDef("", "liteAir/47.prefab", "liteAir/ping.mp3")},
            { "我-石头胜剪刀", new AnimationDef("", "liteAir/48.prefab", "liteAir/ying.mp3")},
            { "我-石头输布", new AnimationDef("", "liteAir/49.prefab", "liteAir/shu.mp3")},
            { "AI文字识别", new AnimationDef("", "liteAir/50.prefab", "")},
        };

        /// <summary>
        /// Used both to start microphone recording and to open every realtime ASR session in this
        /// class, so recorder and recognizer agree on the PCM rate. Because it is a mutable static,
        /// a change takes effect at the next recording start and ASR start.
        /// </summary>
        public static int MicSampleRate = 16000;
        
        // AI配置界面 - 动作名称 映射到 Scratch List显示的名称
        private static readonly Dictionary<string, string> TranslateAnimName_AiDog = new Dictionary<string, string>
        {
            { "开心","开心" },
            { "跳舞", "跳舞" },
            { "伤心", "伤心" },
            { "喜欢", "喜欢" },
            { "害怕", "害怕" },
            { "红温", "红温" },
            { "奥特曼", "奥特曼" },
            { "倒霉", "倒霉" },
            { "吐血", "吐血" },
            { "斜眼笑", "斜眼笑" },
            { "佩服", "你好有本领" },
            { "石化", "石化" },
            { "卖萌", "卖萌" },
            { "亲亲", "亲亲" },
            { "晕", "眩晕" },
            { "惊呆了", "惊呆了" },
            { "耍酷", "酷" },
            { "闪光狗眼", "闪光狗眼" },
            { "夸赞", "夸赞" },
            {"石头vs石头", "我-石头平石头" },
            {"石头vs剪刀", "我-剪刀输石头" },
            {"石头vs布", "我-布胜石头" },
            {"剪刀vs石头", "我-石头胜剪刀" },
            {"剪刀vs剪刀", "我-剪刀平剪刀" },
            {"剪刀vs布", "我-布输剪刀" },
            {"布vs石头", "我-石头输布" },
            {"布vs剪刀", "我-剪刀胜布" },
            {"布vs布", "我-布平布" },
            {"比耶","比耶"},
            {"手掌", "手掌" },
            {"拳头", "拳头" },
            {"666", "666"},
            {"比心", "比心" },
            {"点赞", "点赞" },
            {"OK", "OK" },
            { "转场动画", "默认张嘴" },
            { "识别到关键词", "默认张嘴" },
            { "人脸识别", "人脸识别" },
            { "手势识别", "手势识别" },
            { "听状态", "听状态" },
            { "说状态", "默认张嘴" },
            { "AI文字识别", "AI文字识别" },
            { "AI加载", "AI加载" },
            { "运行错误反馈", "识别失败反馈" },
        };
        
        // AI配置界面 - 动作名称 映射到 Scratch List显示的名称
        private static readonly Dictionary<string, string> TranslateAnimName_liteAir = new Dictionary<string, string>
        {
            { "开心","开心" },
            { "跳舞", "舞蹈" },
            { "伤心", "伤心" },
            { "喜欢", "喜欢" },
            { "害怕", "害怕" },
            { "胜利", "胜利" },
            { "失败", "失败" },
            { "思考中", "思考" },
            { "再见", "再见" },
            { "尴尬", "尴尬" },
            { "睡觉", "睡眠" },
            { "张嘴", "张嘴" },
            { "抬头", "抬头" },
            { "低头", "低头" },
            { "向左看", "向左看" },
            { "向右看", "向右看" },
            { "眨左眼", "左眨眼" },
            { "眨右眼", "右眨眼" },
            { "红温", "红温" },
            { "奥特曼", "奥特曼" },
            { "倒霉", "倒霉" },
            { "吐血", "吐血" },
            { "斜眼笑", "斜眼笑" },
            { "佩服", "你好有本领" },
            { "石化", "石化" },
            { "卖萌", "卖萌" },
            { "亲亲", "亲亲" },
            { "晕", "眩晕" },
            { "惊呆了", "惊呆了" },
            { "耍酷", "酷" },
            { "闪光狗眼", "闪光狗眼" },
            { "夸赞", "夸赞" },
            {"石头vs石头", "我-石头平石头" },
            {"石头vs剪刀", "我-剪刀输石头" },
            {"石头vs布", "我-布胜石头" },
            {"剪刀vs石头", "我-石头胜剪刀" },
            {"剪刀vs剪刀", "我-剪刀平剪刀" },
            {"剪刀vs布", "我-布输剪刀" },
            {"布vs石头", "我-石头输布" },
            {"布vs剪刀", "我-剪刀胜布" },
            {"布vs布", "我-布平布" },
            {"比耶","比耶"},
            {"手掌", "手掌" },
            {"拳头", "拳头" },
            {"666", "666"},
            {"比心", "比心" },
            {"点赞", "点赞" },
            {"OK", "OK" },
            { "转场动画", "说话" },
            { "识别到关键词", "说话" },
            { "人脸识别", "人脸识别" },
            { "手势识别", "手势识别" },
            { "听状态", "收音" },
            { "说状态", "说话" },
            { "AI文字识别", "AI文字识别" },
            { "AI加载", "AI加载" },
            { "运行错误反馈", "识别失败反馈" },
        };

        /// <summary>
        /// 动画所在层
        /// 0表示背景
        /// 1表示前景
        /// </summary>
        private static readonly Dictionary<string, int> AnimLayer_AiDog = new Dictionary<string, int>
        {
            { "开心",0 },
            { "跳舞", 0 },
            { "伤心", 0 },
            { "喜欢", 0 },
            { "害怕", 0 },
            { "红温", 0 },
            { "奥特曼", 0 },
            { "倒霉", 0 },
            { "吐血", 0 },
            { "斜眼笑", 0 },
            { "佩服", 0 },
            { "石化", 0 },
            { "卖萌", 0 },
            { "亲亲", 0 },
            { "晕", 0 },
            { "惊呆了", 0 },
            { "耍酷", 0 },
            { "闪光狗眼", 0 },
            { "夸赞", 0 },
            {"石头vs石头", 1  },
            {"石头vs剪刀", 1 },
            {"石头vs布", 1  },
            {"剪刀vs石头", 1  },
            {"剪刀vs剪刀", 1  },
            {"剪刀vs布", 1  },
            {"布vs石头", 1  },
            {"布vs剪刀", 1  },
            {"布vs布", 1  },
            {"比耶", 2},
            {"手掌", 2 },
            {"拳头", 2 },
            {"666", 2},
            {"比心", 2 },
            {"点赞", 2 },
            {"OK", 2 },
            { "转场动画", 0 },
            { "识别到关键词", 0 },
            { "人脸识别", 0 },
            { "手势识别", 0 },
            { "听状态", 0 },
            { "说状态", 0 },
            { "AI文字识别", 0 },
            { "AI加载", 0 },
            { "运行错误反馈", 0 },
        };

        /// <summary>
        /// Layer for each config-screen action name on the LiteAir board, read by ShowAnim with the
        /// untranslated name. ShowAnim sends 0 to the background player and 1 to the foreground
        /// player. Every other value, here 2 for hand gestures, goes to ShowGesture, and names
        /// absent from the table default to 0.
        /// </summary>
        private static readonly Dictionary<string, int> AnimLayer_liteAir = new Dictionary<string, int>
        {
            { "开心",0 },
            { "跳舞", 0 },
            { "伤心", 0 },
            { "喜欢", 0 },
            { "害怕", 0 },
            { "胜利", 0 },
            { "失败", 0 },
            { "思考中", 0 },
            { "再见", 0 },
            { "尴尬", 0 },
            { "睡觉", 0 },
            { "张嘴", 0 },
            { "抬头", 0 },
            { "低头", 0 },
            { "向左看", 0 },
            { "向右看", 0 },
            { "眨左眼", 0 },
            { "眨右眼", 0 },
            { "红温", 0 },
            { "奥特曼", 0 },
            { "倒霉", 0 },
            { "吐血", 0 },
            { "斜眼笑", 0 },
            { "佩服", 0 },
            { "石化", 0 },
            { "卖萌", 0 },
            { "亲亲", 0 },
            { "晕", 0 },
            { "惊呆了", 0 },
            { "耍酷", 0 },
            { "闪光狗眼", 0 },
            { "夸赞", 0 },
            {"石头vs石头", 1  },
            {"石头vs剪刀", 1 },
            {"石头vs布", 1  },
            {"剪刀vs石头", 1  },
            {"剪刀vs剪刀", 1  },
            {"剪刀vs布", 1  },
            {"布vs石头", 1  },
            {"布vs剪刀", 1  },
            {"布vs布", 1  },
            {"比耶", 2},
            {"手掌", 2 },
            {"拳头", 2 },
            {"666", 2},
            {"比心", 2 },
            {"点赞", 2 },
            {"OK", 2 },
            { "转场动画", 0 },
            { "识别到关键词", 0 },
            { "人脸识别", 0 },
            { "手势识别", 0 },
            { "听状态", 0 },
            { "说状态", 0 },
            { "AI文字识别", 0 },
            { "AI加载", 0 },
            { "运行错误反馈", 0 },
        };
        
        /// <summary>
        /// Exact membership test against cameraOpenAnimations using default string equality; a name
        /// with extra whitespace returns false.
        /// </summary>
        private bool IsCameraOpenAnim(string name)
        {
            return cameraOpenAnimations.Contains(name);
        }

        // key 声音名称-功能
        // Item1 音色
        // Item2 TTS引擎版本
        private static readonly Dictionary<string, (string, string)> VoiceNameDef = new Dictionary<string, (string, string)>
        {
            {"猴哥", ("cosyvoice-v3-plus-wukong-caf3d61335b64154b4cd97a095bda43e", "cosyvoice-v3-plus")},// 猴哥
            {"憨憨熊", ("cosyvoice-v3-plus-hanxiong-6ead9108944c403eb4c9ec56c7a3cb7b", "cosyvoice-v3-plus")},// 憨憨熊
            {"霸气机甲", ("cosyvoice-v3-plus-jijia-708a529ba5eb46e288b571b908be2cf3", "cosyvoice-v3-plus")},// 霸气机甲
            {"小核桃", ("106624", "baidu-clone")},// 百度女童声
            {"小男孩", ("cosyvoice-v3-plus-boy-0ae5c888f47f465c9206ab72876d0207", "cosyvoice-v3-plus")},// 男童
            {"小女孩", ("cosyvoice-v3-plus-girl-b5dae076bc79499e80445a2373f49038", "cosyvoice-v3-plus")},// 女童
            {"太乙仙人", ("106625", "baidu-clone")},// 百度男童声
            {"北京话", ("4154", "baidu-tts")},
            {"四川话", ("4139", "baidu-tts")},
            {"陕西话", ("4150", "baidu-tts")},
            {"东北话", ("longlaotie_v2", "cosyvoice-v2")},
            {"机器人", ("longjiqi", "cosyvoice-v2")},
            {"阿怪", ("cosyvoice-v3.5-plus-aguai-d3a7a85d28e34b2f8802c4dca22b4950", "cosyvoice-v3.5-plus")},
            {"宇航老师", ("cosyvoice-v3.5-plus-yuhang-4829f20a8bfb4c37a0253c3dd8848373", "cosyvoice-v3.5-plus")},// 宇航老师
            
        };

        /// <summary>
        /// Returns the (voice id, engine) pair for a tone name; the TTS methods pass both values
        /// straight to PuppyBotAPI.StartTTS.
        /// </summary>
        public static (string,string) GetVoiceNameDef(string name)
        {
            if (VoiceNameDef.TryGetValue(name, out var def))
            {
                return def;
            }
            // Unknown tones yield two empty strings, and every TTS entry point tests the voice id
            // for empty and substitutes its default tone.
            return (string.Empty, string.Empty);
        }
        
        /// <summary>
        /// Any board name other than the LiteAir one, including null or an unknown board, falls
        /// back to the aiDog translation table.
        /// </summary>
        private Dictionary<string, string> GetTranslateAnimNameDic(string boardName)
        {
            if(boardName == DravilixLiteAir.BOARD_INFO.BoardName)
                return TranslateAnimName_liteAir;
            else
                return TranslateAnimName_AiDog;
        }
        /// <summary>
        /// Same fallback rule as the translation selector: only the exact LiteAir board name picks
        /// the LiteAir layer table.
        /// </summary>
        private Dictionary<string, int> GetAnimLayerDic(string boardName)
        {
            if(boardName == DravilixLiteAir.BOARD_INFO.BoardName)
                return AnimLayer_liteAir;
            else
                return AnimLayer_AiDog;
        }

        /// <summary>
        /// Unlike the two table selectors, this returns null both for a board that is neither Dog
        /// nor LiteAir and for an unknown animation name, so callers must null-check.
        /// </summary>
        public AnimationDef GetAnimationDef(string animName, string boardName)
        {
            if(boardName == DravilixDog.BOARD_INFO.BoardName)
            {
                if(emojiDic_aiDog.TryGetValue(animName, out var def))
                {
                    return def;
                }
            }
            else if(boardName == DravilixLiteAir.BOARD_INFO.BoardName)
            {
                if(emojiDic_liteAir.TryGetValue(animName, out var def))
                {
                    return def;
                }
            }
            return null;
        }

        /// <summary>
        /// Holder for one animation's name, prefab path and audio path. The fields are public and
        /// mutable, and GetAnimationDef hands out the same table instance to every caller.
        /// </summary>
        public class AnimationDef
        {
            public string Name;
            public string Prefab;
            public string Music;
            
            public AnimationDef(string name, string prefab, string music)
            {
                Name = name;
                Prefab = prefab;
                Music = music;
            }
        }
        
        /// <summary>
        /// Backing field of the singleton; because the constructor is private, Instance is the only
        /// way to obtain an AIDogProxy.
        /// </summary>
        private static AIDogProxy s_instance;
        public static AIDogProxy Instance
        {
            get
            {
                // Created on first access, which is also when _courseProxy is fetched from the
                // facade; that reference is not refreshed afterwards.
                if (s_instance == null)
                {
                    s_instance = new AIDogProxy();
                }

                return s_instance;
            }
        }
        /// <summary>
        /// Prefix that LogInternal and the chat error log prepend, so this class's messages can be
        /// filtered together.
        /// </summary>
        const string TAG = "[AIDogProxy]";
        
        void LogInternal(string message)
        {
            Debug.Log(TAG + message);
        }

        //是否已经录入人脸
        public bool IsFaceRecorded = false;
        
        //业务人员
        private CourseProxy _courseProxy;
        
        /// <summary>
        /// Last non-empty chat session id. StartAIChat keeps the previous value when a new request
        /// returns empty, and ProcessAIResponseStreaming sends it with every SSE request.
        /// </summary>
        private string _chatSessionId = string.Empty;
        /// <summary>
        /// Shared by StartAIChat, RunAIChatLoop and StopAIChat. Starting a chat cancels the
        /// previous source before replacing it, so only the newest chat loop keeps running.
        /// </summary>
        CancellationTokenSource _aiChatCancellationTokenSource;
        
        /// <summary>
        /// Board name that selects the translation, layer and asset tables, and decides whether the
        /// SSE chat gets the extra xiaohe argument. It defaults to the Dog board and is changed
        /// only by SetAnimKey.
        /// </summary>
        private string _animKey = DravilixDog.BOARD_INFO.BoardName;

        /// <summary>
        /// Counts exceptions caught during keyword recognition; from the third one on, each
        /// exception shows the restart hint. Nothing in this class resets it.
        /// </summary>
        private int keyWordsRecognitionExceptionCount = 0;

        /// <summary>
        /// Generation counter bumped by each live TTS request. StartTTSPCM compares its captured
        /// value with the current one, so a request overtaken by a newer one skips its final stop
        /// and callback.
        /// </summary>
        private long ttsCount = 0;

        // 单例
        private AIDogProxy()
        {
            // The course proxy is resolved once here; the tracking calls throughout the class
            // reach LearningProxy through it.
            _courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
        }

        public static int HasUserAuthorization(UserAuthorization authorization)
        {
            return 0;
        }

        #region camera

        /// <summary>
        /// Requests one JPEG as raw bytes. The result arrives only through the callback, since
        /// nothing is returned here.
        /// </summary>
        public static void GetCameraJpgBytes(Action<byte[]> callback)
        {
            var instance = WebCamTextureManager.Instance;
            instance.CaptureJPGAsync(callback, 90, 640, 480, 30);
        }
        
        /// <summary>
        /// Base64 variant that GetCameraFrameBase64 uses for the recognition loops. It passes 320,
        /// 240 where the byte variant passes 640, 480, and the other arguments are the same.
        /// </summary>
        public static void GetCameraJpgBase64(Action<string> callback)
        {
            var instance = WebCamTextureManager.Instance;
            instance.CaptureJPGBase64Async(callback, 90, 320, 240, 30);
        }
        #endregion

        #region microphone

        /// <summary>
        /// Despite the callback form, this runs synchronously: it passes the recorder's
        /// GetNewAudioDataAsPcmBytes result to the callback at once, on the calling thread.
        /// </summary>
        public static void GetMicPCMBytes(Action<byte[]> callback)
        {
            var instance = StreamingMicrophoneRecorder.Instance;
            var pcmBytes = instance.GetNewAudioDataAsPcmBytes();
            callback?.Invoke(pcmBytes);
        }

        #endregion
        
        /// <summary>
        /// Enabling starts the webcam with a null first argument and 640, 480, 20, and reports the
        /// manager's error value cast to int. Disabling stops the webcam and reports 0, "stop"
        /// synchronously. The recognition methods log the reported code and then continue based
        /// only on panel visibility.
        /// </summary>
        public void EnableCamera(bool enable, Action<int, string> callback)
        {
            var instance = WebCamTextureManager.Instance;
            if (enable)
            {
                instance.StartWebCam(null,640,480,20,
                    (error, msg) =>
                    {
                        callback?.Invoke((int)error, msg);
                    });
            }
            else
            {
                instance.StopWebCam();
                // Reported synchronously, so callers of the disable path get the callback before
                // this method returns.
                callback?.Invoke(0, "stop");
            }
        }

        /// <summary>
        /// Microphone counterpart of EnableCamera, recording at MicSampleRate. Enabling pauses the
        /// iOS mixer before recording starts, and disabling resumes it only after recording stops,
        /// so the pause and resume bracket the recording.
        /// </summary>
        public void EnableMicrophone(bool enable, Action<int, string> callback)
        {
            LogInternal($"EnableMicrophone {enable}");
            var instance = StreamingMicrophoneRecorder.Instance;
            if (enable)
            {
                PauseMixer(true);
                instance.StartRecording(null, MicSampleRate,
                    (error, msg) =>
                    {
                        LogInternal($"StartRecording callback {msg}");
                        callback?.Invoke((int)error, msg);
                    });
            }
            else
            {
                instance.StopRecording();
                // Runs even when recording was never started, so a disable call always resumes the
                // mixer.
                PauseMixer(false);
                callback?.Invoke(0, "stop");
            }
        }

        /// <summary>
        /// Entry point for animation blocks: it tracks the name, translates it through the current
        /// board's table, then picks a player from the layer table. Example on the Dog board: 佩服
        /// translates to 你好有本领 and has layer 0, so the background player gets 你好有本领. A name missing
        /// from both tables is passed through unchanged on layer 0.
        /// </summary>
        public void ShowAnim(string animName, Action<int> callback)
        {
            _courseProxy.LearningProxy?.TrackHardwareShowAnim(animName);
            
            string translateName = animName;
            var translateAnimNameDic = GetTranslateAnimNameDic(_animKey);
            if (translateAnimNameDic.ContainsKey(animName))
            {
                translateName = translateAnimNameDic[animName];
            }
            
            int showLayer = 0;
            var animLayerDic = GetAnimLayerDic(_animKey);
            // Looked up with the untranslated name, because the layer tables share their keys with
            // the translation tables, not with the asset tables.
            if (animLayerDic.ContainsKey(animName))
            {
                showLayer = animLayerDic[animName];
            }

            // Layer 2, and any value other than 0 or 1, goes to ShowGesture, which hands the name
            // to the mediator without any further table lookup.
            if (showLayer == 0)
            {
                ShowBackgroundAnim(translateName, callback);
            }
            else if (showLayer == 1)
            {
                ShowForegroundAnim(translateName, callback);
            }
            else
            {
                ShowGesture(translateName, callback);
            }
        }

        /// <summary>
        /// Reports -1 when the name is empty or the running panel's mediator is not registered.
        /// Otherwise the foreground player runs the animation for the current board and owns
        /// endCallback from then on.
        /// </summary>
        private void ShowForegroundAnim(string animName, Action<int> endCallback)
        {
            var mediator = VeryFacade.Instance.RetrieveMediator("PopupDogRunningMediator") as PopupDogRunningMediator;
            if (string.IsNullOrEmpty(animName) || mediator == null)
            {
                endCallback?.Invoke(-1);
                return;
            }
            
            // Looks the name up again in the same board table. Only names that are also table keys
            // change here; for example, an already translated 你好有本领 is not a key and passes
            // through as is.
            var translateAnimNameDic = GetTranslateAnimNameDic(_animKey);
            if (translateAnimNameDic.ContainsKey(animName))
            {
                animName = translateAnimNameDic[animName];
            }
            
            mediator?.PlayForegroundAnimation(animName, endCallback, _animKey);
        }

        /// <summary>
        /// Public, so callers can reach the background player directly without the layer choice in
        /// ShowAnim; missing name or mediator reports -1 as in the foreground helper.
        /// </summary>
        public void ShowBackgroundAnim(string animName, Action<int> endCallback)
        {
            var mediator = VeryFacade.Instance.RetrieveMediator("PopupDogRunningMediator") as PopupDogRunningMediator;
            if (string.IsNullOrEmpty(animName) || mediator == null)
            {
                endCallback?.Invoke(-1);
                return;
            }

            var translateAnimNameDic = GetTranslateAnimNameDic(_animKey);
            if (translateAnimNameDic.ContainsKey(animName))
            {
                animName = translateAnimNameDic[animName];
            }
            
            mediator?.PlayBackgroundAnimation(animName, endCallback, _animKey);
            // Runs after the animation starts. It shows the camera image only for the face and
            // gesture recognition animations and hides it for every other background animation.
            mediator?.SetCameraImageVisible(IsCameraOpenAnim(animName));
        }

        /// <summary>
        /// Interrupts the foreground animation with the interrupt status code; like the other
        /// static helpers, it does nothing when the mediator is not registered.
        /// </summary>
        public static void HideForegroundAnim()
        {
            var mediator = VeryFacade.Instance.RetrieveMediator("PopupDogRunningMediator") as PopupDogRunningMediator;
            mediator?.StopFgAnim(AnimationEndStatusCode.EmojiCode_Interrupt, true);
        }
        
        
        
        /// <summary>
        /// Background counterpart of HideForegroundAnim, with the same interrupt status and second
        /// argument.
        /// </summary>
        public static void HideBackgroundAnim()
        {
            var mediator = VeryFacade.Instance.RetrieveMediator("PopupDogRunningMediator") as PopupDogRunningMediator;
            mediator?.StopBgAnim(AnimationEndStatusCode.EmojiCode_Interrupt, true);
        }

        /// <summary>
        /// Unlike the two animation helpers, a missing mediator here means endCallback is never
        /// invoked.
        /// </summary>
        public void ShowGesture(string name, Action<int> endCallback)
        {
            var mediator = VeryFacade.Instance.RetrieveMediator("PopupDogRunningMediator") as PopupDogRunningMediator;
            mediator?.ShowGesture(name, endCallback);
        }

        public static void HideGesture()
        {
            var mediator = VeryFacade.Instance.RetrieveMediator("PopupDogRunningMediator") as PopupDogRunningMediator;
            mediator?.HideGesture();
        }

        /// <summary>
        /// Opens the panel window only when it is not already visible, so repeated calls don't open
        /// it twice. Hiding goes through the mediator and does nothing if the mediator is not
        /// registered.
        /// </summary>
        public void ShowRunningPanel(bool visible)
        {
            if (visible)
            {
                if (!PopupDogRunningMediator.IsVisible)
                {
                    VeryFacade.Instance.ShowWindowAsync("PopupDogRunning.AIDog");
                }
                else
                {
                    Debug.LogFormat("tracer--- wanted show PopupDogRunningView but is already visible");
                }
            }
            else
            {
                var mediator = VeryFacade.Instance.RetrieveMediator("PopupDogRunningMediator") as PopupDogRunningMediator;
                mediator?.Hide();
            }
        }

        /// <summary>
        /// Replaces the whole chat text; WaitForUserSpeech clears it with an empty string whenever
        /// listening begins.
        /// </summary>
        public static void SetChatText(string txt)
        {
            var mediator = VeryFacade.Instance.RetrieveMediator("PopupDogRunningMediator") as PopupDogRunningMediator;
            mediator?.SetChatText(txt);
        }

        /// <summary>
        /// Appends one streamed chunk; ProcessAIResponseStreaming calls this for every SSE message.
        /// </summary>
        public static void FeedChatText(string txt)
        {
            var mediator = VeryFacade.Instance.RetrieveMediator("PopupDogRunningMediator") as PopupDogRunningMediator;
            mediator?.AddChatText(txt);
        }

        /// <summary>
        /// Switches the mediator's speaking mode. StartTTSPCM and each chat turn enable it before
        /// audio is fed.
        /// </summary>
        public void EnableAISpeak(bool enable)
        {
            var mediator = VeryFacade.Instance.RetrieveMediator("PopupDogRunningMediator") as PopupDogRunningMediator;
            mediator?.EnableAISpeak(enable);
        }

        /// <summary>
        /// Pushes one PCM chunk to the mediator's speaker, from StartTTSPCM's live path and the
        /// chat stream. When the mediator is missing, the log prints "null" and the chunk is
        /// dropped.
        /// </summary>
        public static void FeedAISpeak(Byte[] pcm)
        {
            var mediator = VeryFacade.Instance.RetrieveMediator("PopupDogRunningMediator") as PopupDogRunningMediator;
            Debug.LogFormat("tracer--- feed ai speak pcm {0}", mediator?.ToString() ?? "null");
            mediator?.FeedAISpeak(pcm);
        }

        /// <summary>
        /// Checks device presence before a program runs, camera first. The first missing device
        /// shows one dialog, tracks the event and returns false without checking the next device.
        /// </summary>
        public async FSTask<bool> CheckDeviceAvailableBeforeRun(bool checkCamera, bool checkMicrophone)
        {
            // The word device is a placeholder, replaced with the camera or microphone word just
            // before the dialog is built.
            string warningMsg = "运行当前代码前需要使用device，请检查device连接情况。\n你也可以点击手机体验按钮,使用手机扫码体验。";
            if (checkCamera)
            {
                warningMsg = warningMsg.Replace("device", "摄像头");
                // Camera presence comes from the webcam manager's device list; a null list and an
                // empty list are treated alike.
                var availableDevice = WebCamTextureManager.GetAvailableDevices();
                if(availableDevice == null || availableDevice.Length == 0)
                {
                    await UIUtil.MsgBox("MsgBoxStyle3.Common", "未检测到摄像头", warningMsg, "知道了", "", MsgBoxType.Common, msgWin =>
                    {
                        msgWin.promptTextField.align = AlignType.Left;
                    });
                    _courseProxy?.LearningProxy?.TrackCameraUnavailable();
                    return false;
                }
                else
                {
                    availableDevice = null;
                }
            }
            if (checkMicrophone)
            {
                warningMsg = warningMsg.Replace("device", "麦克风");
                // Microphone presence comes from Unity's Microphone.devices, not from the
                // streaming recorder.
                var availableDevice = Microphone.devices;
                if(availableDevice == null || availableDevice.Length == 0)
                {
                    await UIUtil.MsgBox("MsgBoxStyle3.Common", "未检测到麦克风", warningMsg, "知道了", "", MsgBoxType.Common, msgWin =>
                    {
                        msgWin.promptTextField.align = AlignType.Left;
                    });
                    _courseProxy?.LearningProxy?.TrackMicUnavailable();
                    return false;
                }
                else
                {
                    availableDevice = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true when no face is needed or one is already recorded. Otherwise it waits for
        /// the hint dialog to close, opens the mobile or desktop enrollment window and returns
        /// false so the caller does not run. IsFaceRecorded is a public field that this class never
        /// sets.
        /// </summary>
        public async FSTask<bool> CheckFaceInput(bool needFaeceInput)
        {
            if (needFaeceInput && !IsFaceRecorded)
            {
                string hintMessage = "需要先进行人脸录入，智能硬件才能\n识别到你哦~";
                await UIUtil.MsgBox("MsgBoxStyle6.Common", "", hintMessage, "立即录入");
                if (UnityEngine.Application.isMobilePlatform)
                {
                    VeryFacade.Instance.ShowWindowAsync("PopupFaceRollIn_Mobile.FaceRollIn");
                }
                else
                {
                    VeryFacade.Instance.ShowWindowAsync("PopupFaceRollIn.FaceRollIn");
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles a face-input refresh message and acts only when source is upload. Success shows
        /// a check-mark hint, and failure reads errorCode to choose the hint text.
        /// </summary>
        public void HandleRefreshFaceInputState(JsonData jd)
        {
            string source = (string)jd["source"];
            bool ret = jd.ReadBool("result");
            if (source == "upload")
            {
                if (ret)
                {
                    VeryFacade.Instance.ShowHint("[img]ui://FaceRollIn/CheckMark[/img] 人脸录入成功");
                }
                else
                {
                    int err = jd.ReadInt("errorCode");
                    string msg = "[img]ui://FaceRollIn/ExclamationMark[/img] 录入失败，请保持人脸画面清晰重新录入";
                    // Error code 15206 selects the alternate failure hint; every other code keeps
                    // the default text.
                    if (err == 15206)
                    {
                        msg = "[img]ui://FaceRollIn/ExclamationMark[/img] 录入失败，请保持画面中只有一张人脸";
                    }
                    VeryFacade.Instance.ShowHint(msg);
                }
            }
        }

        /// <summary>
        /// Requests camera permission, then microphone permission, and stops at the first denial. A
        /// denial shows a two-button dialog, and result 1 opens the system settings for that
        /// permission. False is returned whatever the user picks, so the caller has to ask again.
        /// </summary>
        public async FSTask<bool> CheckAuthorization(bool camera, bool mic)
        {
            if (camera)
            {
                CameraAccessController cameraAccessController = new CameraAccessController();
                // Awaits the platform permission flow; the microphone is not asked for when the
                // camera is denied.
                bool cameraGranted = await cameraAccessController.EnsurePermissionAsync();
                if (!cameraGranted)
                {
                    string errorHint = "运行过程中需要使用相机\n请在系统设置中开启权限";
                    var ret = await UIUtil.MsgBox("MsgBoxStyle3.Common", "小提示", errorHint,
                        "去设置", "取消", MsgBoxType.ConfirmOrCancel);
                    if (ret == 1)
                    {
                        // Camera settings open through the global NativeCamera type, while the
                        // microphone branch uses its own controller's OpenSettings.
                        global::NativeCamera.OpenSettings();
                    }
                    return false;
                }
                else
                {
                    cameraAccessController = null;
                }
            }
            if (mic)
            {
                AudioAccessController audioAccessController = new AudioAccessController();
                bool micGranted = await audioAccessController.EnsurePermissionAsync();
                if (!micGranted)
                {
                    string errorHint = "运行过程中需要使用麦克风\n请在系统设置中开启权限";
                    var ret = await UIUtil.MsgBox("MsgBoxStyle3.Common", "小提示", errorHint,
                        "去设置", "取消", MsgBoxType.ConfirmOrCancel);
                    if (ret == 1)
                    {
                        audioAccessController.OpenSettings();
                    }
                    return false;
                }
                else
                {
                    audioAccessController = null;
                }
            }
            return true;
        }

        #region 嵌入 (这些接口不通过 PuppyBotService 的 LocalApi)

        /// <summary>
        /// 获取相机图片（只传回一帧）
        /// 异步获取摄像头帧数据，通过回调返回Base64编码的帧
        /// </summary>
        private static async FSTask<string> GetCameraFrameBase64()
        {
            // 使用单帧进度捕获模式，等待一帧
            var errorCode = new { imgBase64Str = string.Empty, waiting = true };
            // 设置回调
            var startTime = 0;
            // GetCameraFrameBase64 polls in 100 ms steps up to this limit. The capture callback
            // replaces the anonymous-type local, which the lambda and the loop share as a captured
            // variable.
            var maxWaitDuration = 1000;
            GetCameraJpgBase64(
                base64 =>
                {
                    errorCode = new
                    {
                        imgBase64Str = base64,
                        waiting = false
                    };
                });
            // Example: a frame arriving after 250 ms is seen after the third delay, at 300 ms.
            // With no frame, the loop ends after ten delays and the method returns the empty
            // string from the initial value.
            while (errorCode.waiting && startTime < maxWaitDuration)
            {
                await FSTask.Delay(100);
                startTime += 100;
            }
            return errorCode.imgBase64Str;
        }

        /// <summary>
        /// 人脸识别
        /// </summary>
        public void EnableFaceRecognition(int timeoutMs, Action<int, string> callback)
        {
            // Starts the camera and, inside its callback, a FaceMatch vision loop. The caller's
            // callback gets code 0 with the recognizer text, 2 on timeout, or a parsed error code.
            LogInternal("EnableFaceRecognition");
            // Real-time start mark; the tracked duration in milliseconds therefore includes the
            // time the camera takes to start.
            float startTime = Time.realtimeSinceStartup;
            EnableCamera(true, (ret, msg) =>
            {
                LogInternal($"FaceRecognition EnableCamera callback code:{ret}, msg:{msg}");
                // If the running panel closed while the camera was starting, recognition never
                // starts and callback is never invoked; the gesture, voice and expression methods
                // share this rule.
                if(!PopupDogRunningMediator.IsVisible)
                {
                    return;
                }
                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                // Declared before the call so the found handler can stop the loop by id; it is
                // assigned when StartVisionRecognizeLoop returns.
                var faceMatchId = 0;
                var duration = 1000;
                Action<int, string> onResult = (resultCode, resultMsg) =>
                {
                    // 这个要在所有埋点的最后执行。
                    _courseProxy.LearningProxy?.TrackHardwareAiFaceRecognitionResult((int)((Time.realtimeSinceStartup - startTime) * 1000), resultCode == 0, resultCode);
                    callback?.Invoke(resultCode, resultMsg);
                };
                // Users with no AppProxy or a non-positive id are sent as 101. Frames come from
                // GetCameraFrameBase64, and 1000 and timeoutMs are passed as the last two
                // arguments.
                faceMatchId = PuppyBotAPI.Instance.StartVisionRecognizeLoop(
                            appProxy?.UserId > 0 ? appProxy.UserId : 101,
                            VisionType.FaceMatch,
                            GetCameraFrameBase64,
                            (foundRet) =>
                            {
                                // A match stops the loop, turns the camera off and reports code 0
                                // with the recognizer's text.
                                PuppyBotAPI.Instance.StopVisionRecognizeLoop(faceMatchId);
                                EnableCamera(false, (r, m) =>
                                {
                                    
                                });
                                onResult(0, foundRet);
                            },
                            () =>
                            {
                                // Timeout turns the camera off and reports code 2.
                                LogInternal("FaceRecognition timeout");
                                EnableCamera(false, (r, m) =>
                                {
                                    
                                });
                                onResult(2, "timeout");
                            },
                            (onErrorMsg) =>
                            {
                                LogInternal("FaceRecognition onErrorMsg " + onErrorMsg);
                                EnableCamera(false, (r, m) =>
                                {

                                });
                                // Error text of the form "code : message" yields its leading
                                // number as the result code; for example, "1001 : network" reports
                                // 1001. Text without a numeric prefix reports 1, and the full text
                                // is the message in both cases.
                                var splitRet = onErrorMsg.Split(" : ");
                                if (splitRet.Length > 0)
                                {
                                    if (int.TryParse(splitRet[0], out var code))
                                    {
                                        onResult(code, onErrorMsg);
                                    }
                                    else
                                    {
                                        onResult(1, onErrorMsg);
                                    }
                                }
                                else
                                {
                                    onResult(1, onErrorMsg);
                                }
                                
                            }, 
                            duration, timeoutMs);
            });
        }

        /// <summary>
        /// 手势识别
        /// </summary>
        public void EnableGestureRecognition(int timeoutMs, List<string> gestures, Action<int, string> callback)
        {
            // Logs the requested gestures joined by commas; gestures must not be null, since
            // string.Join and the match loop both enumerate it.
            LogInternal($"tracer--- ai 手势识别 {string.Join(",", gestures)}");
            float startTime = Time.realtimeSinceStartup;
            // Wraps the caller's callback so that each result is tracked, with the requested
            // gestures, message, elapsed milliseconds and success flag, before the caller sees it.
            Action<int, string> onResult = (resultCode, resultMsg) =>
            {
                _courseProxy.LearningProxy?.TrackHardwareAiGestureRecognitionResult(gestures, resultMsg,
                    (int)((Time.realtimeSinceStartup - startTime) * 1000),
                    resultCode == 0,
                    resultCode);
                callback?.Invoke(resultCode, resultMsg);
            };
            EnableCamera(true, (ret, msg) =>
            {
                LogInternal($"GestureRecognition EnableCamera callback code:{ret}, msg:{msg}");
                // Same visibility rule as face recognition: a panel closed during camera start
                // means no loop and no callback.
                if(!PopupDogRunningMediator.IsVisible)
                {
                    return;
                }
                
                LogInternal($"EnableGestureRecognition EnableCamera callback ret={ret} msg={msg}");
                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                var gestureSessionId = 0;
                // Passed to the loop next to timeoutMs; face recognition passes 1000 and
                // expression recognition 200 in the same position.
                var duration = 500;
                LogInternal("EnableGestureRecognition StartVisionRecognizeLoop");
                gestureSessionId = PuppyBotAPI.Instance.StartVisionRecognizeLoop(
                            appProxy?.UserId > 0 ? appProxy.UserId : 101,
                            VisionType.Gesture,
                            GetCameraFrameBase64,
                            (foundRet) =>
                            {
                                LogInternal("tracer--- ai gesture has get " + foundRet);
                                // The payload is parsed as JSON, and its result member is iterated
                                // as objects carrying classname. A missing classname reads as an
                                // empty string, which matches nothing because no GestureMap value
                                // is empty.
                                var data = JsonMapper.ToObject(foundRet);
                                var result = data["result"];
                                foreach (JsonData r in result)
                                {
                                    var classname = r.ReadString("classname", "");
                                    LogInternal($"Gesture found {classname}");
                                    // Example: gestures [点赞, OK] and a detected classname Ok. 点赞
                                    // maps to Thumb_up and fails, while OK maps to Ok and matches,
                                    // so the requested name OK, not the classname, is reported
                                    // with code 0.
                                    foreach (var gesture in gestures)
                                    {
                                        if (GestureMap.ContainsKey(gesture) &&
                                            GestureMap[gesture] == classname)
                                        {
                                            // Stops the loop before reporting; unlike face
                                            // recognition, the camera is left on.
                                            PuppyBotAPI.Instance.StopVisionRecognizeLoop(gestureSessionId);
                                            onResult(0, gesture);
                                            break;
                                        }
                                    }
                                }
                            },
                            () =>
                            {
                                // Timeout reports code 2 first and stops the loop afterwards; the
                                // camera stays on here as well.
                                onResult(2, "timeout");
                                LogInternal("EnableGestureRecognition timeout");
                                
                                PuppyBotAPI.Instance.StopVisionRecognizeLoop(gestureSessionId);
                            }, 
                            (onErrorMsg) =>
                            {
                                LogInternal("EnableGestureRecognition error " + onErrorMsg);
                                
                                PuppyBotAPI.Instance.StopVisionRecognizeLoop(gestureSessionId);
                                // Same "code : message" parsing as face recognition: a numeric
                                // prefix becomes the code, otherwise 1.
                                var splitRet = onErrorMsg.Split(" : ");
                                if (splitRet.Length > 0)
                                {
                                    if (int.TryParse(splitRet[0], out var code))
                                    {
                                        onResult(code, onErrorMsg);
                                    }
                                    else
                                    {
                                        onResult(1, onErrorMsg);
                                    }
                                }
                                else
                                {
                                    onResult(1, onErrorMsg);
                                }
                            }, 
                            duration, timeoutMs);
            });
        }

        /// <summary>
        /// 语音识别
        /// </summary>
        public void EnableVoiceKeywordsRecognition(int timeoutMs, List<string> words, Action<int, string> callback)
        {
            // Logs the requested words joined by commas; words must not be null, since string.Join
            // and both match loops enumerate it.
            LogInternal($"tracer--- ai 语音识别 {string.Join(",", words)}");
            float startTime = Time.realtimeSinceStartup;
            Action<int, string> onResult = (resultCode, resultMsg) =>
            {
                _courseProxy.LearningProxy?.TrackHardwareAiVoiceRecognitionResult(words, resultMsg, (int)((Time.realtimeSinceStartup - startTime) * 1000), resultCode == 0, resultCode);
                callback?.Invoke(resultCode, resultMsg);
            };
            // The microphone callback is async, so this method returns at once while the polling
            // below runs inside the lambda; its try block is the only place exceptions are caught.
            EnableMicrophone(true, async (ret, msg) =>
            {
                LogInternal($"VoiceKeywordsRecognition EnableMicrophone callback code:{ret}, msg:{msg}");
                if(!PopupDogRunningMediator.IsVisible)
                {
                    return;
                }
                
                try
                {
                    var duration = 500;
                    // Set by the partial or sentence handler on a match. The polling loop reads it
                    // to stop feeding audio, and it suppresses the timeout report.
                    bool isFound = false;
                    int asrSessionId = 0;
                    var wait = 0;
                    var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

                    // Opens an ASR session with the user id (101 when none), the access token,
                    // MicSampleRate, format PCM and 1500. Separate handlers fire for begin,
                    // partial text, final sentence and error.
                    asrSessionId = PuppyBotAPI.Instance.StartRealtimeASR(
                        appProxy?.UserId > 0 ? appProxy.UserId : 101,
                        appProxy.AccessToken,
                        MicSampleRate,
                        "PCM",
                        1500,
                        () =>
                        {
                            LogInternal("trans begin ");
                        },
                        partial =>
                        {
                            LogInternal("asr partial " + partial);
                            // Partial transcripts are matched by substring in the order of words.
                            // The first word found stops ASR, releases the microphone and reports
                            // code 0 with that word.
                            foreach (var word in words)
                            {
                                if (partial.Contains(word))
                                {
                                    isFound = true;
                                    PuppyBotAPI.Instance.StopRealtimeASR(asrSessionId);
                                    EnableMicrophone(false, null);
                                    onResult(0, word);
                                    break;
                                } else if (word == "啸天犬")
                                {
                                    // A partial transcript containing 哮天犬 also counts as a match
                                    // for the requested word 啸天犬. This special case applies to
                                    // partial results only, not to final sentences.
                                    if (partial.Contains("哮天犬"))
                                    {
                                        isFound = true;
                                        PuppyBotAPI.Instance.StopRealtimeASR(asrSessionId);
                                        EnableMicrophone(false, null);
                                        onResult(0, word);
                                        break;
                                    }
                                }
                            }
                        },
                        sentense =>
                        {
                            LogInternal("asr sentense " + sentense);
                            // Final sentences use the same substring rule in word order, without
                            // the special case.
                            foreach (var word in words)
                            {
                                if (sentense.Contains(word))
                                {
                                    isFound = true;
                                    PuppyBotAPI.Instance.StopRealtimeASR(asrSessionId);
                                    EnableMicrophone(false, null);

                                    onResult(0, word);
                                    break;
                                }
                            }
                        },
                        error =>
                        {
                            // An ASR error releases the microphone and reports a code parsed from
                            // the "code : message" prefix, or 1 when there is none.
                            EnableMicrophone(false, null);
                            LogInternal("asr errorMsg " + error);
                            var splitRet = error.Split(" : ");
                            if (splitRet.Length > 0)
                            {
                                if (int.TryParse(splitRet[0], out var code))
                                {
                                    onResult(code, error);
                                }
                                else
                                {
                                    onResult(1, error);
                                }
                            }
                            else
                            {
                                onResult(1, error);
                            }
                        }
                    );
                    // Each pass adds 500 ms before the delay, so timeoutMs 3000 allows six passes.
                    // Each pass sends the PCM gathered since the previous read, and the loop also
                    // ends as soon as the panel closes.
                    while (!isFound && wait < timeoutMs && PopupDogRunningMediator.IsVisible)
                    {
                        wait += duration;
                        await FSTask.Delay(duration);
                        // Audio is pulled by this loop rather than pushed by the recorder, so
                        // sessions only receive sound while this loop runs.
                        var micBytes = StreamingMicrophoneRecorder.Instance.GetNewAudioDataAsPcmBytes(); 
                        var pcmSizeStr = (micBytes == null) ? "pcm is null" : micBytes.Length.ToString();
                        LogInternal($"VoiceKeywordsRecognition wait {wait} pcm size: {pcmSizeStr}");
                        PuppyBotAPI.Instance.AppendASRAudio(micBytes);
                    }
                    // Called on every exit from the loop, including after a match whose handler
                    // already stopped the session.
                    PuppyBotAPI.Instance.StopRealtimeASR(asrSessionId);
                    // Code 2 is reported only when nothing matched and the panel is still open;
                    // closing the panel ends the wait with no callback.
                    if (!isFound && PopupDogRunningMediator.IsVisible)
                    {
                        EnableMicrophone(false, null);
                        onResult(2, "timeout");
                    }
                } catch(Exception e)
                {
                    // Any exception reports code 2 with the message exception, releases the
                    // microphone and hides the running panel.
                    LogInternal("ai 语音识别异常 " + e.ToString());
                    EnableMicrophone(false, null);
                    onResult(2, "exception");
                    ShowRunningPanel(false);

                    keyWordsRecognitionExceptionCount++;
                    if (keyWordsRecognitionExceptionCount >= 3)
                    {
                        VeryFacade.Instance.ShowHint("语音识别异常，请重启App");
                    }
                }
            });
        }

        /// <summary>
        /// 表情识别
        /// </summary>
        public void EnableExpressionRecognition(int timeoutMs, List<string> expressions, Action<int, string> callback)
        {
            // Same structure as gesture recognition, but it uses the FaceAction vision type and
            // matches against EmotionMap.
            LogInternal($"tracer--- ai 表情识别 {string.Join(",", expressions)}");
            float startTime = Time.realtimeSinceStartup;
            Action<int, string> onResult = (resultCode, resultMsg) =>
            {
                _courseProxy.LearningProxy?.TrackHardwareAiFacialRecognitionResult(expressions, resultMsg, (int)((Time.realtimeSinceStartup - startTime) * 1000), resultCode == 0, resultCode);
                callback?.Invoke(resultCode, resultMsg);
            };
            EnableCamera(true, (ret, msg) =>
            {
                LogInternal($"ExpressionRecognition enableCamera callback code:{ret}, msg:{msg}");
                if(!PopupDogRunningMediator.IsVisible)
                {
                    return;
                }
                
                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                var expressionMatchId = 0;
                // Passed to the loop next to timeoutMs, in the position where gestures pass 500
                // and faces 1000.
                var duration = 200;
                expressionMatchId = PuppyBotAPI.Instance.StartVisionRecognizeLoop(
                            appProxy?.UserId > 0 ? appProxy.UserId : 101,
                            VisionType.FaceAction,
                            GetCameraFrameBase64,
                            (foundRet) =>
                            {
                                LogInternal("tracer--- ai face action found " + foundRet);
                                // The payload is expected to be a JSON array, and the string form
                                // of each element is tested against the EmotionMap value of every
                                // requested expression. Because the check is Contains, a result
                                // containing LeftBlink also matches a requested 眨眼, whose value is
                                // Blink. A payload that is not an array is ignored, and the loop
                                // keeps running.
                                var gestures = JsonMapper.ToObject(foundRet);
                                if (gestures.IsArray)
                                {
                                    for (var index = 0; index < gestures.Count; index++)
                                    {
                                        var result = gestures[index].ToString();
                                        LogInternal($"expression found {result}");
                                        foreach (var expression in expressions)
                                        {
                                            // Requested names missing from EmotionMap are skipped,
                                            // so they can only end by timeout or error.
                                            if (EmotionMap.ContainsKey(expression) &&
                                                result.Contains(EmotionMap[expression]))
                                            {
                                                PuppyBotAPI.Instance.StopVisionRecognizeLoop(expressionMatchId);

                                                onResult(0, expression);
                                                // Returning from the lambda, rather than breaking,
                                                // leaves both loops at once, so each payload
                                                // produces at most one result.
                                                return;
                                            }
                                        }
                                    }
                                }
                            },
                            () =>
                            {
                                // Timeout reports code 2 and then stops the loop; as with
                                // gestures, the camera is left on.
                                LogInternal("exreco timeout");
                                onResult(2, "timeout");
                                PuppyBotAPI.Instance.StopVisionRecognizeLoop(expressionMatchId);
                            }, 
                            (onErrorMsg) =>
                            {
                                LogInternal("exreco onErrorMsg " + onErrorMsg);

                                PuppyBotAPI.Instance.StopVisionRecognizeLoop(expressionMatchId);
                                // Same "code : message" parsing as the other recognizers.
                                var splitRet = onErrorMsg.Split(" : ");
                                if (splitRet.Length > 0)
                                {
                                    if (int.TryParse(splitRet[0], out var code))
                                    {
                                        onResult(code, onErrorMsg);
                                    }
                                    else
                                    {
                                        onResult(1, onErrorMsg);
                                    }
                                }
                                else
                                {
                                    onResult(1, onErrorMsg);
                                }
                            }, 
                            duration, timeoutMs);
            });
        }

        /// <summary>
        /// AI和学生聊天
        /// </summary>
        public async void StartAIChat(Action<int, string> callback)
        {
            // 尝试取消之前的聊天操作
            _aiChatCancellationTokenSource?.Cancel();
            // A fresh source for each call. The earlier loop, if any, sees its own token cancelled
            // and ends by reporting 0, stopped.
            _aiChatCancellationTokenSource = new CancellationTokenSource();
            
            try
            {
                LogInternal("StartAIChat");
                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                // Requests a session id for the user (101 when none). An empty reply reuses the id
                // from an earlier chat, and the chat fails with code 1 only when both are empty.
                var chatSessionId = await WebAPI.Instance.GetChatSessionID(appProxy?.UserId > 0 ? appProxy.UserId : 101);
                if (string.IsNullOrEmpty(chatSessionId) && string.IsNullOrEmpty(_chatSessionId))
                {
                    callback?.Invoke(1, "Failed to get chat session ID");
                    return;
                }
                else if (!string.IsNullOrEmpty(chatSessionId))
                    _chatSessionId = chatSessionId;

                _courseProxy.LearningProxy?.TrackHardwareAiChatStart();
                // RunAIChatLoop completes once it has asked the microphone to start, so this await
                // does not span the conversation. Errors and the end of the conversation are
                // reported from inside that loop, not by the catch blocks here.
                await RunAIChatLoop(callback, _aiChatCancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                // Reached only if an OperationCanceledException escapes the session-id request or
                // the hand-off; later cancellation is handled in the loop itself.
                callback?.Invoke(1, "cancelled");
            }
            catch (Exception e)
            {
                Debug.LogError($"{TAG}Failed to start AI chat: {e.Message}\n{e.StackTrace}");
                callback?.Invoke(1, e.Message);
            }
        }

        /// <summary>
        /// Turns the microphone on and runs the conversation inside its async callback. Each turn
        /// enables speaking mode, waits for one user sentence and streams the AI reply. The
        /// callback's ret and msg are logged but do not stop the loop.
        /// </summary>
        private async FSTask RunAIChatLoop(Action<int, string> callback, CancellationToken token)
        {
            LogInternal("RunAIChatLoop");
            EnableMicrophone(true, async (ret, msg) =>
            {
                LogInternal($"aichat enableMicrophone callback code:{ret}, msg:{msg}");
                // Checked at the top of every turn; a cancelled token leads straight to the final
                // stopped callback.
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // Re-enabled every turn, because the reply of the previous turn may have
                        // changed the mediator's state.
                        EnableAISpeak(true);
                        //开始监听用户说话
                        var studentSentence = await WaitForUserSpeech(token);
                        // WaitForUserSpeech returns null when cancelled; breaking here exits
                        // before another turn starts.
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }

                        //AI 播报
                        if (!string.IsNullOrEmpty(studentSentence))
                        {
                            await ProcessAIResponseStreaming(studentSentence, token);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"{TAG}SSE聊天测试 异常: {e.Message}\n{e.StackTrace}");
                        // The error is reported here, since a rethrow would escape an async lambda,
                        // not StartAIChat's try block.
                        EnableMicrophone(false, null);
                        callback?.Invoke(1, e.Message);
                        return;
                    }
                }
                
                // Reached only through cancellation, after which the caller gets code 0, stopped;
                // releasing the microphone is left to StopAIChat.
                callback?.Invoke(0, "stopped");
            });
        }

        /// <summary>
        /// 等待用户语音识别结果
        /// </summary>
        private async FSTask<string> WaitForUserSpeech(
            CancellationToken token)
        {
            // Reassigned for each new ASR round; the sentence handler closes over it to stop the
            // current session.
            int sessionId = 0;
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // Silence window: with 500 ms steps, a session waits up to ten steps for a sentence,
            // and any begin or partial event resets the count to zero.
            var maxWaitDuration = 5000;
            var duration = 500;
            int waitDuration = 0;
            bool isFound = false;
            string studentSentence = "";
            
            //防止两次语音识别间隔太短
            StreamingMicrophoneRecorder.Instance.DiscardRecentData();
            // Repeats ASR sessions until a sentence arrives or the token is cancelled. Each round
            // resets the found flag, the text and the wait counter.
            while (token.IsCancellationRequested == false)
            {
                isFound = false;
                studentSentence = "";
                waitDuration = 0;
                // ASR errors are only logged here, so a failing session runs out its silence
                // window and a new one starts.
                sessionId = PuppyBotAPI.Instance.StartRealtimeASR(
                    appProxy?.UserId > 0 ? appProxy.UserId : 101,
                    appProxy?.AccessToken ?? "",
                    MicSampleRate,
                    "PCM",
                    1500,
                    () =>
                    {
                        // Start of speech restarts the silence window, plays the listening
                        // animation and clears the chat text.
                        waitDuration = 0;
                        LogInternal("aiChat asr trans begin");
                        ShowAnim("听状态", null);
                        
                        // 开始聆听，清空聊天记录
                        SetChatText("");
                    },
                    partial =>
                    {
                        // Each partial result restarts the silence window, so a long utterance is
                        // not cut off after 5000 ms.
                        waitDuration = 0;
                        LogInternal("aiChat asr partial:" + partial);
                    },
                    sentence =>
                    {
                        LogInternal("aiChat asr sentence:" + sentence);
                        isFound = true;
                        studentSentence = sentence;
                        // Stops the session from inside the handler; the polling loop sees isFound
                        // on its next pass, within 500 ms.
                        PuppyBotAPI.Instance.StopRealtimeASR(sessionId);
                    },
                    error =>
                    {
                        LogInternal("aiChat asr error:" + error);
                    }
                );
                // Waits at most until the silence window runs out, a sentence arrives or the chat
                // is cancelled.
                while (waitDuration < maxWaitDuration && !isFound && !token.IsCancellationRequested)
                {
                    waitDuration += duration;
                    await FSTask.Delay(duration);
                    // Audio is still read after each delay unless cancelled, so PCM captured
                    // during the wait reaches the session before the next check.
                    if (!token.IsCancellationRequested)
                    {
                        var micBytes = StreamingMicrophoneRecorder.Instance.GetNewAudioDataAsPcmBytes();
                        PuppyBotAPI.Instance.AppendASRAudio(micBytes);
                    }
                }

                // Cancellation stops the session and returns null, which RunAIChatLoop treats as
                // the end of the conversation.
                if (token.IsCancellationRequested)
                {
                    PuppyBotAPI.Instance.StopRealtimeASR(sessionId);
                    return null;
                }
                else if (isFound)
                {
                    return studentSentence;
                }
                else
                {
                    // Timeout without a sentence: the session is stopped and, after a 1000 ms
                    // pause, a new one begins. Complete silence therefore starts a new session
                    // about every 6 seconds.
                    PuppyBotAPI.Instance.StopRealtimeASR(sessionId);
                    await FSTask.Delay(1000);
                }
            }
            
            return null;
        }

        /// <summary>
        /// 流式聊天
        /// </summary>
        private async FSTask ProcessAIResponseStreaming(string studentSentence, CancellationToken token)
        {
            // Flags shared with the TTS and SSE handlers: waitAI clears when SSE ends or fails,
            // ttsStarted gates the appending of text, and ttsFinished ends the playback wait.
            int sseId = 0;
            var waitAI = true;
            var aiHasError = false;
            var ttsStarted = false;
            var ttsFinished = false;
            bool speakStarted = false;
            bool ttsHasError = false;
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            LogInternal("aiChat StartChatSSE " + studentSentence);
            // The loading animation plays until the first SSE chunk switches to the text
            // animation.
            ShowAnim("AI加载", null);

            // 设置TTS合成接口参数
            var tone = "小男孩";                        // TTS音色名称
            (var voiceName, var ttsVersion) = GetVoiceNameDef(tone);
            
            // 初始化TTS合成接口并开启流式播放
            PuppyBotAPI.Instance.StartTTS(
                appProxy?.UserId > 0 ? appProxy.UserId : 101,
                appProxy?.AccessToken ?? "",
                "",            // 合成的文本，由于是流式输入，SDK暂未支持此接口
                voiceName,          // 指定发音人
                ttsVersion,
                PuppyBotConfig.SAMPLE_RATE,
                PuppyBotConfig.VOLUME,
                () =>
                {
                    LogInternal("Streaming TTS start");
                    // From here on, SSE chunks are also sent to TTS; chunks that arrived earlier
                    // are shown as text but not spoken.
                    ttsStarted = true;
                },
                () =>
                {
                    LogInternal("Streaming TTS finish");
                    // The only normal signal that ends the second wait loop below.
                    ttsFinished = true;
                },
                (errorMsg) =>
                {
                    LogInternal($"Streaming TTS error: {errorMsg}");
                    // An error also sets ttsFinished, so the wait below ends even when synthesis
                    // fails.
                    ttsFinished = true;
                    ttsHasError = true;
                },
                pcmData =>
                {
                    LogInternal($"Streaming TTS pcm : {pcmData.Length} bytes");
                    // Each PCM chunk goes straight to the panel's speaker as soon as it is
                    // synthesized.
                    AIDogProxy.FeedAISpeak(pcmData);
                },
                "tts"
            );
            
            // 开始与AI对话
            string lastSSEMsg = "";
            // Sends the student's sentence under the stored session id; the last argument is
            // xiaohe only when the current board is LiteAir, and null otherwise.
            sseId = PuppyBotAPI.Instance.StartChatSSE(
                appProxy?.UserId > 0 ? appProxy.UserId : 101,
                _chatSessionId,
                studentSentence,
                (msg) =>
                {
                    LogInternal(" SSE聊天测试 收到消息:" + msg);
                    AIDogProxy.FeedChatText(msg);
                    // The accumulated reply is later sent with the TTS tracking event.
                    lastSSEMsg += msg;
                    
                    // 拼接TTS文本
                    if (ttsStarted)
                    {
                        // Streams each chunk into the open TTS request under the same user id that
                        // opened it.
                        PuppyBotAPI.Instance.AppendTTS(
                        appProxy?.UserId > 0 ? appProxy.UserId : 101,msg);
                    }
                    
                    // 备注：仅第一次的时候开启语音动画，持续性动画会被识别自动中断
                    if (!speakStarted)
                    {
                        speakStarted = true;
                        ShowAnim("AI文字识别", null);
                    }
                },
                () =>
                {
                    // Normal end of the stream: TTS input is closed if synthesis had started, and
                    // the SSE session is stopped. The loop below notices waitAI within one second.
                    waitAI = false;
                    LogInternal(" SSE聊天测试 结束)");
                    // 结束TTS合成
                    if (ttsStarted)
                    {
                        PuppyBotAPI.Instance.FinishTTS();
                    }
                    
                    // 关闭SSE聊天
                    PuppyBotAPI.Instance.StopChatSSE(sseId);
                },
                (errMsg) =>
                {
                    // Failure follows the same path as a normal end, but also sets aiHasError for
                    // the tracking event.
                    waitAI = false;
                    LogInternal($"SSE聊天测试异常:{errMsg}");
                    // 结束TTS合成
                    if (ttsStarted)
                    {
                        PuppyBotAPI.Instance.FinishTTS();
                    }
                    
                    aiHasError = true;

                    // 关闭SSE聊天
                    PuppyBotAPI.Instance.StopChatSSE(sseId);
                },
                _animKey == DravilixLiteAir.BOARD_INFO.BoardName ? "xiaohe" : null);
            // Polls once per second for the reply to finish, then every 100 ms for TTS to finish;
            // cancellation ends both waits.
            while (waitAI && !token.IsCancellationRequested)
            {
                //等待回复完毕
                await FSTask.Delay(1000);
            }

            //等待播放完毕
            while (!ttsFinished && !token.IsCancellationRequested)
            {
                await FSTask.Delay(100);
            }
            
            // Tracked with the fixed tone 小男孩, the same tone used to open this stream.
            _courseProxy.LearningProxy?.TrackHardwareAiTTSPlay(true, lastSSEMsg, "小男孩", false, ttsHasError ? 1:0);
            _courseProxy.LearningProxy?.TrackHardwareAiChatResult(aiHasError ? 1 : 0);
            
            // 关闭SSE聊天
            PuppyBotAPI.Instance.StopChatSSE(sseId);
            
            // Looked up again at the end because the player can differ from the one that existed
            // when the turn started.
            var mediator = VeryFacade.Instance.RetrieveMediator("PopupDogRunningMediator") as PopupDogRunningMediator;
            var pcmPlayer = mediator?.GetPCMPlayer();
            if (pcmPlayer == null)
            {
                // Falls back to any PCMPlayer in the scene when the mediator is missing or has no
                // player.
                pcmPlayer = GameObject.FindObjectOfType<PCMPlayer>();
                Debug.LogFormat("tracer--- ai chat find pcm player from other");
            }
            
            if(pcmPlayer != null)
            { 
                // Marks the feed complete so IsPlaybackComplete can turn true once buffered audio
                // has played. The method returns only after that or after cancellation, so the
                // next listening turn does not overlap the reply.
                pcmPlayer.MarkFeedingComplete();
                while (!pcmPlayer.IsPlaybackComplete && !token.IsCancellationRequested)
                {
                    await FSTask.Delay(100);
                }
            }
        }

        /// <summary>
        /// 停止AI聊天
        /// </summary>
        public void StopAIChat()
        {
            // Cancelling ends the loop in RunAIChatLoop, which then reports code 0, stopped;
            // clearing the field makes a second StopAIChat skip the cancel.
            if (_aiChatCancellationTokenSource != null)
            {
                _aiChatCancellationTokenSource.Cancel();
                _aiChatCancellationTokenSource = null;
            }
            // Disposes the shared PuppyBotAPI instance, through which every ASR, vision, chat and
            // TTS call in this class goes.
            PuppyBotAPI.Instance.Dispose();
            EnableAISpeak(false);
            EnableMicrophone(false, null);
        }

        /// <summary>
        /// 暂停/恢复混音
        /// </summary>
        private void PauseMixer(bool pause)
        {
            // Acts only on iOS players; on every other platform, both pause and resume do nothing.
            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                AudioModule.PauseMixer(pause);
            }
        }
        /// <summary>
        /// Returns the lowercase hex MD5 of the UTF-8 input, turning the 16 hash bytes into a
        /// 32-character string used as the online cache file name.
        /// </summary>
        private string ComputeMD5Hash(string input)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var bytes = System.Text.Encoding.UTF8.GetBytes(input);
                var hash = md5.ComputeHash(bytes);
                var builder = new System.Text.StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // x2 writes each byte as two lowercase hex digits; for example, byte 10
                    // becomes 0a.
                    builder.Append(hash[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }
        /// <summary>
        /// Plays a pre-rendered WAV from the online cache if one exists. Callers pass the tone name
        /// as voiceName, so the tone name is both hashed with the text (tone:text) and used as the
        /// URL folder.
        /// </summary>
        private async FSTask<bool> TryUseOnlineCacheTTS(string voiceName,string txt,PCMPlayer pcmPlayer,bool hasPopup = true)
        {
            var textMD5 = ComputeMD5Hash(voiceName + ":" + txt);
            var cacheUrl = ttsCacheHost + voiceName + "/" + textMD5 + ".wav";
            
            Debug.LogFormat("tracer--- tts cache {0}, {1}, key {2}", voiceName, txt, cacheUrl);
            try
            {
                // A HEAD request checks that the file exists before any download. Connection
                // errors and any status other than 200 return false.
                using var request = UnityWebRequest.Head(cacheUrl);
                
                request.certificateHandler = new AppWebRequestCert();

                await request.SendWebRequest().AsTask();
                if (request.result == UnityWebRequest.Result.ConnectionError || request.responseCode != 200)
                {
                    return false;
                }

                Debug.LogFormat("tracer--- tts cache {0}, {1}, key {2} has", voiceName, txt, cacheUrl);
                
                // Checked only after the existence test, so a null player still costs one HEAD
                // request.
                if (pcmPlayer == null)
                {
                    UnityEngine.Debug.LogErrorFormat("tts {0} {1} but player is null", voiceName, txt);
                    return false;
                }
        
                Debug.LogFormat("tracer--- start download {0}", cacheUrl);
                // Downloads and decodes the WAV into an AudioClip in a second request.
                var downloadRequest = UnityWebRequestMultimedia.GetAudioClip(cacheUrl, AudioType.WAV);
                await downloadRequest.SendWebRequest().AsTask();

                if (downloadRequest.result == UnityWebRequest.Result.Success)
                {
                    var downloadHandler = (DownloadHandlerAudioClip) downloadRequest.downloadHandler;
                    var clip = downloadHandler.audioClip;
                    // The clip is taken from the handler before the handler and the request are
                    // disposed, and its samples are copied out afterwards.
                    downloadHandler.Dispose();
                    downloadRequest.Dispose();
                    // Interleaved length is samples times channels; for example, a stereo clip of
                    // 24000 samples needs 48000 floats.
                    var audioData = new float[clip.samples * clip.channels];
                    clip.GetData(audioData, 0);
                    Debug.LogFormat("tracer--- end download has {0}", clip.samples);
                    pcmPlayer.FeedFloatAudio(audioData);
                }
                else
                {
                    Debug.LogFormat("tracer--- error download {0}", downloadRequest.error);
                    return false;
                }
        
                // Marks the feed complete right after the single feed, so playback completion is
                // all that remains to wait for.
                pcmPlayer.MarkFeedingComplete();
                Debug.LogFormat("tracer--- , mark feeding local complete");
                // With hasPopup true, the wait also ends when the panel closes; with false, it
                // waits for playback whatever the panel's state.
                while (!pcmPlayer.IsPlaybackComplete && (!hasPopup || PopupDogRunningMediator.IsVisible))
                {
                    await FSTask.Delay(100); 
                }

                return true;
            }
            catch (Exception e)
            {
                // Any exception, including a failed request, is logged and falls through to return
                // false, so the caller tries live synthesis.
                Debug.LogFormat("tracer--- tts play {0}=:={1} online cache fail",voiceName, txt);
            }
            return false;
        }

        /// <summary>
        /// In-memory PCM cache keyed tone:text. It is filled only by successful live synthesis on
        /// devices not flagged low-memory, and entries stay until ClearTtsCache.
        /// </summary>
        private Dictionary<string, byte[]> ttsCache = new Dictionary<string, byte[]>();
        /// <summary>
        /// Plays cached PCM for the tone and text when present; on low-memory devices it always
        /// returns false, since nothing was cached there.
        /// </summary>
        private async FSTask<bool> TryUseLocalCacheTTS(string voiceName,string txt,PCMPlayer pcmPlayer,bool hasPopup = true)
        {
            if (VeryFS.Framework.App.DeviceInfo.LowMemoryDevice)
            {
                return false;
            }
            // Must match the key written after live synthesis (tone + ":" + text); callers pass
            // the tone name as voiceName.
            var key = voiceName + ":" + txt;
            if (!ttsCache.ContainsKey(key))
            {
                return false;
            }
            try
            {
                await FSTask.Delay(100);
                pcmPlayer.FeedByteAudio(ttsCache[key]);
                pcmPlayer.MarkFeedingComplete();
                Debug.LogFormat("tracer--- tts user local cache, mark feeding local complete");
                await FSTask.Delay(100);
                // Same hasPopup rule as the online cache: true also stops waiting when the panel
                // closes.
                while (!pcmPlayer.IsPlaybackComplete && (!hasPopup || PopupDogRunningMediator.IsVisible))
                {
                    await FSTask.Delay(100); 
                }

                return true;
            }
            catch (Exception e)
            {
                // Exceptions, a null player among them, return false so the caller moves on to the
                // online cache and then live synthesis.
                Debug.LogErrorFormat("tracer--- use local cache tts has e {0}", e.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Drops every cached clip; the next request for any tone and text goes back to the online
        /// cache or live synthesis.
        /// </summary>
        public void ClearTtsCache()
        {
            ttsCache.Clear();
        }

        /// <summary>
        /// Base of the online cache URL; TryUseOnlineCacheTTS appends the tone folder and the
        /// hashed file name.
        /// </summary>
        private const string ttsCacheHost = "https://cdn.tts-cache.example/tts/";
        /// <summary>
        /// Speaks txt through the running panel's player; unknown tones fall back to 小核桃. It tries
        /// the local cache, then the online cache, then live synthesis, and reports 0, completed,
        /// or an error code. Because the method is async void, the caller learns the outcome only
        /// through callback.
        /// </summary>
        public async void StartTTSPCM(string tone, string txt, Action<int, string> callback)
        {
            (string voiceName, string ttsVersion) = GetVoiceNameDef(tone);
            if (string.IsNullOrEmpty(voiceName))
            {
                (voiceName, ttsVersion) = GetVoiceNameDef("小核桃");
            }
            
            EnableAISpeak(true);

            var mediator = VeryFacade.Instance.RetrieveMediator("PopupDogRunningMediator") as PopupDogRunningMediator;
            var pcmPlayer = mediator?.GetPCMPlayer();
            if (pcmPlayer == null)
            {
                pcmPlayer = GameObject.FindObjectOfType<PCMPlayer>();
                Debug.LogFormat("tracer--- ai chat find pcm player from other");
            }
            
            // No player means no callback at all and no mixer change.
            if(pcmPlayer == null)
            {
                UnityEngine.Debug.LogErrorFormat("tts {0} {1} but player is null", tone, txt);
                return;
            }

            UnityEngine.Debug.LogFormat("tracer--- stat tts with {0}, {1}", tone, txt);
            
            // Paused before any playback path and resumed on each exit below that reports a
            // result.
            PauseMixer(true);

            // A cache hit reports completion with the cached flag set to true in tracking.
            if (await TryUseLocalCacheTTS(tone, txt, pcmPlayer,true))
            {
                PauseMixer(false);
                EnableAISpeak(false);
                callback?.Invoke(0, "completed");
                _courseProxy.LearningProxy?.TrackHardwareAiTTSPlay(false, txt, tone, true, 0);
                return;
            }
            if (await TryUseOnlineCacheTTS(tone, txt, pcmPlayer,true))
            {
                PauseMixer(false);
                EnableAISpeak(false);
                callback?.Invoke(0, "completed");
                _courseProxy.LearningProxy?.TrackHardwareAiTTSPlay(false, txt, tone, true, 0);
                return;
            }
            
            // Claims a new generation number for this live request; see the check near the end.
            ttsCount++;
            long tempTtsCount = ttsCount;
            bool ttsGenerationComplete = false;
            string errorMessage = null;
            UnityEngine.Debug.LogFormat("tracer--- stat tts with {0}, {1} use real ai", tone, txt);
            
            // 启动TTS合成
            
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            List<Byte> ttsAudioData = new List<Byte>();
            PuppyBotAPI.Instance.StartTTS(
                appProxy?.UserId > 0 ? appProxy.UserId : 101,
                appProxy?.AccessToken ?? "",txt,voiceName, ttsVersion, PuppyBotConfig.SAMPLE_RATE,PuppyBotConfig.VOLUME, () =>
            {
                LogInternal("StartTTS process started");
                // The full text was given to StartTTS, so input is closed as soon as the process
                // starts and no AppendTTS follows.
                PuppyBotAPI.Instance.FinishTTS();
            }, () =>
            {
                ttsGenerationComplete = true;
                
            }, (errorMsg) =>
            {
                errorMessage = errorMsg;
                ttsGenerationComplete = true;
            }, (pcmData) =>
            {
                // Audio plays through the mediator while also being collected for the local cache.
                FeedAISpeak(pcmData);
                ttsAudioData.AddRange(pcmData);
            },"tts");

            // Waits for generation to finish or the panel to close; if the panel closes first,
            // ttsGenerationComplete stays false and nothing is cached.
            while (!ttsGenerationComplete && PopupDogRunningMediator.IsVisible)
            {
                await FSTask.Delay(100);
            }
            Debug.LogFormat("tracer--- {1}, step next when {0}", ttsGenerationComplete, tempTtsCount);
            
            // An error ends the request with code 1 without waiting for audio already fed to
            // finish playing.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                if(pcmPlayer != null)
                {
                    pcmPlayer.MarkFeedingComplete();
                }
                EnableAISpeak(false);
                Debug.LogFormat("tracer--- {0}, stop tts with error {1}", tempTtsCount, errorMessage);
                PuppyBotAPI.Instance.StopTTS();
                PauseMixer(false);
                callback?.Invoke(1, errorMessage);
                _courseProxy.LearningProxy?.TrackHardwareAiTTSPlay(false, txt, tone, false, 1);
                return;
            }

            if (!DeviceInfo.LowMemoryDevice && ttsGenerationComplete)
            {
                // Copies the collected bytes into an exact-size array stored under tone:txt, the
                // key TryUseLocalCacheTTS reads.
                var ttsAudioDataPcm = new byte [ttsAudioData.Count];
                System.Array.Copy(ttsAudioData.ToArray(),ttsAudioDataPcm,ttsAudioData.Count);
                ttsCache[tone + ":" + txt] = ttsAudioDataPcm;
            }
            
            //等待播放完毕
            int callbackCode = 0;
            string callbackMsg = "completed";
            if(pcmPlayer != null)
            {
                pcmPlayer.MarkFeedingComplete();
                Debug.LogFormat("tracer--- {0}, mark feeding complete", tempTtsCount);

                // Waits for playback to finish or the panel to close, whichever comes first.
                while (!pcmPlayer.IsPlaybackComplete && PopupDogRunningMediator.IsVisible)
                {
                    await FSTask.Delay(100); 
                }
            }
            else
            {
                callbackCode = 3;
                callbackMsg = "PCMPlayer not found";
            }
            
            PauseMixer(false);
            
            // Generation check: if another live request started meanwhile (say ttsCount moved from
            // 1 to 2), this older request skips StopTTS, the callback and tracking, leaving them
            // to the newer one.
            if (tempTtsCount == ttsCount)
            {
                EnableAISpeak(false);
                Debug.LogFormat("tracer--- {0}, stop tts at end", tempTtsCount);
                PuppyBotAPI.Instance.StopTTS();
                callback?.Invoke(callbackCode, callbackMsg);
                _courseProxy.LearningProxy?.TrackHardwareAiTTSPlay(false, txt, tone, false, callbackCode);
            }
        }
        
        /// <summary>
        /// Synthesizes text without playing it: PCM chunks go to dataCallback as they arrive, and
        /// nothing is cached. Unknown tones fall back to 小男孩. The result is 0 completed, 1 with the
        /// error text, or 4 when TTS stops before completing.
        /// </summary>
        public async void StartTTSPCMWithDataCallback(string tone, string text, Action<int, string> callback, Action<byte[]> dataCallback)
        {
            (string voiceName, string ttsVersion) = GetVoiceNameDef(tone);
            if (string.IsNullOrEmpty(voiceName))
            {
                (voiceName, ttsVersion) = GetVoiceNameDef("小男孩");
            }
            
            // Bumps the shared counter, but this method never compares it afterwards, so every
            // call reports its own result.
            ttsCount++;
            long tempTtsCount = ttsCount;
            bool ttsGenerationComplete = false;
            string errorMessage = null;
            UnityEngine.Debug.LogFormat("tracer--- stat tts with {0}, {1}, index {2}", tone, text, tempTtsCount);
            
            // 启动TTS合成
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            PuppyBotAPI.Instance.StartTTS(
                appProxy?.UserId > 0 ? appProxy.UserId : 101,
                appProxy?.AccessToken ?? "",text,voiceName, ttsVersion, PuppyBotConfig.SAMPLE_RATE,PuppyBotConfig.VOLUME, () =>
                {
                    LogInternal("StartTTS process started");
                    // The whole text was passed at start, so input is closed at once.
                    PuppyBotAPI.Instance.FinishTTS();
                }, () =>
                {
                    ttsGenerationComplete = true;
                }, (errorMsg) =>
                {
                    errorMessage = errorMsg;
                    ttsGenerationComplete = true;
                }, (pcmData) =>
                {
                    // Chunks are handed over as they arrive; ordering and buffering are up to
                    // dataCallback.
                    dataCallback?.Invoke(pcmData);
                },"tts");

            // The loop exits early if TTS was stopped externally. The callback then fires with
            // code 4 only.
            while (!ttsGenerationComplete && PuppyBotAPI.Instance.IsTTSRunning())
            {
                await FSTask.Delay(100);
            }

            if (!ttsGenerationComplete)
            {
                callback?.Invoke(4, "被停止");
                _courseProxy.LearningProxy?.TrackHardwareAiTTSPlay(false, text, tone, false, 1);
                return;
            }
            Debug.LogFormat("tracer--- {1}, step next when {0}", ttsGenerationComplete, tempTtsCount);
            
            // An error stops TTS and reports code 1 with the error text.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                Debug.LogFormat("tracer--- {0}, stop tts with error {1}", tempTtsCount, errorMessage);
                PuppyBotAPI.Instance.StopTTS();
                callback?.Invoke(1, errorMessage);
                _courseProxy.LearningProxy?.TrackHardwareAiTTSPlay(false, text, tone, false, 1);
                return;
            }

            // Stops TTS before reporting success, so the next StartTTS begins from a stopped
            // process.
            PuppyBotAPI.Instance.StopTTS();
            callback?.Invoke(0, "completed");
            _courseProxy.LearningProxy?.TrackHardwareAiTTSPlay(false, text, tone, false, 0);
        }

        /// <summary>
        /// Same cache-then-live order as StartTTSPCM, but with a caller-supplied player and no
        /// dependence on the running panel. Cache waits ignore panel visibility, and the mixer and
        /// speaking mode are left alone. Without a generation check, every call that reaches the
        /// end reports its own result. Unknown tones fall back to 小男孩.
        /// </summary>
        public async void StartTTSPCMWithPlayer(string tone, string text, Action<int, string> callback, PCMPlayer pcmPlayer)
        {
            (string voiceName, string ttsVersion) = GetVoiceNameDef(tone);
            if (string.IsNullOrEmpty(voiceName))
            {
                (voiceName, ttsVersion) = GetVoiceNameDef("小男孩");
            }

            // A null player returns with no callback.
            if(pcmPlayer == null)
            {
                UnityEngine.Debug.LogErrorFormat("tts {0} {1} but player is null", tone, text);
                return;
            }

            UnityEngine.Debug.LogFormat("tracer--- stat tts with {0}, {1}", tone, text);
            
            // Passes hasPopup false so the cache waits last until playback ends, even with the
            // panel closed.
            if (await TryUseLocalCacheTTS(tone, text, pcmPlayer,false))
            {
                callback?.Invoke(0, "completed");
                _courseProxy.LearningProxy?.TrackHardwareAiTTSPlay(false, text, tone, true, 0);
                return;
            }
            if (await TryUseOnlineCacheTTS(tone, text, pcmPlayer,false))
            {
                callback?.Invoke(0, "completed");
                _courseProxy.LearningProxy?.TrackHardwareAiTTSPlay(false, text, tone, true, 0);
                return;
            }
            ttsCount++;
            long tempTtsCount = ttsCount;
            bool ttsGenerationComplete = false;
            string errorMessage = null;
            UnityEngine.Debug.LogFormat("tracer--- stat tts with {0}, {1} use real ai", tone, text);
            // 启动TTS合成
            
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            List<Byte> ttsAudioData = new List<Byte>();
            PuppyBotAPI.Instance.StartTTS(
                appProxy?.UserId > 0 ? appProxy.UserId : 101,
                appProxy?.AccessToken ?? "",text,voiceName, ttsVersion, PuppyBotConfig.SAMPLE_RATE,PuppyBotConfig.VOLUME, () =>
                {
                    LogInternal("StartTTS process started");
                    PuppyBotAPI.Instance.FinishTTS();
                }, () =>
                {   
                    ttsGenerationComplete = true;
                }, (errorMsg) =>
                {
                    errorMessage = errorMsg;
                    ttsGenerationComplete = true;
                }, (pcmData) =>
                {   
                    // Feeds the caller's player directly instead of the mediator, while collecting
                    // bytes for the local cache.
                    pcmPlayer.FeedByteAudio(pcmData);
                    ttsAudioData.AddRange(pcmData);
                },"tts");

            // The loop exits early if TTS was stopped externally, for example by StopTTSPCM. The
            // callback then fires with code 4 only.
            while (!ttsGenerationComplete && PuppyBotAPI.Instance.IsTTSRunning())
            {
                await FSTask.Delay(100);
            }

            if (!ttsGenerationComplete)
            {
                callback?.Invoke(4, "被停止");
                _courseProxy.LearningProxy?.TrackHardwareAiTTSPlay(false, text, tone, false, 1);
                return;
            }
            
            Debug.LogFormat("tracer--- {1}, step next when {0}", ttsGenerationComplete, tempTtsCount);
            
            if (!string.IsNullOrEmpty(errorMessage))
            {
                if(pcmPlayer != null)
                {
                    pcmPlayer.MarkFeedingComplete();
                }
                Debug.LogFormat("tracer--- {0}, stop tts with error {1}", tempTtsCount, errorMessage);
                PuppyBotAPI.Instance.StopTTS();
                callback?.Invoke(1, errorMessage);
                _courseProxy.LearningProxy?.TrackHardwareAiTTSPlay(false, text, tone, false, 1);
                return;
            }

            // Stores the result under the same tone:text key as StartTTSPCM, so either method can
            // replay what the other synthesized.
            if (!DeviceInfo.LowMemoryDevice && ttsGenerationComplete)
            {
                var ttsAudioDataPcm = new byte [ttsAudioData.Count];
                System.Array.Copy(ttsAudioData.ToArray(),ttsAudioDataPcm,ttsAudioData.Count);
                ttsCache[tone + ":" + text] = ttsAudioDataPcm;
            }
            
            //等待播放完毕
            int callbackCode = 0;
            string callbackMsg = "completed";
            if(pcmPlayer != null)
            {
                pcmPlayer.MarkFeedingComplete();
                Debug.LogFormat("tracer--- {0}, mark feeding complete", tempTtsCount);

                // Waits with no panel condition and no time limit; only the player finishing ends
                // it.
                while (!pcmPlayer.IsPlaybackComplete)
                {
                    await FSTask.Delay(100); 
                }
            }
            else
            {
                callbackCode = 3;
                callbackMsg = "PCMPlayer not found";
            }
            
            Debug.LogFormat("tracer--- {0}, stop tts at end", tempTtsCount);
            // Stops TTS before the callback, as every completed path in this class does.
            PuppyBotAPI.Instance.StopTTS();
            callback?.Invoke(callbackCode, callbackMsg);
            _courseProxy.LearningProxy?.TrackHardwareAiTTSPlay(false, text, tone, false, callbackCode);
        }
        
        /// <summary>
        /// Acts on whichever TTS request is running in the shared PuppyBotAPI instance, whichever
        /// method started it.
        /// </summary>
        public void StopTTSPCM()
        {
            PuppyBotAPI.Instance.StopTTS();
        }

        /// <summary>
        /// 展示不同引擎动画
        /// </summary>
        public void SetAnimKey(string key)
        {
            // Null, empty or whitespace keys restore the Dog board; other keys are resolved
            // through HardwareManager.
            if (string.IsNullOrWhiteSpace(key))
            {
                _animKey = DravilixDog.BOARD_INFO.BoardName;
            }
            else
            {
                // A resolved name that is neither Dog nor LiteAir still uses the Dog translation
                // and layer tables, but GetAnimationDef returns null for it.
                _animKey = HardwareManager.Instance.GetBoardName(key);
            }
        }
        #endregion
    }
}
