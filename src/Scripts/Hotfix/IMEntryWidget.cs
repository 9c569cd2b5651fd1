using System;
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The IM entry button of a lesson screen: the teacher's avatar (its "avatar" child) and name,
    /// whether the teacher is online ("online" controller), the unread message count ("unread"
    /// controller and "count" text, kept up to date by the IM notifications) and the walkie-talkie
    /// state (a voice message playing, "wave" controller). It can be dragged within bounds and
    /// kept against the right edge of its parent.
    /// </summary>
    public class IMEntryWidget : IDisposable
    {
        /// <summary>The notifications the widget handles (the unread count changes with them).</summary>
        public static readonly string[] notificationInterests =
        {
            "EVT_IM_MESSAGE_UPDATE",
            "EVT_IM_MESSAGE_ARRIVED",
        };

        private const string WaveOn = "on";
        private const string WaveOff = "off";

        protected readonly AppProxy _appProxy;
        private readonly bool _isLiveReplay;
        private GObject _tutorialGroup;
        private string _wavState = WaveOff;
        private bool _keepRight;
        private bool _dragEndAdded;

        public IMEntryWidget(AppProxy appProxy, GButton view, bool isLiveReplay = false)
        {
            _appProxy = appProxy;
            _isLiveReplay = isLiveReplay;
            View = view;
            UpdateUnread();
        }

        /// <summary>The entry button.</summary>
        public GButton View { get; }

        /// <summary>Whether this is the entry the screen shows and forwards IM popups for.</summary>
        public bool IsPrimary { get; set; } = true;

        /// <summary>Whether the scene's IM settings have been applied to it.</summary>
        public bool Initialized { get; set; }

        /// <summary>Whether the entry belongs to an ordinary question (not a special page).</summary>
        public bool isNormalQuestion;

        /// <summary>The teacher's name as last set.</summary>
        public string TeacherName { get; private set; }

        /// <summary>The teacher's avatar address as last set.</summary>
        public string TeacherAvatar { get; private set; }

        /// <summary>Whether the teacher is online, as last set.</summary>
        public bool IsTeacherOnline { get; private set; }

        /// <summary>Whether the button can be dragged.</summary>
        public bool Draggable
        {
            get { return View.draggable; }
            set { View.draggable = value; }
        }

        /// <summary>Whether the button is kept against the right edge of its parent.</summary>
        public bool KeepRight
        {
            get { return _keepRight; }
            set
            {
                _keepRight = value;
                UpdateRelations();
            }
        }

        /// <summary>The group of the IM guide's marks on the button ("tutorial"; made empty if the layout has none).</summary>
        public GObject TutorialGroup
        {
            get
            {
                if (_tutorialGroup == null)
                {
                    _tutorialGroup = View.GetChild("tutorial");
                    if (_tutorialGroup == null)
                    {
                        _tutorialGroup = new GGroup();
                        _tutorialGroup.name = "tutorial";
                        View.AddChild(_tutorialGroup);
                    }
                }
                return _tutorialGroup;
            }
        }

        public void SetTeacherAvatar(string url)
        {
            TeacherAvatar = url;
            GObject avatar = View.GetChild("avatar");
            if (avatar != null)
            {
                avatar.icon = url;
            }
        }

        public void SetTeacherName(string name)
        {
            TeacherName = name;
            GObject text = View.GetChild("name");
            if (text != null)
            {
                text.text = name;
            }
        }

        public void SetOnline(bool online)
        {
            IsTeacherOnline = online;
            View.GetController("online")?.SetSelectedIndex(online ? 1 : 0);
        }

        /// <summary>Keeps the button where it belongs: against the right edge when <see cref="KeepRight"/>.</summary>
        public void UpdateRelations()
        {
            if (View.parent == null)
            {
                return;
            }
            View.RemoveRelation(View.parent, RelationType.Right_Right);
            if (_keepRight)
            {
                View.AddRelation(View.parent, RelationType.Right_Right);
            }
        }

        /// <summary>The button may be dragged only inside this area (in its parent's coordinates).</summary>
        public void SetDragBound(float x, float y, float width, float height)
        {
            View.dragBounds = new Rect(x, y, width, height);
        }

        /// <summary>After a drag the button goes back against the right edge when <see cref="KeepRight"/>.</summary>
        public void AddOnDragEnd()
        {
            if (_dragEndAdded)
            {
                return;
            }
            _dragEndAdded = true;
            View.onDragEnd.Add(OnDragEnd);
        }

        private void OnDragEnd()
        {
            if (_keepRight && View.parent != null)
            {
                View.x = View.parent.width - View.width;
            }
        }

        public virtual void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVT_IM_MESSAGE_UPDATE":
                case "EVT_IM_MESSAGE_ARRIVED":
                    UpdateUnread();
                    break;
            }
        }

        /// <summary>Called once a frame by the screen.</summary>
        public virtual void OnUpdate()
        {
        }

        /// <summary>Shows the unread message count of the app.</summary>
        protected void UpdateUnread()
        {
            int unread = _appProxy != null ? _appProxy.UnreadMessageCount : 0;
            View.GetController("unread")?.SetSelectedIndex(unread > 0 ? 1 : 0);
            GObject count = View.GetChild("count");
            if (count != null)
            {
                count.text = unread > 99 ? "99+" : unread.ToString();
            }
        }

        /// <summary>What kind of entry this is, for the click report.</summary>
        public virtual string GetEntrySkin()
        {
            return _isLiveReplay ? "liveReplay" : "normal";
        }

        /// <summary>"on" while a voice message plays on the entry, otherwise "off".</summary>
        public string GetWavState()
        {
            return _wavState;
        }

        /// <summary>A voice message starts playing: the entry shows it.</summary>
        public void SwitchToWalkieTalkieState()
        {
            _wavState = WaveOn;
            View.GetController("wave")?.SetSelectedIndex(1);
        }

        /// <summary>The voice messages have ended: the entry goes back to normal.</summary>
        public void CompleteWalkieTalkie()
        {
            _wavState = WaveOff;
            View.GetController("wave")?.SetSelectedIndex(0);
        }

        public virtual void Dispose()
        {
            if (_dragEndAdded)
            {
                View.onDragEnd.Remove(OnDragEnd);
                _dragEndAdded = false;
            }
        }
    }
}
