/*
 * Drives a task panel with two tabs inside one scroll pane: the description (tab 0) and the
 * accumulated prompts (tab 1). ActivateTab keeps only the active rich-text field parented to the
 * root, and OnRemove re-adds both. On mobile, a visible header or footer that is pulled past 80%
 * of its source height and then released raises OnRequestChangeTab to switch tabs. An optional
 * EventAudio is played through the speaker button. OnRegister resets the state for reuse and
 * OnRemove clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using FairyGUI;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Application = UnityEngine.Application;


namespace Scripts.Hotfix
{
    public class ProgramReadingTaskTarget
    {
        private GComponent _root;
        private GRichTextField _descriptionText;
        private GRichTextField _promptText;
        /// <summary>
        /// Prompt contents in the order they were added; rendered newest first, and also used to
        /// decide whether the footer is shown.
        /// </summary>
        private List<string> _prompts = new();

        private Controller _audioSpeakerCtrl;
        private Controller _typeCtrl;
        private GButton _audioButton;

        private EventAudio _eventAudio;
        /// <summary>
        /// When false, a click on the speaker only stops playback and never starts it.
        /// </summary>
        private bool _enableAudio;

        /// <summary>
        /// Invoked with true when a click starts playback and with false when a click stops audio
        /// that was playing.
        /// </summary>
        public System.Action<bool> AudioButtonClicked;
        /// <summary>
        /// Receives 0 or 1, the tab the pull gesture asks for.
        /// </summary>
        public System.Action<int> OnRequestChangeTab;

        public GRichTextField description => _descriptionText;
        
        public GRichTextField prompt => _promptText;
        
        public GComponent root => _root;

        public ProgramReadingTaskTarget(GComponent root)
        {
            _root = root;
            _typeCtrl = root.GetController("type");

            // Pull releases and scroll changes together implement the tab-switch gesture described
            // in UpdateFooterAndHeader.
            _root.scrollPane.onPullDownRelease.Add(OnPullDownRelease);
            _root.scrollPane.onPullUpRelease.Add(OnPullUpRelease);
            _root.scrollPane.onScroll.Add(OnScroll);

            _descriptionText = root.GetChild("description").asRichTextField;
            // 设置行距
            _descriptionText.textFormat.lineSpacing = 16;
            _descriptionText.textField.useDLineChars = true;
            _descriptionText.textField.keepLastlineHeight = false;
            // Character-position support is enabled only on the description field, not on the
            // prompt field.
            _descriptionText.textField.EnableCharPositionSupport();
            _descriptionText.onClickLink.Add(OnClickLink);

            _promptText = root.GetChild("prompt").asRichTextField;
            _promptText.textFormat.lineSpacing = 16;
            _promptText.textField.useDLineChars = true;
            _promptText.textField.keepLastlineHeight = false;
            _promptText.onClickLink.Add(OnClickLink);

            _audioButton = root.GetChild("btnVoice").asButton;
            _audioSpeakerCtrl = _audioButton.GetController("speaker");
            _audioButton.onClick.Add(OnAudioButtonClicked);
        }

        /// <summary>
        /// Expects a JSON array of objects. Only entries whose "type" is "HTML" are used, and each
        /// one replaces the whole text, so the last HTML entry wins. If there is no HTML entry, the
        /// text stays as it was.
        /// </summary>
        public void SetDescription(string text)
        {
            JsonData json = JsonMapper.ToObject(text);
            for (int i = 0; i < json.Count; i++)
            {
                JsonData data = json[i];
                var type = data.ReadString("type", "");
                switch (type)
                {
                    case "HTML":
                        _descriptionText.text = data.ReadString("content", "");
                        break;
                }
            }
        }

        public void ClearFeedbackData()
        {
            _prompts.Clear();
        }
        
        /// <summary>
        /// Rebuilds the whole text on every call. For example, after adding "A" and then "B" the
        /// text is "&lt;p&gt;提示2&lt;/p&gt;B&lt;p&gt;提示1&lt;/p&gt;A". The footer is refreshed
        /// because its visibility depends on how many prompts there are.
        /// </summary>
        public void SetFeedbackData(string content)
        {
            _prompts.Add(content);
            
            var str = "";
            for (var i = _prompts.Count - 1; i >= 0; --i)
            {
                str += $"<p>提示{i+1}</p>";
                str += _prompts[i];
            }

            _promptText.text = str;
            UpdateFooterAndHeader();
        }

        public void ActivateTab(int tab)
        {
            _typeCtrl.selectedIndex = tab;
            // Must run after selectedIndex is set, because it reads the controller to choose
            // between header and footer.
            UpdateFooterAndHeader();
            if (tab == 0)
            {
                _root.AddChild(_descriptionText);
                _promptText.RemoveFromParent();
            }
            else if (tab == 1)
            {
                _root.AddChild(_promptText);
                _descriptionText.RemoveFromParent();
            }

            // Resets to the top so that a switched tab never opens partway down.
            _root.scrollPane.percY = 0;
        }

        /// <summary>
        /// Disposes the previous audio before anything else, so at most one instance lives at a
        /// time. A null audio leaves none and hides the button. Returns the new instance, or null.
        /// </summary>
        public EventAudio SetMarkAudio(IOnlineRes audio, bool autoPlay)
        {
            if (_eventAudio != null)
            {
                _eventAudio.Dispose();
                _eventAudio = null;
            }

            if (audio != null)
            {
                _eventAudio = new EventAudio(audio);
                if (autoPlay)
                {
                    PlayAudio();
                }
            }
            _audioButton.visible = _eventAudio != null;
            return _eventAudio;
        }

        public void EnableAudio(bool enableAudio)
        {
            _enableAudio = enableAudio;
            // Turning audio off also stops whatever is playing now.
            if (!_enableAudio) StopAudio();
        }

        public void OnRegister()
        {
            _enableAudio = true;
            _audioSpeakerCtrl.SetSelectedPage("off");
            _prompts.Clear();
            // Hidden until SetMarkAudio receives a non-null audio.
            _audioButton.visible = false;
        }


        public void OnRemove()
        {
            _promptText.text = string.Empty;
            _descriptionText.text = string.Empty;

            // Both fields are re-added so that the next ActivateTab can remove whichever one is
            // inactive.
            _root.AddChild(_promptText);
            _root.AddChild(_descriptionText);

            _eventAudio?.Dispose();
            _eventAudio = null;
        }

        public void PlayAudio()
        {
            _audioSpeakerCtrl.SetSelectedPage("on");
            _eventAudio?.Play();
        }

        public void StopAudio()
        {
            _audioSpeakerCtrl.SetSelectedPage("off");
            _eventAudio?.Stop();
        }

        /// <summary>
        /// The header, which pulls back to the description, shows only on the prompt tab. The
        /// footer, which pulls to the prompts, shows only on the description tab when at least one
        /// prompt exists. Both appear only on mobile platforms.
        /// </summary>
        private void UpdateFooterAndHeader()
        {
            // 提示标签页显示时，开启错误信息滑动显示，但有额外的条件限制
            _root.scrollPane.header.visible = _typeCtrl.selectedIndex == 1 && UnityEngine.Application.isMobilePlatform;
            // 题干标签页显示时，开启错误信息滑动显示，但有额外的条件限制
            _root.scrollPane.footer.visible = _typeCtrl.selectedIndex == 0 && _prompts.Count > 0 && UnityEngine.Application.isMobilePlatform;
        }

        /// <summary>
        /// State 1 is set by OnScroll once the header is pulled far enough. The wait lets the
        /// scroll pane's rebound tween finish, plus 0.1 s, before the tab changes.
        /// </summary>
        private async void OnPullDownRelease(EventContext ctx)
        {
            var header = _root.scrollPane.header;
            if (header != null && header.visible && header.GetController("state").selectedIndex == 1)
            {
                await new WaitForSeconds(ScrollPane.TWEEN_TIME_DEFAULT + 0.1f).AsTask();
                OnRequestChangeTab?.Invoke(0);
            }
        }

        /// <summary>
        /// Same as the pull-down handler, but for the footer, and it requests tab 1.
        /// </summary>
        private async void OnPullUpRelease(EventContext ctx)
        {
            var footer = _root.scrollPane.footer;
            if (footer != null && footer.visible && footer.GetController("state").selectedIndex == 1)
            {
                await new WaitForSeconds(ScrollPane.TWEEN_TIME_DEFAULT + 0.1f).AsTask();
                OnRequestChangeTab?.Invoke(1);
            }
        }

        /// <summary>
        /// Marks the header or footer as "ready" once its current height reaches 80% of its source
        /// height. For example, a source height of 100 needs a height of 80 or more for state 1.
        /// </summary>
        private void OnScroll()
        {
            var footer = _root.scrollPane.footer;
            if (footer != null)
            {
                if (footer.height >= footer.sourceHeight * 0.8f)
                {
                    footer.GetController("state").selectedIndex = 1;
                }
                else
                {
                    footer.GetController("state").selectedIndex = 0;
                }
            }

            var header = _root.scrollPane.header;
            if (header != null)
            {
                if (header.height >= header.sourceHeight * 0.8f)
                {
                    header.GetController("state").selectedIndex = 1;
                }
                else
                {
                    header.GetController("state").selectedIndex = 0;
                }
            }
        }

        private void OnAudioButtonClicked()
        {
            // Clicks are ignored while the screen is locked or when no audio has been set.
            var courseProxy = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
            if (courseProxy.lockScreenData.LockScreen)
            {
                return;
            }
            if (_eventAudio == null)
            {
                return;
            }

            // Stops when the audio is playing or when audio is disabled. The stop event fires only
            // if something was actually playing.
            if (_eventAudio.playing || !_enableAudio )
            {
                if (_eventAudio.playing)
                {
                    AudioButtonClicked?.Invoke(false);
                }
                StopAudio();
            }
            else
            {
                if(!_eventAudio.playing) AudioButtonClicked?.Invoke(true);
                PlayAudio();
            }
        }

        private void OnClickLink(EventContext ctx)
        {
            // Only image clicks are handled. All URLs in the clicked image's group go to the
            // viewer, together with the clicked one, so it can page through them.
            if (ctx.data is HtmlImageClickContext context)
            {
                var imageUrls = context.group.Select(x => x.url).ToArray();
                var imageUrl = imageUrls[context.sourceIndex];
                VeryFacade.Instance.ShowWindowAsync("PopupViewImageView.Common", new object[] { imageUrls, imageUrl }, true);
            }
        }
    }
}
