/*
 * Holds the shared names and numbers of the UI extension. These are package and icon type names,
 * integer type codes and starting IDs, block name strings, and a list of block names.
 */
using System.Collections.Generic;
using VeryFS.Creation.Editor;

namespace Scripts.Hotfix
{
    public static class UIConsts
    {
        /// <summary>
        /// UIModuleCategory and UIBlockModule.Category use the same "UI" value, so changing one
        /// means checking the others.
        /// </summary>
        public const string ExtensionName = "UI";
        public const string UIPackageTypeName = "Type_UI";
        public const string UIPackageCategoryName = "UIPackage";
        public const string UIIconsTypeName = "Type_Icon";
        public const string UIIconsCategoryName = "UIIcons";
        /// <summary>
        /// These codes are kept as plain constants here; code that compares against them must use
        /// the same values.
        /// </summary>
        public const int UIPackageType = 10;
        public const int UIViewType = 100008;
        public const int UIIconType = 100009;
        public const int UIViewStartID = -1000;
        public const int UIIconStartID = -20000;

        /// <summary>
        /// Duplicates UIBlockModule.UID; the two are separate constants, so they must be kept equal
        /// by hand.
        /// </summary>
        public const string UIModuleUID = "ui";//模块定义的Uid，同一类别不可与其他模块重复
        public const string UIModuleCategory = "UI";//积木种类
        public const string SetTitle = "SetTitle";//设置标题
        public const string SetIcon = "SetIcon";//设置图标
        public const string SetChildStringProperty = "SetChildStringProperty";//设置UI控件属性
        public const string SetChildListProperty = "SetChildListProperty";//设置列表项属性
        public const string SetControllerState = "SetControllerState";//设置视图状态
        public const string PlayTransition = "PlayTransition";//播放动画
        public const string StopTransition = "StopTransition";//停止播放动画
        public const string SetProgressBarValue = "SetProgressBarValue";//设置进度条
        public const string AddProgressBarValue = "AddProgressBarValue";//改变进度条
        public const string SetTransparencyUI = "SetTransparencyUI";//设置透明度
        public const string GotoFrontBack = "GotoFrontBack";//置于顶层底层
        public const string GoForwardBackwardLayers = "GoForwardBackwardLayers";//前移后移若干层
        /// <summary>
        /// Has no comment in the source; it names the follow block, as FollowNodeDefine registers.
        /// </summary>
        public const string FollowNode = "FollowNode";
        public const string PackageIconUrl = "ui://Hetu/icon_sound";

        /// <summary>
        /// A mutable public static list, so any change made at runtime is seen by every reader.
        /// Names are plain strings, so a misspelled block name is not caught at compile time.
        /// </summary>
        public static List<string> careBlocks = new List<string>
        {
            "MoveSteps",
            "TurnRight",
            "TurnLeft",
            "GotoPosition2D",
            "GotoTarget",
            "GlideSecsToTarget",
            "GlideSecsToPosition2D",
            "GlideStepsInSecs",
            "PointInDirection",
            "PointTowards",
            "ChangePosX",
            "ChangePosY",
            "SetPosX",
            "SetPosY",
            "GetPosX",
            "GetPosY",
            "GetDirection",
            "Say",
            "SaySeconds",
            "Think",
            "ThinkSeconds",
            "ChangeSize",
            "SetSize",
            "Show",
            "Hide",
            "SizeOp",
            "WhenThisSpriteClicked",
            "PlayDialogueGroup",
            "SetDialogueTypingSpeed",
            "SelectedMenuItem",
            "SelectedMenuItemIndex",
            "SetDialogueCamera",
            "SetDialogueStyle",
            "SetDialoguePlayMode",
            "TransitProject",
            "TransitToCameraPreset",
            "SetCameraFOV",
            "ChangeCameraFOV",
            "ShowSpriteName",
            "PlayTransitEffect",
        };
    }
}
