/*
 * Shows the live coin count from the give-gift live data as the text of this component, which is
 * itself used as the label. The count is read once on enter and again on each Refresh call.
 */
using Common;
using FairyGUI;

namespace Scripts.Hotfix
{
    public class CoinItem : UIBase
    {
        private GLabel coinLabel;

        public override void OnCreate(GComponent component)
        {
            base.OnCreate(component);
            coinLabel = Component.asLabel;
        }

        public override void OnEnter(params object[] Datas)
        {
            base.OnEnter(Datas);
            Refresh();
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override void Refresh(params object[] Datas)
        {
            base.Refresh(Datas);
            LiveDataGiveGift bonusData = LivePlayerManager.Instance.GetLiveData<LiveDataGiveGift>(MsgType.Give_gift, true);
            // Nothing is cached; each refresh reads LiveCoin again from the live data.
            coinLabel.text = (bonusData.LiveCoin).ToString();
        }
    }
}
