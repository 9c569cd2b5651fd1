/*
 * Builds the compact card used in the quest row and fills it either from a quest or from the
 * recommended level. Each fill sets the title, icon, coin label and a page of the status
 * controller. Any click on the card raises both OnCardClicked, from the base, and OnGoto.
 */
using FairyGUI;

namespace Scripts.Hotfix
{
    internal class HomepageSmallCardItem : HomepageCardItem
    {
        GTextField _coinText;
        GTextField _fallbackCoinText;
        GTextField _completeText;
        Controller _statusCtrl;

        public HomepageSmallCardItem() : base(
            UIPackage.CreateObject("Universal", nameof(HomepageSmallCardItem)).asCom)
        {
            _coinText = _root.GetChild("coin").asTextField;
            _fallbackCoinText = _root.GetChild("fallback").asTextField;
            _completeText = _root.GetChild("completeText").asTextField;
            _statusCtrl = _root.GetController("status");
            // The whole card acts as the goto button, in addition to the base's card-click
            // callback.
            _root.onClick.Add(OnClickGoto);
        }

        public void FromQuest(Quest quest)
        {
            _root.text = quest.TypeName;
            _root.icon = quest.Icon;
            _coinText.visible = true;
            _coinText.text = $"+{quest.RewardCoins}";
            // Quests always show their reward coins, so the fallback label is hidden.
            _fallbackCoinText.visible = false;
            switch (quest.Status)
            {
                case QuestStatus.Completed:
                case QuestStatus.ExpiredCompleted:
                    _statusCtrl.selectedPage = "completed";
                    // Completed and expired-completed share one page; its text shows the coins
                    // earned when above zero, otherwise a plain completed label.
                    _completeText.text = quest.RewardedCoins > 0 ? $"已获得{quest.RewardedCoins}金币" : "已完成";
                    break;
                case QuestStatus.ExpiredIncomplete:
                    _statusCtrl.selectedPage = "expiredIncomplete";
                    break;
                case QuestStatus.UnlockedInProgress:
                case QuestStatus.UnlockedIncomplete:
                    _statusCtrl.selectedPage = "unlockedIncomplete";
                    break;
                default:
                    // Locked and any status not listed fall back to the locked page.
                    _statusCtrl.selectedPage = "locked";
                    break;
            }
        }


        public void FromRecommendLevel(HomepageRecommend recommend)
        {
            var unitInfo = recommend.unitData.unitInfo;
            var unitUser = recommend.unitData.unitUser;
            _root.text = "今日课程";
            if (!string.IsNullOrEmpty(unitInfo.avatar))
            {
                // Remote avatars are requested at 360×264 through WebAPI with the suffix appended;
                // without an avatar, live units use the live default image and others the standard
                // default.
                _root.icon = WebAPI.AddHttpPrefixWithResize(unitInfo.avatar, 360, 264) + "_mistake";
            }
            else
            {
                _root.icon = unitInfo.isLive
                    ? "ui://Universal/defaultLiveAvatar"
                    : "ui://Universal/default avatar";
            }

            var coins = recommend.unitData.unitInfo.itemCount.maxPathCoins;
            // With no path coins, the fallback label replaces the coin count.
            _fallbackCoinText.visible = coins <= 0;
            _coinText.visible = coins > 0;
            _coinText.text = $"+{coins}";
            // Locked takes precedence over finished, and an unlocked unfinished unit shows the
            // unlocked-incomplete page whether or not it was attended.
            if (unitUser.locked)
            {
                _statusCtrl.selectedPage = "locked";
            }
            else if (recommend.unitData.IsFinished)
            {
                _statusCtrl.selectedPage = "completed";
            }
            else
            {
                _statusCtrl.selectedPage = "unlockedIncomplete";
            }
        }
    }
}
