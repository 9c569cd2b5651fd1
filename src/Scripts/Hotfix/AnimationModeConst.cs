namespace Scripts.Hotfix
{
    /// <summary>
    /// 动画积木所需参数
    /// </summary>
    public static class AnimationConsts
    {
        /// <summary>
        /// 扩展模块名称
        /// </summary>
        public const string ExtensionName = "Animation";

        /// <summary>
        /// 模块唯一标识符
        /// </summary>
        public const string ModuleUID = "animation";

        /// <summary>
        /// 模块分类
        /// </summary>
        public const string ModuleCategory = "Animation";

        ///<summary>
        ///移动到指定坐标的二维动画时长（秒）
        /// </summary>
        public const string AnimationMotionTo2DSeconds = "AnimationMotionTo2DSeconds";

        ///<summary>
        ///移动到指定坐标的三维动画时长（秒）
        /// </summary>
        public const string AnimationMotionTo3DSeconds = "AnimationMotionTo3DSeconds";

        ///<summary>
        ///在指定位移量的二维动画时长（秒）
        /// </summary>
        public const string AnimationMotionDelta2DSeconds = "AnimationMotionDelta2DSeconds";

        ///<summary>
        ///在指定位移量的三维动画时长（秒）
        /// </summary>
        public const string AnimationMotionDelta3DSeconds = "AnimationMotionDelta3DSeconds";

        ///<summary>
        ///改变透明度的动画时长（秒）
        /// </summary>
        public const string AnimationTransparencyToSeconds = "AnimationTransparencyToSeconds";

        ///<summary>
        ///设置面向指定角度的动画时长（秒）
        /// </summary>
        public const string AnimationDirectionSeconds = "AnimationDirectionSeconds";

        ///<summary>
        ///缩放的动画时长（秒）
        /// </summary>
        public const string AnimationScaleToSeconds = "AnimationScaleToSeconds";

        /// <summary>
        /// 停止所有动画
        /// </summary>
        public const string StopAllAnimationMotions = "StopAllAnimationMotions";

        /// <summary>
        /// 是否有动画正在执行
        /// </summary>
        public const string IsAnimationMotion = "IsAnimationMotion";
    }

    /// <summary>
    /// 动画结束状态码
    /// </summary>
    public enum AnimationEndStatusCode
    {
        /// <summary>
        /// 正常完成
        /// </summary>
        EmojiCode_Complete = 0,

        /// <summary>
        /// 被打断
        /// </summary>
        EmojiCode_Interrupt = 1,

        /// <summary>
        /// 动画不存在
        /// </summary>
        EmojiCode_Not_Exist = 2,

        /// <summary>
        /// 未知状态
        /// </summary>
        EmojiCode_Unknown = 3
    }
}
