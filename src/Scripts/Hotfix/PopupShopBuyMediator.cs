/*
 * Runs a confirmation popup for buying one equip item, or the items under a whole outfit, and buys
 * the ones not yet owned. It shows each item with its own price and the combined total. OnRegister
 * fills the equips list from the id in args[0] and sizes the popup, the list renderer reads prices
 * and ownership from Player3DProxy, and OK starts BuyAsync. BuyAsync checks the local coin
 * balance, sends the purchase, refreshes the cupboard, shows a hint and tracks an analytics event.
 * It sets window.result to 1 on success or 0 otherwise, then hides the popup. OnRemove undoes the
 * per-showing list and height changes.
 */
using System.Collections.Generic;
using VeryFS.Framework.Runtime;
using Scripts.Application.Models;
using SensorsAnalyticsSDK;
using IDEGUI.Data;
using System.Linq;
using Newtonsoft.Json;
using System;
using VeryFS.Framework.Runtime.MVC;
using FairyGUI;

namespace Scripts.Hotfix
{
    [View("PopupShopBuy.3DPlayer", (int)ViewType.Popup)]
    public class PopupShopBuyMediator : VeryMediator
    {
        private List<int> equips = new List<int>();
        private GList list;
        private GButton btnOk;
        private GButton btnCancel;
        private GTextField price;
        private Controller singleCtrl;
        public override string MediatorName { get => "PopupShopBuyMediator"; }
        Player3DProxy proxy;

        /// <summary>
        /// Popup height captured once in OnCreate. OnRemove restores it after any single-item
        /// shrink.
        /// </summary>
        float defaultHeight;
        int targetEquipId;
        int totalPrice;
        private PopupWindow window { get { return ViewComponent as PopupWindow; } }
        public override void OnCreate()
        {
            proxy = Facade.RetrieveProxy("Player3DProxy") as Player3DProxy;
            list = (window.contentPane.GetChild("list") as GList);
            btnCancel = (window.contentPane.GetChild("btn_cancel") as GButton);
            btnOk = (window.contentPane.GetChild("btn_ok") as GButton);
            price = (window.contentPane.GetChild("price") as GTextField);
            singleCtrl = window.contentPane.GetController("single_item");
            btnCancel.onClick.Set(OnCancelClick);
            btnOk.onClick.Set(OnOkClick);

            defaultHeight = ViewComponent.height;
        }

        public override void OnRegister(object [] args)
        {
            base.OnRegister(args);

            list.itemRenderer = OnRenderItemEquip;

            // args[0] must be the target equip id as a boxed int.
            targetEquipId = (int)args[0];
            EquipData data = EquipData.GetData(targetEquipId);

            equips.Clear();
            // A whole outfit that is not a suit unit lists its child equips, and anything else
            // lists just the target. The assignment replaces the list object rather than filling
            // the cleared one.
            if (data.Type == ModelType.Whole && !data.IsSuitUnit)
            {
                equips = AvatarMgr.Instance.PlayerModel.GetChildEquips(targetEquipId);
            }
            else
            {
                equips.Add(targetEquipId);
            }

            // Controller index 0 is the multi-item layout and 1 is the single-item layout. The
            // single-item layout also takes 70 off the height.
            singleCtrl.selectedIndex = equips.Count > 1 ? 0 : 1;
            list.numItems = equips.Count;
            list.ResizeToFit();
            if(singleCtrl.selectedIndex == 1)
            {
                ViewComponent.height -= 70;
            }

            totalPrice = 0;
            // Whole outfits are priced through GetCombinePrice. Other items use their shop entry,
            // which must exist in shopDic.
            totalPrice = data.Type == ModelType.Whole ? proxy.GetCombinePrice(targetEquipId) : proxy.shopDic[targetEquipId].price;
            price.text = totalPrice.ToString();
        }

        public override void OnRemove()
        {
            base.OnRemove();
            list.itemRenderer = null;
            list.numItems = 3;
            list.ResizeToFit();

            ViewComponent.height = defaultHeight;
        }

