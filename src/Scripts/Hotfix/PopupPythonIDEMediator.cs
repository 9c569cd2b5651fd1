/*
 * Hosts the Python IDE popup and hands almost all of its work to a PythonMortonViewController
 * created in OnCreate. OnRegister and OnRemove pass the lifecycle calls to that controller and
 * maintain the static IsVisible flag. They also add and remove the controller's click objects with
 * PopupLockNodeMediator, keyed by MediatorName. Every notification received is passed to the
 * controller unchanged. The interest list is this mediator's own list merged with
 * ClassViewController's, with duplicates dropped.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupPythonIDE.PythonIDE")]//ui的包的名字.组件的名字
    public class PopupPythonIDEMediator : VeryMediator
    {
        /// <summary>
        /// Notifications this popup subscribes to in addition to ClassViewController's. None are
        /// handled here; all of them go to the view controller.
        /// </summary>
        static readonly string[] notificationInterests = new[]
        {
            NotificationConst.IDE_QUIT, //结束IDE运行
            NotificationConst.IDE_PROJECT_LOAD_FINISH, //项目加载完成
            NotificationConst.IDE_TOP_CONTAINER_STATUS, //IDE顶部状态条显示
            NotificationConst.IDE_RESULT_WITHOUT_INCENTIVE, //IDE获取作品评价
            NotificationConst.IDE_RESULT, //IDE获取提交结果，成功评价后继续
            NotificationConst.IDE_TIPS_UPDATE, //IDE更新当前提示次数
            NotificationConst.IDE_SAVE, //IDE保存XML到本地
            
            NotificationConst.EVENT_LEAVE_QUESTION,
            NotificationConst.EVENT_COMMIT_HOMEWORK,
            NotificationConst.EVT_IM_POPUPVIEW_CLOSED,
            NotificationConst.EVT_IM_POPUPVIEW_OPEN,
            //直播间音视频、消息
            NotificationConst.EVT_BROADCAST_AUDIO,
            NotificationConst.EVT_SHOW_HISTORYVIDEO,
            NotificationConst.EVT_HISTORYVIDEO_HIDE,
            NotificationConst.EVT_ON_JUMP_SCENE_CLOSE,
            NotificationConst.EVT_ON_JUMP_SCENE_OPEN,
            NotificationConst.CMD_IMG_TXT_MIXED_POPUP,
            NotificationConst.EVT_ON_POPUP_TASK_CLOSE,
            NotificationConst.EVT_ON_MANUAL_CLICK_POPUP_TASK_OPEN,
            NotificationConst.EVT_ON_IM_AUDIO_PLAY,
            NotificationConst.EVENT_BEGIN_CONNECTMICROPHONE,
            NotificationConst.EVT_AUDIO_PLAYED,
            NotificationConst.EVT_POPUP_VIDEO_VIEW_OPEN,
            NotificationConst.EVT_POPUP_VIDEO_VIEW_CLOSED,
            NotificationConst.EVT_POPUP_MSGBOX_OPEN,
            NotificationConst.EVT_POPUP_MSGBOX_CLOSE,
            NotificationConst.EVT_IM_RECORD_BEGIN,
            NotificationConst.EVT_IM_RECORD_END,
            NotificationConst.EVT_VIDEO_PLAYED,
            NotificationConst.over_broadAudio,
            
            NotificationConst.EVT_HIDE_SCRATCH_MORTON_POPUP,
            NotificationConst.EVT_AUDIO_STOPPED,
            NotificationConst.EVT_ADDBROADCAST_AUDIO,
            NotificationConst.EVT_PROMPT_IMAGE_VIEW_CLOSED,
            NotificationConst.EVT_PROMPT_AUDIO_VIEW_CLOSED,
            NotificationConst.EVT_EXIT_CLASSROOM,
            NotificationConst.EVENT_FREE_CREATION_REUPLOAD,
            NotificationConst.EVT_PROMPT_TIP_COUNT,
            NotificationConst.ESCAPEKEYDOWN,
            NotificationConst.PROJECT_PROMPT_REQUESTED,
            
            NotificationConst.EVT_ANGLE_FOLD_OUT_VIEW_VISIBLE,
            NotificationConst.EVT_VIDEO_TIPS_CHANGED,
            NotificationConst.NOTIFY_HARDWARE_DOWNLOAD_SUCCESS,
            NotificationConst.APP_RESUME,
            NotificationConst.EVT_POPUP_WINDOW_SHOW,
            NotificationConst.EVT_POPUP_WINDOW_HIDE,

            NotificationConst.SHOW_HINT, //蓝牙键盘模式flow only二级页面提示
            NotificationConst.EVT_SHOW_DRAVILIX_KEYBOARD_TIP, //第三章课堂内的蓝牙键盘模式开启提示，flow only 打开日志设置的蓝牙键盘专属日志提示
            NotificationConst.EVT_CHANGE_KEYBOARD_SETTING, //文字输入键盘模式开启关闭
            NotificationConst.EVT_WEB_IDE_SHOW_HINT, //flow only 当前代码视图单页面提示
            NotificationConst.EVT_UPDATE_KEYBOARD_STATE, //蓝牙键盘开启关闭
            NotificationConst.EVT_UPDATE_KEYBOARD_TYPE, //蓝牙键盘开启关闭
            NotificationConst.EVT_IDE_TASK_TARETWEB_SIZE,   //无代码视图地面，语音与图片说明的宽度更改
        };

        /// <summary>
        /// 是否有弹窗显示
        /// </summary>
        public static bool IsVisible = false;

        private ScratchViewController _codeViewController;

        public override string MediatorName => "PopupPythonIDEMediator";
        /// <summary>
        /// Gives other code access to the controller that does the IDE work.
        /// </summary>
        public ScratchViewController ViewController => _codeViewController;

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            var view = ViewComponent as PopupWindow;
            // Clicking the window does not bring it to the front, so its stacking order relative
            // to other popups stays fixed.
            view.bringToFontOnClick = false;
            view.onShowAnimation = pop =>
            {

            };

            ViewComponent.MakeFullScreen();
            // The field is typed as ScratchViewController, but the instance here is the Python
            // controller. The controller's OnCreate runs right after it is constructed.
            _codeViewController = new PythonMortonViewController(ViewComponent, this);
            _codeViewController?.OnCreate();
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            IsVisible = true;
            _codeViewController?.OnRegister(args);
            // Runs after the controller's OnRegister, so the click objects come from the
            // registered view. MediatorName is the key that RemoveClickAreas uses later.
            PopupLockNodeMediator.AddClickAreas(MediatorName, _codeViewController.GetLockViewClickObjects());
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            _codeViewController?.OnRemove();
            IsVisible = false;

            PopupLockNodeMediator.RemoveClickAreas(MediatorName);
        }

        public override String[] ListNotificationInterests()
        {
            // Merges the two lists and keeps the first occurrence of each name. For example, [A,
            // B] merged with [B, C] gives [A, B, C].
            var noteList = new List<string>();
            noteList.AddRange(notificationInterests);
            noteList.AddRange(ClassViewController.ListNotificationInterests());


            List<string> result = new List<string>();
            foreach (var item in noteList)
            {
                if (!result.Contains(item))
                {
                    result.Add(item);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Each notification is forwarded as is. If the controller is null, nothing happens.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            _codeViewController?.HandleNotification(notification);
        }

    }
}
