/*
 * Builds the enlarged quest card from the Universal package and fills it from a Quest. The reward
 * coins go on the goto button, along with the description, title and icon. The button's state
 * controller marks expired, incomplete quests.
 */
using FairyGUI;

namespace Scripts.Hotfix
{
    internal class HomepageBigCardItem : HomepageCardItem
    {
        GTextField _coinText;
        GTextField _descText;
        GButton _btnGoto;
        Controller _stateCtrl;

        public HomepageBigCardItem() : base(UIPackage.CreateObject("Universal", "HomepageBigCardItem").asCom)
        {
            _descText = _root.GetChild("desc").asTextField;
            _btnGoto = _root.GetChild("btnGoto").asButton;
            _coinText = _btnGoto.GetChild("cnt").asTextField;
            _btnGoto.onClick.Add(OnClickGoto);
            _stateCtrl = _btnGoto.GetController("state");
        }

        public void FromQuest(Quest quest)
        {
            _coinText.text = $"+{quest.RewardCoins}";
            _descText.text = quest.Description;
            _root.text = quest.Title;
            _root.icon = quest.Icon;
            // Page 2 is used only for ExpiredIncomplete, and every other status resets to page 0,
            // so a reused card does not keep the expired look.
            _stateCtrl.selectedIndex = quest.Status == QuestStatus.ExpiredIncomplete ? 2 : 0;
        }
    }
}
