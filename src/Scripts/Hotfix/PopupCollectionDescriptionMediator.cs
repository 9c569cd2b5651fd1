/*
 * Shows a static description popup whose text is looked up once in OnCreate from the
 * "collection_desc" localization key; clicking the close loader hides the window. Registration and
 * removal only defer to the base class.
 */
using Storage;
using Cysharp.Threading.Tasks;
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using UnityEngine;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    [View("PopupCollectionDescription.Collection", 0)]
    public class PopupCollectionDescriptionMediator : VeryMediator
    {
        private const string COLLECTION_DESC = "collection_desc";
        public override string MediatorName => "PopupCollectionDescriptionMediator";

        private GTextField mDesc;
        private GLoader mBtnClose;
        private PopupWindow window => ViewComponent as PopupWindow;

        public override void OnCreate()
        {
            // The path reaches the "desc" child inside the "desc" component.
            mDesc = window.contentPane.GetChildByPath("desc.desc").asTextField;
            mBtnClose = window.contentPane.GetChild("close").asLoader;
            mBtnClose.onClick.Add(OnCloseClick);
            // Set once at creation rather than on each registration.
            mDesc.text = I18NEx.Str(COLLECTION_DESC);
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
        }



        private void OnCloseClick()
        {
            window.Hide();
        }

        public override void OnRemove()
        {
            base.OnRemove();
        }
    }
}
