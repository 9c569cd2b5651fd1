/*
 * Shows one submitted Scratch homework: its review status, its commit time and a list of teacher
 * comments that can be text, image or audio. OnCreate wires the buttons, finds the view children
 * and adds an AudioSource. OnRegister reads the proxies, fills in the status and starts
 * InitComments, which builds RemarkViewItem entries, downloads audio clips one at a time and then
 * sets the list count so RenderCommentListItem binds each entry. Every audio entry plays through
 * the one shared AudioSource via PlayOrStopAudio. A late-update hook spots when a clip ends so the
 * play indicators can be refreshed. OnRemove stops the audio, destroys the clips, removes the hook
 * and clears InHomework.
 */
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using TimeUtil = Scripts.Hotfix.TimeUtil;

namespace Scripts.Hotfix
{

[View("Homework.Scratch", 0)]
public class ScratchHomeworkMediator : VeryMediator
{
    #region Properties
    public override string MediatorName => "ScratchHomeworkMediator";

    #endregion
    
    #region Fields

    private AppProxy appProxy;
    private Scratch2DProxy mainProxy;
    private GList commentList;
    private GTextField status;
    private GTextField commitTime;
    private Controller running;

    #endregion
    public override void OnCreate()
    {
        var btnClose = ViewComponent.GetChild("btnClose").asButton;
        btnClose.onClick.Add(async () =>
        {
            // The scene change to "main" is awaited before navigating back.
            await AppModule.ChangeSceneAsync("main", 0, true);
            Facade.NavigateBack();
        });
        var btnShare = ViewComponent.GetChild("btnShare").asButton;
        btnShare.onClick.Add(ShowQRCode);
        var btnEditCode = ViewComponent.GetChild("btnEditCode").asButton;
        btnEditCode.onClick.Add(EditCode);

        this.running = this.ViewComponent.GetController("running");
        commentList = ViewComponent.GetChild("commentList").asList;
        commentList.itemRenderer = RenderCommentListItem;
        status = ViewComponent.GetChild("status").asTextField;
        commitTime = ViewComponent.GetChild("commitTime").asTextField;
        
        // One AudioSource per view, shared by every audio comment, so starting one clip replaces
        // whatever was playing.
        audioSource = ViewComponent.displayObject.gameObject.AddComponent<AudioSource>();
        
    }

    /// <summary>
    /// Filled by InitComments. Entry i backs list row i, so its order matches the homework's
    /// comment order.
    /// </summary>
    private List<RemarkViewItem> remarkViewItems = new List<RemarkViewItem>();
    private AudioSource audioSource;
    /// <summary>
    /// True from a successful play call until the clip is stopped or OnUpdate sees that the source
    /// has finished.
    /// </summary>
    private bool isPlayingAudio = false;

    public override void OnRegister(object[] args)
    {
        HotLog.Info("OnRegister: " + MediatorName);
        appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
        mainProxy = Facade.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
        
        running.selectedIndex = 0;
        if (mainProxy.Homework != null)
        {
            // Score 1 to 4 shows ToBeReviewed and 5 or more shows Passed. Zero or a negative score
            // shows ToBeCommented. For example, 3 gives ToBeReviewed.
            var score = mainProxy.Homework.score;
            // 未评阅
            if (score > 0 && score < 5)
            {
                status.text = I18NEx.Str("ToBeReviewed");
            }
            // 已评阅
            else if (score >= 5)
            {
                status.text = I18NEx.Str("Passed");
            }
            else
            {
                status.text = I18NEx.Str("ToBeCommented");
            }
            // commitTime is a millisecond timestamp, shown as month/day hour:minute.
            var time = TimeUtil.TimeStampMillisecondsToDateTime(mainProxy.Homework.commitTime);
            commitTime.text = time.ToString("MM/dd HH:mm");
        }
        // Not awaited, so the lines below run while audio comments may still be downloading. The
        // list gets its rows only when every clip has been handled.
        InitComments();
        
        isPlayingAudio = false;
        AppModule.onLateUpdate += OnUpdate;

    }

    /// <summary>
    /// Catches a clip that ends by itself: the flag is still set but the source has stopped, so the
    /// flag is cleared and every entry redraws its play indicator.
    /// </summary>
    private void OnUpdate()
    {
        if (isPlayingAudio && !audioSource.isPlaying)
        {
            isPlayingAudio = false;
            foreach (var item in remarkViewItems)
            {
                item.RefreshAudioState(audioSource, isPlayingAudio);
            }
        }
    }

