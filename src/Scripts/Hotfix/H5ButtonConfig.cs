using UnityEngine;
using Dravilix.Morton3D.Player.Config;

namespace Scripts.Hotfix
{
    /// <summary>
    /// H5悬浮按钮配置
    /// </summary>
    public class H5ButtonConfig
    {
        /// <summary>
        /// 是否启用悬浮按钮
        /// </summary>
        public bool enable;
        /// <summary>
        /// H5页面URL
        /// </summary>
        public string url;
        /// <summary>
        /// 按钮X坐标
        /// </summary>
        public float x;
        /// <summary>
        /// 按钮Y坐标
        /// </summary>
        public float y;
        /// <summary>
        /// 延迟显示时间(秒)
        /// </summary>
        public float delaySeconds;
        /// <summary>
        /// 按钮图片URL
        /// </summary>
        public string buttonImageUrl;
        /// <summary>
        /// 按钮名称/标识
        /// </summary>
        public string buttonName;
        /// <summary>
        /// 动画样式
        /// </summary>
        public string animationStyle; // "fade" / "slide" / "bounce"
        /// <summary>
        /// 按钮图片资源
        /// </summary>
        public OnlineRes btnImageRes;
        /// <summary>
        /// 按钮显示规则: "instant" / "after_error" / "hide_after_success"
        /// </summary>
        public string buttonDisplayRule;
        /// <summary>
        /// 错误次数达到N次后显示按钮 (用于after_error规则)
        /// </summary>
        public int buttonDisplayErrorCount;
        /// <summary>
        /// 错误次数达到N次后，延迟M秒显示按钮 (用于after_error规则)
        /// </summary>
        public float delaySecondsForErrorCount;
        /// <summary>
        /// These three come from the nested buttonAudioUrl object (url, name, autoPlay); they stay
        /// at their defaults when that object is missing.
        /// </summary>
        public string buttonAudioUrl;
        public string buttonAudioName;
        public bool buttonAudioAutoPlay;
    }
}
