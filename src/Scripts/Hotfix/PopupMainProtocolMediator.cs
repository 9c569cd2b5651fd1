/*
 * Shows a full-screen list of agreements. OnCreate finds the list and title widgets, fills the
 * membership list from AppProxy.GetMultiBodyInfoList (hidden when that is null or empty) and wires
 * the close and back buttons. OnRegister sets the title from an optional JsonData argument and
 * refreshes the membership count. Tapping an item opens its URL, in the system browser when
 * AppModule.ISEEBBK is set and otherwise in PopupWebView.Common. Membership entries with a
 * positive multiBodyId instead open PopupAgreement.Main for that id.
 */
using FairyGUI;
using LitJson;
using System.Collections.Generic;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupMainProtocol.Main")]
    public class PopupMainProtocolMediator : VeryMediator
    {
        GComponent _mainView;
        AppProxy mProxy;
        GList uiMembership;
        GTextField uiTitle;
        GList uiCommProtocolList;
        /// <summary>
        /// Created empty in OnCreate and read by RenderUnitListItem by index.
        /// </summary>
        List<protocolInfo> commProtocolList;
        /// <summary>
        /// Captured once in OnCreate; OnRegister only re-applies the count of this same list.
        /// </summary>
        List<MultiBodyInfo> tempMultiBodyInfoList;
        GButton btn_back;

        public override string MediatorName => "PopupMainProtocolMediator";

        public override void OnCreate()
        {
            var win = this.ViewComponent as PopupWindow;
            if (win != null)
            {
                win.onShowAnimation = (PopupWindow pop) =>
                {
                };
            }
            (ViewComponent as GObject).MakeFullScreen();
            _mainView = ViewComponent.GetChildAt(0).asCom;
            _mainView.GetChildByPath("frame.btn_close").onClick.Add(() =>
            {
                Hide();
                // The close button also sends CLOSESETTINGS; the back button only hides.
                this.Facade.SendNotification("CLOSESETTINGS");
            });
            mProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            uiCommProtocolList = _mainView.GetChild("CommAgreementList").asList;
            uiMembership = _mainView.GetChild("MembershipList").asList;
            uiTitle = _mainView.GetChildByPath("frame.title").asTextField;
            commProtocolList = new List<protocolInfo>();
            uiCommProtocolList.itemRenderer = RenderUnitListItem;
            // Setting numItems makes the GList call itemRenderer for each index, so the renderer
            // is assigned first.
            uiCommProtocolList.numItems = commProtocolList.Count;

            tempMultiBodyInfoList = mProxy.GetMultiBodyInfoList();
            if (tempMultiBodyInfoList != null && tempMultiBodyInfoList.Count > 0)
            {
                uiMembership.visible = true;
                uiMembership.itemRenderer = RenderUnitListItemMember;
                uiMembership.numItems = tempMultiBodyInfoList.Count;
            }
            else
            {
                uiMembership.visible = false;
            }
            btn_back = _mainView.GetChild("btn_back").asButton;
            btn_back.onClick.Set(() => 
            {
                Hide();
            });
        }

        /// <summary>
        /// Shows the entry's protocolName and sets its tap action. onClick.Set replaces the
        /// previous handler, so a reused list item keeps only the action for its current entry.
        /// </summary>
        private void RenderUnitListItemMember(int index, GObject item)
        {
            var info = tempMultiBodyInfoList[index];
            var text = item.asCom.GetChildByPath("title").asTextField;
            text.text = info.protocolName;

            var subId = info.multiBodyId;
            item.onClick.Set((EventContext context) =>
            {
                // Entries with multiBodyId 0 or below are plain links; positive ids open the
                // agreement popup for that id.
                if (subId <= 0)
                {
                    // The title and URL travel together as a single JsonData argument to the web
                    // view popup.
                    JsonData body = new JsonData();
                    body["title"] = info.protocolName;
                    body["url"] = info.protocolurl;
                    if (AppModule.ISEEBBK)
                    {
                        UnityEngine.Application.OpenURL(body["url"].ToString());
                    }
                    else
                    {
                        Facade.ShowWindowAsync("PopupWebView.Common", new object[] { body });
                    }
                }
                else
                {
                    // 服务协议
                    Facade.ShowWindowAsync("PopupAgreement.Main", new object[] { new JsonData() { ["multiBodyId"] = subId, ["title"] = I18NEx.Str("TitileMemberProtocol").Value } });
                }
            });
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);

            // The title changes only when the first argument is JsonData containing "title";
            // otherwise the previous text stays.
            if (args != null && args.Length >= 1)
            {
                var data = args[0] as JsonData;
                if (data != null)
                {
                    if (data.ContainsKey("title"))
                    {
                        uiTitle.text = data["title"].ToString();
                    }
                }
            }
            if (tempMultiBodyInfoList != null)
            {
                // Re-setting the count runs the item renderer again each time the popup is
                // registered.
                uiMembership.numItems = tempMultiBodyInfoList.Count;
            }
        }

        private void RenderUnitListItem(int index, GObject item)
        {
            var protocol = commProtocolList[index];

            var titleCom = item.asCom.GetChildByPath("title").asTextField;
            titleCom.text = protocol.SecondProtocolName;

            item.onClick.Set((EventContext context) =>
            {
                // Built at tap time from the protocol captured for this index.
                JsonData body = new JsonData();
                body["title"] = protocol.SecondProtocolName;
                body["url"] = protocol.SecondProtocolUrl;
                if (AppModule.ISEEBBK)
                {
                    UnityEngine.Application.OpenURL(body["url"].ToString());
                }
                else
                {
                    Facade.ShowWindowAsync("PopupWebView.Common", new object[] { body });
                }
            });
        }

        protected virtual void OnClickUnitItem(int unitId)
        {
        }

        public override void OnRemove()
        {
            base.OnRemove();
        }

        /// <summary>
        /// Callers do not await it; its body only hides the window.
        /// </summary>
        async FSTask Hide()
        {
            (ViewComponent as PopupWindow).Hide();
        }
    }
}