    public override void OnRemove()
    {
        HotLog.Info("OnRemove: " + MediatorName);

        // Stopped before the clips below are destroyed, so the source does not keep playing one of
        // them.
        if (audioSource.isPlaying)
        {
            audioSource.Stop();
            isPlayingAudio = false;
        }
        if (remarkViewItems.Count > 0)
        {
            foreach (var item in remarkViewItems)
            {
                item.OnRemove();
            }

            remarkViewItems.Clear();
        }
        
        AppModule.onLateUpdate -= OnUpdate;
        // Clears InHomework on the shared Scratch2D proxy as this view is removed.
        mainProxy.InHomework = false;
        base.OnRemove();
    }

    private static readonly string[] notificationInterests = new[]{"S3PLAYER_RUNNING_STATE_CHANGE"};

    public override string[] ListNotificationInterests()
    {
        return notificationInterests;
    }

    public override void HandleNotification(INotification notification)
    {
        base.HandleNotification(notification);
        if (notification.Name == "S3PLAYER_RUNNING_STATE_CHANGE")
        {
           var running = (bool)notification.Body;
           // The "running" controller shows page 1 while the player reports that it is running and
           // page 0 otherwise.
           this.running.SetSelectedIndex(running ? 1 : 0);
        }
    }
    
    #region HomeworkEvent
    public void ShowQRCode()
    {
        // Without a share URL the click does nothing. Otherwise the popup gets a localized title
        // and the URL.
        if (mainProxy.Homework != null && !string.IsNullOrEmpty(mainProxy.Homework.mpurl))
        {
            Facade.ShowWindowAsync("PopupQRCode.Common", new object[] { I18NEx.Str("ShareQRCode"), mainProxy.Homework.mpurl }, true);
        }
    }

    public async void EditCode()
    {
        // Leaves this view, then asks for the current learning unit to start in "EditHomework"
        // mode.
        Facade.NavigateBack();
        Facade.SendNotification("CMD_START_UNIT", appProxy.GetLearningUnit(), "EditHomework");
    }

    #endregion
    
    #region CommentList
    public async void InitComments()
    {
        if (mainProxy.Homework != null && mainProxy.Homework.comments.Count > 0)
        {
            foreach(var comment in mainProxy.Homework.comments)
            {
                var viewItem = new RemarkViewItem();
                viewItem.type = comment.type;
                if (viewItem.type == RemarkItemType.Audio)
                {
                    // The length is cut to whole seconds, so 12.7 becomes 12" on screen.
                    var sec = (int)comment.length;
                    viewItem.audioLength = sec.ToString() + "\"";
                    viewItem.content = WebAPI.AddHttpPrefix(comment.content);
                    // Downloads run one after another. If a download fails, its entry stays in the
                    // list with a null clip.
                    await viewItem.LoadAudio();
                }
                else if (viewItem.type == RemarkItemType.Image)
                {
                    viewItem.content = WebAPI.AddHttpPrefix(comment.content);
                }
                else
                {
                    viewItem.content = comment.content;
                }

                viewItem.PlayOrStopAudioFunc = PlayOrStopAudio;
                remarkViewItems.Add(viewItem);
            }
            commentList.numItems = remarkViewItems.Count;
        }
    }
    
    /// <summary>
    /// Binds row index to its stored entry. The entry keeps a reference to the row component so
    /// later refreshes can update it.
    /// </summary>
    void RenderCommentListItem(int index, GObject item)
    {
        var viewItem = remarkViewItems[index];
        viewItem.com = item.asCom;
        var type = item.asCom.GetController("type");
        // The row's "type" controller page is chosen by the numeric value of RemarkItemType.
        type.SetSelectedIndex((int)viewItem.type);
        viewItem.RefreshContent(true);
        
        var avatar = item.asCom.GetChild("avatar").asLoader;
        // Without a teacher avatar URL, a built-in package image is shown instead.
        if (!string.IsNullOrEmpty(mainProxy.Homework.teacherAvatarUrl)) avatar.url = WebAPI.AddHttpPrefix(mainProxy.Homework.teacherAvatarUrl);
        else avatar.url = "ui://Scratch/A1A1";
        // Set rather than Add, so rendering a row again replaces its click handler instead of
        // stacking another one.
        item.onClick.Set(viewItem.OnClick);
    }

