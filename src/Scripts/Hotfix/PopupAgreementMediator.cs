/*
 * Shows a popup listing the secondary protocol entries of one multi-body info record taken from
 * AppProxy, and opens the chosen entry's URL. OnRegister reads an optional JsonData argument for a
 * multiBodyId and a title, then picks the record. InitListPanel feeds the record's secondProtocols
 * to the FairyGUI list, whose renderer attaches a click handler to each row. A row click opens the
 * URL in the system browser or in a PopupWebView.Common window, depending on AppModule.ISEEBBK.
 */
using System.Collections.Generic;
using FairyGUI;

using LitJson;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupAgreement.Main", (int)ViewType.Popup)]
    public class PopupAgreementMediator : VeryMediator
    {
        public override string MediatorName { get { return "PopupAgreementMediator"; } }

        private GComponent _mainView;

        private AppProxy mProxy;

        private MultiBodyInfo _info;
        private GList uiAgreementList;
        private GTextField uiTitle;
        /// <summary>
        /// A value of 0 or less means no specific record was requested.
        /// </summary>
        private int _multiBodyId = 0;

        private GButton btn_back;
        private List<protocolInfo> tempList;
        public override void OnCreate()
        {
            var popupWindow = this.ViewComponent as PopupWindow;
            if (popupWindow != null)
            {
                popupWindow.onShowAnimation = (PopupWindow win) =>
                {
                };
            }
            this.ViewComponent.MakeFullScreen();

            this._mainView = this.ViewComponent.GetChildAt(0).asCom;
            this._mainView.GetChildByPath("frame.btn_close").onClick.Add(() =>
            {
                Hide();
            }
            );

            mProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            uiAgreementList = _mainView.GetChild("AgreementList").asList;
            uiTitle = _mainView.GetChildByPath("frame.title").asTextField;
            btn_back = _mainView.GetChild("btn_back").asButton;
            btn_back.onClick.Set(() => { Hide(); });
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);

            // Reset on each registration so an id from a previous showing is not reused.
            _multiBodyId = 0;
            if (args != null && args.Length > 0) {
                JsonData data = args[0] as JsonData;
                if (data != null) {
                    if (data.ContainsKey("multiBodyId"))
                    {
                        // TryParse leaves 0 on failure, so an unparsable id falls back to the
                        // first record, the same as a missing one.
                        int.TryParse(data["multiBodyId"].ToString(), out _multiBodyId);
                    }
                    if (data.ContainsKey("title"))
                    {
                        uiTitle.text = data["title"].ToString();
                    }
                }
            }

            // With no id, the first record from the proxy list is used. With a null or empty list,
            // _info is not assigned here.
            if (_multiBodyId <= 0)
            {
                var list = mProxy.GetMultiBodyInfoList();
                if (list != null && list.Count > 0) {
                    _info = list[0];
                }
            }
            else {
                // If this lookup gives null, InitListPanel hides the list.
                _info = mProxy.GetMultiBodyInfo(_multiBodyId);
            }
            InitListPanel();
        }

        void InitListPanel() {
            if (_info == null) {
                uiAgreementList.visible = false;
                return;
            }
            // tempList keeps a reference to the record's list for the renderer. itemRenderer is
            // set before numItems because assigning numItems renders the rows.
            tempList = _info.secondProtocols;
            uiAgreementList.visible = true;
            uiAgreementList.itemRenderer = RenderUnitListItem;
            uiAgreementList.numItems = tempList.Count;
        }
        void RenderUnitListItem(int index, GObject item) {
            protocolInfo protocol = tempList[index];

            item.asCom.GetChildByPath("title").asTextField.text = protocol.SecondProtocolName;

            // Set replaces any handler left from an earlier render of this recycled row, so a
            // click opens only this row's protocol.
            item.onClick.Set((context) => {
                JsonData data = new JsonData();
                data["title"] = protocol.SecondProtocolName;
                data["url"] = protocol.SecondProtocolUrl;
                // The url is read back from the JsonData just built, and the same object is passed
                // as the web view's argument.
                if (AppModule.ISEEBBK)
                {
                    UnityEngine.Application.OpenURL(data["url"].ToString());
                }
                else {
                    Facade.ShowWindowAsync("PopupWebView.Common", new object[] { data });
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

        private async FSTask Hide()
        {
            (ViewComponent as PopupWindow).Hide();
        }
    }
}
