/*
 * Lays out the homepage's weekly study path as a horizontal scrolling row of cards: pre-class
 * quests, then the recommended-level card, then post-class quests. On each refresh it hides pooled
 * quest items and connector lines and reuses them by position. It picks whether the recommended
 * level or the current weekly quest gets the enlarged card. It then places the cards in a zigzag,
 * draws status-coloured lines between neighbours and puts an avatar tip on the enlarged card.
 * Finally it sizes and centres the scroll container and scrolls to the enlarged card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework;
using VeryFS.Framework.App;
using FairyGUI;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

namespace Scripts.Hotfix
{
    internal class HomepageNormalCourseModule : StatusItem
    {
        private FairyGUI.GComponent _container;
        private FairyGUI.GTextField _levelText;
        private FairyGUI.GObject _titleObj;
        private HomepageRecommendLevelItemQuest _recommendLevelItemQuest;
        /// <summary>
        /// Rebuilt on every refresh in display order, while _questItems and _lines are pools that
        /// only grow and are hidden rather than removed.
        /// </summary>
        private List<ICardItem> _cardItems = new List<ICardItem>();
        private List<HomepageQuestItem> _questItems = new List<HomepageQuestItem>();
        private List<GComponent> _lines = new List<GComponent>();
        /// <summary>
        /// Horizontal space in pixels added after each card's width before the next card starts.
        /// </summary>
        private const float Gap = 50f;

        private const string TAG = "HomepageNormalCourseModule";
        public HomepageNormalCourseModule(FairyGUI.GComponent root) : base(root)
        {
            _levelText = root.GetChild("level").asTextField;
            _container = root.GetChild("container").asCom;
            _titleObj = root.GetChild("title");
            // The container's recommend child becomes the single recommended-level card, and that
            // class rewraps it inside the container.
            _recommendLevelItemQuest = new HomepageRecommendLevelItemQuest(_container.GetChild("recommend").asCom);
        }

        public override void Deactivate()
        {
            // Stops the recommended card first, which also detaches its per-frame unlock check,
            // then deactivates this module.
            _recommendLevelItemQuest.Deactivate();
            base.Deactivate();
        }

        public override T Get<T>()
        {
            // Callers asking for HomepageRecommendLevelItemQuest, or any base type or interface it
            // implements such as HomepageRecommendLevelItem or ICardItem, get the single
            // recommended card; other types go to the base lookup.
            if (_recommendLevelItemQuest is T res)
            {
                return res;
            }

            return base.Get<T>();
        }

        protected override void SetContent(IProxy proxy)
        {
            var app = Facade.RetrieveProxy(nameof(AppProxy)) as AppProxy;
            var homepage = proxy as HomepageProxy;
            var quests = app.QuestManager.GetWeeklyStudyQuests();
            var buffer = quests.Where(x => x.Module == QuestModule.PreClass).ToList();
            var postClasses = quests.Where(x => x.Module == QuestModule.PostClass).ToList();
            var levelRecommend = homepage.GetRecommendLevel();
            var any = quests.Exists(x => !x.IsCompleted);
            // Cleared first so a missing recommendation leaves the label empty, which then hides
            // its group below.
            _levelText.text = string.Empty;
            if (levelRecommend != null)
            {
                _levelText.text = levelRecommend.name;
            }

            if (_levelText.group != null)
            {
                _levelText.group.visible = !string.IsNullOrEmpty(_levelText.text);
            }

            // Runs before the status update, so SetSuggest has already chosen the recommended
            // card's big or small mode when its status is set.
            RefreshExistCourseOrQuest(proxy);
            // Resolves to the recommended card through the Get<T> override above.
            var requestTask = this.Get<HomepageRecommendLevelItem>();
            requestTask.SetStatus(proxy, status);
        }

        private void RefreshExistCourseOrQuest(IProxy proxy)
        {
            // Any exception is caught and only logged, so a failure part way through leaves the
            // row as far as it got.
            try
            {
                var homepage = proxy as HomepageProxy;
                var levelRecommend = homepage.GetRecommendLevel();
                var app = Facade.RetrieveProxy(nameof(AppProxy)) as AppProxy;
                var course = Facade.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
                var quests = app.QuestManager.GetWeeklyStudyQuests();
                var buffer = quests.Where(x => x.Module == QuestModule.PreClass).ToList();
                var postClasses = quests.Where(x => x.Module == QuestModule.PostClass).ToList();
                _cardItems.Clear();
                // Every pooled item and line is hidden and moved to the origin; only those reused
                // below become visible again.
                foreach (var questItem in _questItems)
                {
                    questItem.visible = false;
                    questItem.xy = Vector2.zero;
                }

                foreach (var questLine in _lines)
                {
                    questLine.visible = false;
                    questLine.xy = Vector2.zero;
                }

                var index = 0;
                var questManager = app.QuestManager;
                var currentQuest = questManager.GetCurrentWeeklyRecommendedQuest();
                // Because && binds tighter than ||, the recommended level is enlarged in three
                // cases: it exists, is unfinished and is unlocked; there is no current weekly
                // quest; or the current quest is a completed PreClassBuffer quest. Otherwise the
                // current quest is enlarged.
                bool shouldSuggestRecommendLevel = levelRecommend is { existRecommend: true } && !levelRecommend.unitData.IsFinished &&
                                                   !levelRecommend.unitData.unitUser.locked || currentQuest == null ||
                                                   currentQuest.Module == QuestModule.PreClassBuffer && currentQuest.IsCompleted;
                // index keeps counting across both quest loops, so pool slots follow the order of
                // quests in the row.
                for (var i = 0; i < buffer.Count; i++)
                {
                    var item = GetOrCreateQuestItemAt(index++);
                    // The quest matching currentQuest by reference gets the big card, but only
                    // when the recommended level is not enlarged.
                    item.SetQuest(buffer[i], !shouldSuggestRecommendLevel && buffer[i] == currentQuest);
                    _cardItems.Add(item);
                }

                var recommendLevelItemQuest = this.Get<HomepageRecommendLevelItemQuest>();
                recommendLevelItemQuest.SetSuggest(shouldSuggestRecommendLevel);
                // The recommended card always sits between the pre-class and post-class quests.
                _cardItems.Add(recommendLevelItemQuest);

                for (var i = 0; i < postClasses.Count; i++)
                {
                    var item = GetOrCreateQuestItemAt(index++);
                    item.SetQuest(postClasses[i], !shouldSuggestRecommendLevel && postClasses[i] == currentQuest);
                    _cardItems.Add(item);
                }

                // index
                for (var i = 0; i < _cardItems.Count; i++)
                {
                    // Position in the full row, including the recommended card; quest items report
                    // it when their card is clicked.
                    _cardItems[i].index = i;
                }

                float x = 0f;
                float y = 0f;
                var length = _cardItems.Count;
                var visibleRect = new Rect();
                for (int i = 0; i < length; i++)
                {
                    var cardItem = _cardItems[i];
                    // The enlarged card sits at the centre line; small cards zigzag, with even
                    // positions 10 px up and odd positions 20 px down.
                    y = cardItem.IsBig ? 0 : i % 2 == 0 ? -10 : 20;
                    // Example: with a container 400 high, a card 200 high at i = 1 gets y = 100 +
                    // 20 = 120. x then advances by the card width plus Gap, so widths of 200 and
                    // 300 start the cards at 0 and 250.
                    cardItem.xy = new Vector2(x, (_container.height - cardItem.size.y) / 2f + y);
                    x += cardItem.size.x + Gap;
                    if (i > 0)
                    {
                        var prevCard = _cardItems[i - 1];
                        // Line i-1 joins card i-1 to card i. Its state comes from the earlier
                        // card's status, and it starts at that card's right edge at the
                        // container's mid-height.
                        var line = GetOrCreateLineAt(i - 1, prevCard.QuestStatus);
                        line.xy = new Vector2(prevCard.xy.x + prevCard.size.x, _container.height * 0.5f );
                        // Mirrored vertically for odd i, alternating with the zigzag of the cards.
                        line.scaleY = i % 2 == 0 ? 1 : -1;
                    }

                    if (cardItem.IsBig)
                    {
                        // Saved so the scroll pane can bring the enlarged card into view; it stays
                        // an empty rect when no card is enlarged.
                        visibleRect = new Rect(cardItem.xy, cardItem.size);
                    }
                }

                // balloon-tips
                var cardItem1 = _cardItems.Find(x => x.IsBig);
                // Old avatar tips are cleared at once, so a refresh without an enlarged card
                // leaves no tip.
                Facade.SendNotificationImmediately("EVENT_CLEAR_AVATAR_TIP", null, null);
                if (cardItem1 != null)
                {
                    // Default anchor is the card's bottom-right corner in its parent's
                    // coordinates.
                    var point = cardItem1.UI.xy + cardItem1.UI.size;
                    var localPoint = cardItem1.UI.LocalToGlobal(Vector2.zero);
                    // The card's origin in root coordinates decides which half of the module it is
                    // in.
                    var globalPoint = root.GlobalToLocal(localPoint);
                    var flip = false;
                    // Cards in the right half get a flipped tip anchored at their bottom-left
                    // corner instead; either anchor is then raised 136 px.
                    if (globalPoint.x > root.width * 0.5f)
                    {
                        flip = true;
                        point = new Vector2(cardItem1.UI.x, cardItem1.UI.y + cardItem1.UI.height);
                    }

                    point.y -= 136f;
                    var tips = cardItem1.SuggestTips;
                    // When the recommended card is enlarged but no recommendation exists, the
                    // review-course tip key replaces the card's own key.
                    if (shouldSuggestRecommendLevel && levelRecommend is { existRecommend: false })
                    {
                        tips = "AvatarTip_ReviewCourse";
                    }

                    Facade.SendNotification("EVENT_ADD_AVATAR_TIP", new AvatarTip()
                    {
                        parent = cardItem1.UI.parent,
                        target = cardItem1.UI,
                        offset = point,
                        flip = flip,
                        id = 0,
                        tips = tips
                    }, null);
                }

                // Bounds are marked dirty and recomputed now, so contentWidth reflects the cards
                // just placed rather than the previous layout.
                _container.SetBoundsChangedFlag();
                _container.EnsureBoundsCorrect();
                var rootWidth = root.width;
                // Wider content fills the module minus the title's left offset on each side and
                // scrolls. Narrower content gets a container of its exact width, centred: with
                // root 1000 and content 600, x = 200.
                if (_container.scrollPane.contentWidth > rootWidth)
                {
                    _container.x = _titleObj.x;
                    _container.width = rootWidth - _titleObj.x * 2f;
                }
                else
                {
                    _container.x = (root.width - _container.scrollPane.contentWidth) * 0.5f;
                    _container.width = _container.scrollPane.contentWidth;
                }

                // Dragging is enabled only when content overflows the visible width.
                _container.scrollPane.touchEffect = _container.scrollPane.viewWidth < _container.scrollPane.contentWidth;
                // Jumps without animation to the enlarged card's rect.
                _container.scrollPane.ScrollToView(visibleRect, false, false);
                // Tracks the quest count, their ids and the enlarged quest's id. The id is 0 when
                // the recommended level is enlarged or there is no current quest.
                course.LearningProxy.TrackHomepageTaskModuleExpose(quests.Count, quests.Select(x => x.Id).ToArray(), shouldSuggestRecommendLevel ? 0 : currentQuest?.Id ?? 0);
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}RefreshExistCourseOrQuest error={e}");
            }
        }


        /// <summary>
        /// Returns the pooled item at index, made visible. A short pool is first filled with new
        /// items attached to the container up to and including index: a pool of 2 asked for index 4
        /// creates items 2, 3 and 4.
        /// </summary>
        private HomepageQuestItem GetOrCreateQuestItemAt(int index)
        {
            HomepageQuestItem item = null;
            for (int i = _questItems.Count; i <= index; i++)
            {
                item = new HomepageQuestItem();
                item.AttachTo(_container);
                _questItems.Add(item);
            }

            item = _questItems[index];
            item.visible = true;
            return item;
        }


        /// <summary>
        /// Same pooling as quest items, but new lines go in at child index 0 so they draw behind
        /// the cards.
        /// </summary>
        private GComponent GetOrCreateLineAt(int index, QuestStatus status)
        {
            GComponent line = null;
            for (int i = _lines.Count; i <= index; i++)
            {
                line = UIPackage.CreateObject("Universal", "QuestLine").asCom;
                // Half-height pivot, so the layout's scaleY mirroring flips the line about its
                // middle.
                line.pivotY = 0.5f;
                _container.AddChildAt(line, 0);
                _lines.Add(line);
            }

            line = _lines[index];
            line.visible = true;
            var controller = line.GetController("state");
            // Page 0 is for completed or expired-completed statuses, and page 1 for all others.
            controller.selectedIndex = status is QuestStatus.Completed or QuestStatus.ExpiredCompleted ? 0 : 1;
            return line;
        }
    }
}
