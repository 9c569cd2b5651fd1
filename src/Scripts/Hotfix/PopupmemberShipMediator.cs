/*
 * Lists the member agreements from AppProxy in a full-screen popup. OnCreate builds a flat row
 * list once, with each agreement's title row followed by a row for each of its second protocols,
 * and hands it to a virtual list whose renderer fills rows on demand. Clicking a non-title row
 * opens its URL in the system browser when ISEEBBK is set, otherwise in the web view popup; the
 * back and close buttons hide the popup, and close also sends CLOSESETTINGS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;


namespace Scripts.Hotfix
{
    [View("PopupmemberShipView.Main", 0)]
    public class PopupmemberShipMediator : VeryMediator
    {
        public override string MediatorName => "PopupmemberShipMediator";
        private GComponent _mainView;
        private AppProxy mProxy;
        GList uiAgreementList;
        private int _multiBodyId;
        private GButton btn_back;
        public override void OnCreate()
        {
            var popupWin = ViewComponent as PopupWindow;
            if (popupWin != null)
            {
                popupWin.onShowAnimation = (win) =>
                {
                };
            }
            ViewComponent.MakeFullScreen();
            _mainView = ViewComponent.GetChildAt(0).asCom;
            _mainView.GetChildByPath("frame.btn_close").onClick.Add(() =>
            {
                Hide();
                Facade.SendNotification(UINotificationPanelMediator.CLOSESETTINGS);
            });
            // The proxy must be fetched before InitListPanel, which reads the agreement data from
            // it.
            mProxy = Facade.RetrieveProxy(AppProxy.NAME) as AppProxy;

            uiAgreementList = _mainView.GetChild("AgreementList").asList;

            InitListPanel();
            btn_back = _mainView.GetChild("btn_back").asButton;
            btn_back.onClick.Set(() =>
            {
                Hide();
            });
        }
     
        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
        }

        /// <summary>
        /// Row data shared between InitListPanel and the renderer; index i of the list maps to row
        /// i.
        /// </summary>
        List<MemberData> tempList;
        void InitListPanel()
        {
            Debug.Log("InitListPanel");
            tempList = new List<MemberData>();
            // E.g. two agreements, A with two second protocols and B with one, give five rows: A,
            // A1, A2, B, B1, in the dictionary's enumeration order.
            var data = mProxy.GetmultiBodyDic();
            var dictionaryEnumerator = data.GetEnumerator();
            while (dictionaryEnumerator.MoveNext())
            {
                var item = dictionaryEnumerator.Current.Value;
                //存储标题
                var td = new MemberData();
                td.ProtocolName = item.protocolName;
                td.multiBodyId = item.multiBodyId;
                tempList.Add(td);
                //存储内容
                var lists = item.secondProtocols;
                for (int i = 0; i < lists.Count; i++)
                {
                    var member = new MemberData();
                    // Content rows carry their agreement's id but no ProtocolName.
                    member.multiBodyId = item.multiBodyId;
                    var itemm = lists[i];
                    member.SecondProtocolName = itemm.SecondProtocolName;
                    member.SecondProtocolUrl = itemm.SecondProtocolUrl;
                    tempList.Add(member);

                }
            }
            dictionaryEnumerator.Dispose();
            Debug.Log("tempList.Count" + tempList.Count);

            if (tempList != null && tempList.Count > 0)
            { 
                uiAgreementList.visible = true;

                uiAgreementList.itemRenderer = RenderUnitListItem;
                // Setting numItems after itemRenderer makes the list render its rows through
                // RenderUnitListItem.
                uiAgreementList.numItems = tempList.Count;
            }
            else
            {
                // With no agreements the list is hidden rather than shown empty.
                uiAgreementList.visible = false;
            

            }
        }
        private void RenderUnitListItem(int index, GObject item)
        {
            var data = tempList[index];
            Debug.Log("data.IsTitle :" +data.IsTitle);
           var  SecondProtocolName = item.asCom.GetChildByPath("title").asTextField;
            // Starts with the second protocol name; title rows overwrite it with ProtocolName
            // below.
            SecondProtocolName.text = data.SecondProtocolName;
            if (data.IsTitle)
            {
                SecondProtocolName.text = data.ProtocolName;
                item.asCom.GetChild("n3").visible = false;
                // Child n4 is hidden only on the first row.
                item.asCom.GetChild("n4").visible = index == 0 ? false : true;
            }
            else
            {
                // Set replaces the handler of a reused item, so a click opens only this row's URL.
                item.onClick.Set((context) =>
                {
                    LitJson.JsonData requestdata = new LitJson.JsonData();
                    requestdata["title"] = data.SecondProtocolName;
                    requestdata["url"] = data.SecondProtocolUrl;
                    if (VeryFS.Framework.App.AppModule.ISEEBBK)
                    {
                        UnityEngine.Application.OpenURL(requestdata["url"].ToString());

                    }
                    else
                    {
                        Facade.ShowWindowAsync("PopupWebView.Common", requestdata, true);

                    }

                    });
            }

        }

        protected virtual void OnClickUnitItem(int unitId)
        {

        }
     

        public override void OnRemove()
        {
            base.OnRemove();
        }
        private async FSTask Hide()
        {
            (ViewComponent as PopupWindow).Hide();

        }

    }
}
