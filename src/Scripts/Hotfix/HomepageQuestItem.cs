/*
 * Wraps one weekly quest in a container holding a small and a big card, showing one at a time;
 * SetQuest chooses the big card when the quest is suggested and sizes the container to it. Both
 * cards send goto actions and card clicks here. Unlocked quests are opened through the quest
 * manager, and starts and clicks are tracked. SuggestTips picks an avatar tip key from the quest's
 * type and whether it expired incomplete.
 */
using FairyGUI;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    internal class HomepageQuestItem : ICardItem
    {
        GComponent _root;
        HomepageSmallCardItem _smallCard;
        HomepageBigCardItem _bigCard;
        Quest _quest;

        public int index { get; set; }

        public Vector2 xy
        {
            get => _root.xy;
            set => _root.xy = value;
        }

        public Vector2 size => _root.size;

        /// <summary>
        /// Reads the quest from the last SetQuest, so SetQuest must run before this, SuggestTips or
        /// either click handler.
        /// </summary>
        public QuestStatus QuestStatus => _quest.Status;

        /// <summary>
        /// Only SetQuest changes the big card's visibility, so this reflects the last suggest flag.
        /// </summary>
        public bool IsBig => _bigCard.visible;

        public GObject UI => _root;

        public string SuggestTips
        {
            get
            {
                // Expired incomplete quests get the ExpiredIncompleteTips keys; every other
                // status, including locked and completed, gets the UnlockedTips keys.
                if (_quest.Status == QuestStatus.ExpiredIncomplete)
                {
                    switch (_quest.Type)
                    {
                        case QuestType.PreClassPreview:
                            return "AvatarTip_PreClassPreviewExpiredIncompleteTips";
                        case QuestType.PreClassPractice:
                            return "AvatarTip_PreClassPracticeExpiredIncompleteTips";
                        case QuestType.PostClassSummary:
                            return "AvatarTip_PostClassSummaryExpiredIncompleteTips";
                        case QuestType.ConsolidationPractice:
                            return "AvatarTip_ConsolidationPracticeExpiredIncompleteTips";
                        case QuestType.CorrectMistake:
                            return "AvatarTip_CorrectMistakeExpiredIncompleteTips";
                    }
                }
                else
                {
                    switch (_quest.Type)
                    {
                        case QuestType.PreClassPreview:
                            return "AvatarTip_PreClassPreviewUnlockedTips";
                        case QuestType.PreClassPractice:
                            return "AvatarTip_PreClassPracticeUnlockedTips";
                        case QuestType.PostClassSummary:
                            return "AvatarTip_PostClassSummaryUnlockedTips";
                        case QuestType.ConsolidationPractice:
                            return "AvatarTip_ConsolidationPracticeUnlockedTips";
                        case QuestType.CorrectMistake:
                            return "AvatarTip_CorrectMistakeUnlockedTips";
                    }
                }

                // Quest types other than the five listed yield an empty key.
                return string.Empty;
            }
        }


        public bool visible
        {
            get => _root.visible;
            set => _root.visible = value;
        }

        public HomepageQuestItem()
        {
            // Plain container holding both cards at its origin; its size follows whichever card is
            // shown.
            _root = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            _smallCard = new HomepageSmallCardItem();
            _smallCard.AttachTo(_root);
            _bigCard = new HomepageBigCardItem();
            _bigCard.AttachTo(_root);
            _bigCard.OnGoto = OnGotoQuest;
            _smallCard.OnGoto = OnGotoQuest;
            _bigCard.OnCardClicked = OnClickCard;
            _smallCard.OnCardClicked = OnClickCard;
        }

        public void SetQuest(Quest quest, bool suggest)
        {
            _quest = quest;
            if (suggest)
            {
                _smallCard.visible = false;
                _bigCard.visible = true;
                // The container takes the shown card's size, which the module uses for spacing and
                // centring.
                _root.size = _bigCard.size;
                _bigCard.FromQuest(quest);
            }
            else
            {
                _smallCard.visible = true;
                _bigCard.visible = false;
                _root.size = _smallCard.size;
                _smallCard.FromQuest(quest);
            }
        }

        public void AttachTo(GComponent parent)
        {
            parent.AddChild(_root);
        }

        private void OnGotoQuest()
        {
            // Locked quests only show a hint; other quests are opened, and their start is tracked
            // with id, type, content type and status.
            if (_quest.Status == QuestStatus.Locked)
            {
                VeryFacade.Instance.ShowHint("任务尚未解锁", false);
            }
            else
            {
                var app = VeryFacade.Instance.RetrieveProxy(nameof(AppProxy)) as AppProxy;
                var course = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
                app.QuestManager.GotoQuest(_quest);
                course.LearningProxy.TrackTaskStart(_quest.Id, _quest.Type, _quest.QuestConfig.QuestContent.ContentType, _quest.Status);
            }
        }

        void OnClickCard()
        {
            var course = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
            // Tracks whether the big card was shown and the row position the module assigned.
            course.LearningProxy.TrackTaskCardClick(_quest.Id, _quest.Type, _quest.Status, IsBig, index);
        }
    }
}