        private void OnRenderItemEquip(int index, GObject obj)
        {
            GTextField tfName = obj.asCom.GetChild("name").asTextField;
            GLoader icon = obj.asCom.GetChild("icon").asLoader;
            GTextField price = obj.asCom.GetChild("price").asTextField;
            GGraph line = obj.asCom.GetChild("line").asGraph;
            Controller has = obj.asCom.GetController("has");
            Controller quality = obj.asCom.GetController("quality");
            // Index 1 of has marks an item already in the cupboard. BuyAsync leaves such items out
            // of the request.
            has.selectedIndex = proxy.CupboardEquipList.Contains(equips[index]) ? 1 : 0;
            line.visible = equips.Count > 1;

            EquipData data = EquipData.GetData(equips[index]);

            // A whole item shows the target's combined price, and any other item shows its own
            // shop price.
            int totalPrice = data.Type == ModelType.Whole ? proxy.GetCombinePrice(targetEquipId) : proxy.shopDic[data.ID].price;
            price.text = totalPrice.ToString();
            // Quality values start at 1 while controller indices start at 0, so quality 1 shows
            // index 0.
            quality.selectedIndex = data.Quality - 1;
            tfName.text = data.Name;

            // The part of Res before the first underscore names the folder. For example, Res
            // "girl_hat01" loads texture/player3d/girl/girl_hat01.png.
            string[] tmps = data.Res.Split('_');
            string bodyTypeName = tmps[0];
            icon.url = "texture/player3d/" + bodyTypeName + "/" + data.Res + ".png";
        }

        private async void BuyAsync()
        {
            EquipData targetEquipRef = EquipData.GetData(targetEquipId);
            // The check uses the local coin balance before any request is sent. When coins are
            // short, the event is tracked with buy_successful set to No, the popup closes with
            // result 0, and a message box follows.
            if (DataUser.GlobalTotalCoin < totalPrice)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic["clothing_id"] = proxy.shopDic[targetEquipId].productId;
                dic["suit_id"] = targetEquipId;
                dic["suit_unlock"] = "No";
                dic["buy_successful"] = "No";
                dic["combine"] = targetEquipRef.IsSuitUnit;
                proxy.Track("mall_decide_to_buy_click", dic);

                window.result = 0;
                window.Hide();
                await UIUtil.MsgBox("MsgBoxStyle4.Common", string.Empty, "你的金币不够啦~\n多多赚取金币吧");
            }
            else
            {
                // A suit unit buys all children of the target, replacing the list that OnRegister
                // built.
                if (targetEquipRef.IsSuitUnit)
                {
                    equips.Clear();
                    equips = AvatarMgr.Instance.PlayerModel.GetChildEquips(targetEquipId);
                }

                // Owned items are skipped, so the request carries only the missing ones.
                List<int> toBuyEquips = new List<int>();
                foreach (int equipId in equips)
                {
                    if (!proxy.CupboardEquipList.Contains(equipId))
                    {
                        toBuyEquips.Add(equipId);
                    }
                }
                var ret = await proxy.RequestBuyEquip(toBuyEquips);
                var success = ret == 0;
                // The cupboard is reloaded under a modal wait whatever the result, so the unlock
                // check below sees the new ownership.
                TriggerWaitingLoaing(true);
                await proxy.GetCupboardList();
                TriggerWaitingLoaing(false);
                if (ret == 0)
                {
                    // The local coin balance drops by the displayed total, not by a value returned
                    // from the request.
                    DataUser.GlobalTotalCoin -= totalPrice;
                    window.result = 1;
                    Facade.SendNotification("EVENT_ON_EQUIP_BUY_SUCCESS");
                    Facade.ShowHint("购买成功");
                }
                else if (ret == 12980)
                {
                    window.result = 0;
                    Facade.ShowHint("金币不足");
                }
                else
                {
                    window.result = 0;
                    Facade.ShowHint("网络异常，请稍后重试");
                }

                var unlockSuit = "No";
                EquipData equipRef = EquipData.GetData(targetEquipId);
                if (success)
                {
                    // A whole target is its own suit. Otherwise its ParentId is checked, and 0
                    // means there is no suit.
                    var parentEquipId = equipRef.Type == ModelType.Whole ? targetEquipId : equipRef.ParentId;
                    if (parentEquipId != 0 && proxy.IsCombineInCupboard(parentEquipId))
                    {
                        unlockSuit = "Yes";
                    }
                }
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic["clothing_id"] = proxy.shopDic[targetEquipId].productId;
                dic["suit_id"] = targetEquipId;
                dic["buy_successful"] = success ? "Yes" : "No";
                dic["suit_unlock"] = unlockSuit;
                dic["combine"] = targetEquipRef.IsSuitUnit;
                proxy.Track("mall_decide_to_buy_click", dic);
                window.Hide();
            }
        }

        private void OnOkClick(EventContext context)
        {
            // BuyAsync is async void, so the click returns at once and the popup closes from
            // inside BuyAsync.
            BuyAsync();
        }

        private void OnCancelClick(EventContext context)
        {
            window.result = 0;
            window.Hide();
        }

        private void TriggerWaitingLoaing(bool trigger)
        {
            if (trigger)
                UIModule.ShowModalWait();
            else
            {
                UIModule.CloseModalWait();
            }
        }
    }
}
