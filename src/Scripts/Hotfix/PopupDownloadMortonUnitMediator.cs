/*
 * Shows download progress for one unit's course request task in a popup, and moves on to the
 * unit's chapters once the task succeeds. OnCreate finds the popup's widgets and wires the close
 * and retry buttons. OnRegister takes the unit config and task from its arguments, chooses the
 * icon or spine effect, and subscribes to the per-frame update and the static task status event.
 * OnUpdate copies byte counts and speed into the bar each frame, while OnStatusChanged switches
 * the "status" controller between its running, failed and success pages. OnRemove undoes both
 * subscriptions and restores the pane alpha, which the success path sets to zero.
 */
using System;
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupDownloadMortonUnitView.Universal")]
    public class PopupDownloadMortonUnitMediator : VeryMediator
    {
        /// <summary>
        /// The only handled notification re-reads totalBytes, so the bar maximum follows the task's
        /// current total.
        /// </summary>
        static readonly string[] notificationInterests = new[] 
        {
            "EVENT_UPDATE_CHAPTERDOWNLOAD"
        };

        GProgressBar _progressBar;
        Controller _statusCtrl;
        GTextField _downloadText;
        GTextField _errorText;
        GObject _icon;
        GLoader3D _3dLoader;

        CourseRequestTask _requestTask;
        UnitItemMoton _unitCfg;

        UISpineLoader spine;

        public override string MediatorName { get => nameof(PopupDownloadMortonUnitMediator); }
        PopupWindow Window { get => ViewComponent as PopupWindow; }

        public override string[] ListNotificationInterests()
		{
			return notificationInterests;
		}

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            _statusCtrl = Window.contentPane.GetController("status");
            _downloadText = Window.contentPane.GetChild("txtDownload").asTextField;
            _errorText = Window.contentPane.GetChild("txtError").asTextField;
            _progressBar = Window.contentPane.GetChild("progress").asProgress;
            _icon = Window.contentPane.GetChild("icon");
            _3dLoader = Window.contentPane.GetChild("3dloader").asLoader3D;
            Window.contentPane.GetChild("btnRetry").onClick.Add(OnRetryButtonClicked);
            Window.contentPane.GetChild("closeButton2").onClick.Add(()=>
            {
                HotLog.LogTrack(MediatorName, "Click closeButton2");
                Window.Hide();
            });
            Window.contentPane.GetChild("closeButton3").onClick.Add(()=> 
            {
                HotLog.LogTrack(MediatorName, "Click closeButton3");
                Window.Hide();
            });  
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);
            // args[0] is the unit config, which may be null. args[1] must be a CourseRequestTask,
            // because the next line dereferences it and the `as` cast yields null for any other
            // type.
            _unitCfg = args[0] as UnitItemMoton;
            _requestTask = args[1] as CourseRequestTask;
            _progressBar.max = (double)_requestTask.totalBytes;

            _statusCtrl.SetSelectedPage("running");

            if (_unitCfg != null && _unitCfg.unitType == UnitTypeDefine.ExamPaper)
            {
                // Exam-paper units show a spine effect in the 3D loader instead of the icon. The
                // handle is kept so OnRemove can dispose it.
                spine = UISpineLoader.LoadSpine(_3dLoader, "prefab/eff_loading1.prefab", 0.8f, null, true, false);
                _icon.visible = false;
            }
            else if (_unitCfg != null && !string.IsNullOrEmpty(_unitCfg.avatar))
            {
                _icon.visible = true;
                // The avatar URL gets its prefix and 360×264 sizing first, and the suffix is
                // appended after that.
                _icon.icon = WebAPI.AddHttpPrefixWithResize(_unitCfg.avatar, 360, 264) + "_mistake";
            }
            else
            {
                _icon.visible = true;
                // This is the fallback when there is no config, or the config has no avatar.
                _icon.icon = "ui://Universal/default avatar";
            }

            AppModule.onUpdate += OnUpdate;
            RequestTask.OnStatusChangedEvent += OnStatusChanged;
            // An immediate call applies the task's current status, so a task that already failed
            // or finished before registration still shows the right page.
            OnStatusChanged(_requestTask);
        }

        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVENT_UPDATE_CHAPTERDOWNLOAD":
                {
                    _progressBar.max = (double)_requestTask.totalBytes;
                }
                break;
            }
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            // spine is only set on the exam-paper path, so it may be null here.
            spine?.Dispose();
            spine = null;
            // The event is static. Leaving the handler attached would keep this mediator
            // referenced and running after removal.
            RequestTask.OnStatusChangedEvent -= OnStatusChanged;
            AppModule.onUpdate -= OnUpdate;
            // The success path sets alpha to 0 before hiding, so it is put back here to avoid
            // leaving the pane transparent.
            Window.contentPane.alpha = 1;
            base.OnRemove();
        }

        private void OnUpdate()
        {
            // This runs every frame between OnRegister and OnRemove.
            _progressBar.value = (double)_requestTask.downloadedBytes;
            // Speed is truncated to whole bytes before formatting.
            _downloadText.text = _requestTask.desc + " " + Utils.HumanReadableSize((long)_requestTask.speed) + "/s";
        }

        private void OnStatusChanged(RequestTask task)
        {
            // The status event is shared by every RequestTask, so changes from other tasks are
            // ignored.
            if(task == _requestTask)
            {
                if( task.status == RequestTask.Status.Failed)
                    {                      
                        _statusCtrl.SetSelectedPage("failed");
                        if(!string.IsNullOrEmpty(_requestTask.error))
                        {
                            _errorText.text = _requestTask.error;
                        }else
                        {
                            // A fixed fallback message is used when the task reports no error
                            // text.
                            _errorText.text = "下载失败，请重新下载";
                        }
                    }else if( task.status == RequestTask.Status.Activated )
                    {
                        _statusCtrl.SetSelectedPage("running");
                    }else if( task.status == RequestTask.Status.Success )
                    {
                        _statusCtrl.SetSelectedPage("success");
                        // The success page stays up until the timer fires. A cancelled timer skips
                        // the transition entirely.
                        FSTimer.CreateEx(1000,async (item)=> 
                        {
                            if(!item.canceled)
                            {
                                // The pane is made transparent, the chapter command runs
                                // synchronously, and a short delay follows before the window is
                                // hidden with result 1.
                                Window.contentPane.alpha = 0;
                                Facade.SendNotificationImmediately("CMD_ENTER_MORTON_CHAPTERS",_unitCfg);
                                await FSTask.Delay(50);
                                Window.result = 1;
                                Window.Hide();
                            }                                        
                        });

                    }
		
            }         
        }

        private void OnRetryButtonClicked()
        {
            HotLog.LogTrack(MediatorName, "Click Btn Retry");
            // Retry goes through the shared queue, not this task. Any resulting status change
            // reaches the view through OnStatusChanged.
            CourseRequestTaskQueue.Instance.Retry();
        }
    }
}
