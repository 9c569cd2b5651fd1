/*
 * Shows a popup audio player for files under the app's persistent data folder, with previous and
 * next buttons when more than one file is given. OnRegister takes the file list and the selected
 * path, builds a file URL for that path and creates the player control. The navigation buttons
 * move the index, refresh the title and buttons, and make the same control play the new URL.
 * OnRemove disposes the control.
 */
using System;
using FairyGUI;
using VeryFS.Framework.Runtime;
using UnityEngine;
using Scripts.Hotfix.Proxies;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using EventContext = FairyGUI.EventContext;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Perspective Shortcut PyIDE 文件系统界面
    /// </summary>
    [View(HotViewName.PopupFileSystemAudioView)]
    public class PopupFileSystemAudioPlayerMediator : VeryMediator
    {
        public override string MediatorName => nameof(PopupFileSystemAudioPlayerMediator);

        private static readonly string[] sNotificationInterests = Array.Empty<string>();
        
        private AudioPlayerControl _audioCtl;

        private GComponent _audioPlayerView;

        /// <summary>
        /// Full file paths passed as args[0]; _currentIndex points into this array.
        /// </summary>
        private string[] _audioUrls;

        private int _currentIndex;
        private GObject _btnNext;

        private GObject _btnPrevious;

        private Controller _multiAudioCtrl;

        private GTextField _title;

        private PopupWindow Window => ViewComponent as PopupWindow;

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            
            Window.contentPane.GetChild("btn_close")?.onClick.Add(() => { Window.Hide(); });

            _multiAudioCtrl = Window.contentPane.GetController("multi");
            _title = Window.contentPane.GetChild("title").asTextField;
            _audioPlayerView = Window.contentPane.GetChild("audioCtl").asCom;
            _btnNext = Window.contentPane.GetChild("btnNext");
            _btnNext.asButton.onClick.Add(OnNavigationButtonClicked);
            _btnPrevious = Window.contentPane.GetChild("btnPrevious");
            _btnPrevious.asButton.onClick.Add(OnNavigationButtonClicked);
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            
            // Parse Data
            _audioUrls = args[0] as string[];
            // The starting index is found by an exact string match of args[1] in the list.
            _currentIndex = Array.IndexOf(_audioUrls, args[1] as string);

            // Try filter Protocol
            var resPath = _audioUrls[_currentIndex].Replace(@"\" , "/");
            var url2 = resPath.Replace(UnityEngine.Application.persistentDataPath, string.Empty);
            url2 = Uri.EscapeDataString(url2);
            url2 = UnityEngine.Application.persistentDataPath + url2;
            url2 = ResourceModule.FileProtocol + url2;
            
            // UpdateTime is passed as the callback that fills the elapsed and total time label.
            _audioCtl = new AudioPlayerControl(_audioPlayerView, new AudioPlayer(), url2,
                false, false, UpdateTime);
            UpdateNavigationButtonStates();
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            
            base.OnRemove();

            _audioCtl?.Dispose();
        }

        public override string[] ListNotificationInterests()
        {
            return sNotificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            
        }

        /// <summary>
        /// The two buttons are told apart by sender; UpdateNavigationButtonStates makes a button
        /// untouchable at either end of the list, which keeps the index from moving past the ends.
        /// </summary>
        private void OnNavigationButtonClicked(EventContext context)
        {
            if (_btnNext == context.sender)
                _currentIndex++;
            else if (_btnPrevious == context.sender)
                _currentIndex--;

            UpdateNavigationButtonStates();

            // Builds the URL the same way as OnRegister, then plays it on the existing control
            // instead of creating a new one.
            var resPath = _audioUrls[_currentIndex].Replace(@"\" , "/");
            var url2 = resPath.Replace(UnityEngine.Application.persistentDataPath, string.Empty);
            url2 = Uri.EscapeDataString(url2);
            url2 = UnityEngine.Application.persistentDataPath + url2;
            url2 = ResourceModule.FileProtocol + url2;
            
            _audioCtl.Play(url2);
        }

        /// <summary>
        /// Sets the controller to page 1 for lists with more than one file and 0 otherwise. At
        /// either end of the list a button is made untouchable and dimmed to 0.3 alpha; with a
        /// single file the button states are left as they were.
        /// </summary>
        private void UpdateNavigationButtonStates()
        {
            var isMultiAudio = _audioUrls != null && _audioUrls.Length > 1;
            _multiAudioCtrl.selectedIndex = isMultiAudio ? 1 : 0;
            _title.text = System.IO.Path.GetFileName(_audioUrls[_currentIndex]);

            if (isMultiAudio)
            {
                _btnNext.touchable = _currentIndex < _audioUrls.Length - 1;
                _btnPrevious.touchable = _currentIndex > 0;
                _btnNext.alpha = _btnNext.touchable ? 1 : 0.3f;
                _btnPrevious.alpha = _btnPrevious.touchable ? 1 : 0.3f;
            }
        }

        /// <summary>
        /// Both times are truncated to whole seconds before formatting.
        /// </summary>
        private void UpdateTime(GTextField timeLabel, float currentTime, float totalLength)
        {
            timeLabel.text = TimeUtil.FormatTime((int)currentTime, (int)totalLength);
        }
    }
}