    /// <summary>
    /// Play with a null clip leaves the source untouched. Stop halts whatever is playing. Every
    /// entry then compares itself with the source's current clip. For example, while A is playing,
    /// clicking B makes B's clip the source clip, so A switches to not playing and B to playing.
    /// </summary>
    private void PlayOrStopAudio(AudioClip audioClip, bool play)
    {
        if (play)
        {
            if (audioClip != null)
            {
                audioSource.clip = audioClip;
                audioSource.time = 0;
                audioSource.Play();
                isPlayingAudio = true;
            }
        }
        else
        {
            audioSource.Stop();
            isPlayingAudio = false;
        }

        foreach (var i in remarkViewItems)
        {
            i.RefreshAudioState(audioSource, isPlayingAudio);
        }
    }
    
    /// <summary>
    /// Holds one teacher comment and its row. It shows text, image or audio and keeps its own play
    /// and expand state.
    /// </summary>
    class RemarkViewItem
    {
        public RemarkItemType type;
        public string content;
        public string audioLength;
        
        public AudioClip audioClip = null;
        public GComponent com;
        public System.Action<AudioClip, bool> PlayOrStopAudioFunc = null;

        private bool expanded = false;
        private bool isPlaying = false;

        /// <summary>
        /// The format comes from the URL ending: ".mp3", in any case, is read as MPEG and anything
        /// else as WAV. On failure or an exception, audioClip stays null.
        /// </summary>
        public async FSTask LoadAudio()
        {
            var contentLower = content.ToLower();
            AudioType type = AudioType.WAV;
            if (contentLower.EndsWith(".mp3"))
                type = AudioType.MPEG;
            try
            {
                var request = UnityWebRequestMultimedia.GetAudioClip(content, type);
                await request.SendWebRequest().AsTask();
                if (request.result == UnityWebRequest.Result.Success)
                {
                    var download = (DownloadHandlerAudioClip)request.downloadHandler;
                    audioClip = download.audioClip;
                    download.Dispose();
                    request.Dispose();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError($"LoadAudio {content} exception :{e}");
            }
        }

        /// <summary>
        /// With first set, it also fills the fields that never change: the audio length text or the
        /// image URL. Text is cut only while collapsed. For example, a 100-character comment shows
        /// its first 59 characters plus "...", while one of exactly 60 characters is shown in full.
        /// </summary>
        public void RefreshContent(bool first = false)
        {
            if (type == RemarkItemType.Audio)
            {
                if (first)
                {
                    var tAudioLen = com.GetChild("audioLength").asTextField;
                    tAudioLen.text = audioLength;
                }
                var playCtrl = com.GetController("audioPlaying");
                playCtrl.SetSelectedIndex(isPlaying ? 1 : 0);
            }
            else if (type == RemarkItemType.Image)
            {
                if (first)
                {
                    var imgLoader = com.GetChild("image").asLoader;
                    imgLoader.url = content;
                }
            }
            else
            {
                var contentText = com.GetChild("text").asTextField;
                
                if (expanded)
                    contentText.text = content;
                else
                {
                    if (content.Length > 60)
                    {
                        contentText.text = content.Substring(0, 59) + "...";
                    }
                    else
                        contentText.text = content;
                }
            }
        }

        /// <summary>
        /// Audio asks the mediator to toggle playback. Image opens a viewer popup with the URL.
        /// Text flips between the cut and the full version.
        /// </summary>
        public void OnClick()
        {
            if (type == RemarkItemType.Audio)
            {
                PlayOrStopAudioFunc.Invoke(audioClip, !isPlaying);
            }
            else if (type == RemarkItemType.Image)
            {
                VeryFacade.Instance.ShowWindowAsync("PopupViewImageView.Common", new object[] { content }, true);
            }
            else
            {
                expanded = !expanded;
                RefreshContent();
            }
        }

        public void OnRemove()
        {
            // Downloaded clips are destroyed on removal rather than left for the garbage
            // collector.
            if (type == RemarkItemType.Audio && audioClip != null)
            {
                Object.Destroy(audioClip);
                audioClip = null;
            }
        }

        /// <summary>
        /// Plays only when the source is playing and its clip is this entry's clip. Non-audio
        /// entries ignore the call.
        /// </summary>
        public void RefreshAudioState(AudioSource source, bool playing)
        {
            if (type == RemarkItemType.Audio)
            {
                if (isPlaying)
                {
                    if (!playing || source.clip != audioClip)
                        isPlaying = false;
                }
                else
                {
                    if (playing && source.clip == audioClip)
                        isPlaying = true;
                }
                RefreshContent(false);
            }
        }
    }
    #endregion
}
}
