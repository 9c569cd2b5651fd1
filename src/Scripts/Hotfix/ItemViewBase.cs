/*
 * Base class for one message bubble. It keeps the message and its view, and shows the view at half
 * opacity except while the pointer is over it. Subclasses override Render and Dispose. OnClick
 * reports an unread message as read through AppProxy and clears the isNew badge.
 */
using VeryFS.Framework.Runtime.MVC;
using FairyGUI;
using VeryFS.Utilities;
using UnityEngine;

namespace Scripts.Hotfix {
    public class ItemViewBase {
        public IMMessage Msg { get => this._msg; }

        protected GComponent _viewCom;
        protected IMMessage _msg;
        protected Controller _loadCtl;
        protected Controller _isNewCtl;
        protected AppProxy _appProxy;
        protected bool _disposed;

        public ItemViewBase(GComponent view, IMMessage msg) {
            this._viewCom = view;
            this._msg = msg;
            _appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
            _loadCtl = _viewCom.GetController("downloadState");
            _isNewCtl = _viewCom.GetController("isNew");
            _disposed = false;

            _viewCom.alpha = 0.5f;
            // Set replaces any earlier roll handlers, so reusing a pooled component does not stack
            // them.
            _viewCom.onRollOver.Set(() => {
                _viewCom.alpha = 1f;
            });
            _viewCom.onRollOut.Set(() => {
                _viewCom.alpha = 0.5f;
            });
        }

        public void SetIsNew(bool isNew) {
            this._isNewCtl.SetSelectedPage(isNew ? "true" : "false");
        }

        public virtual void Render() {
        }

        public virtual void Dispose() {
            _disposed = true;
        }

        protected void OnClick() {
            // Only messages with readStatus 0 are reported as read; the badge is cleared either
            // way.
            if (this._msg.readStatus == 0) {
                this._appProxy.SetMsgReadStatus(new string[] { this._msg.msgId }, null, null, MsgReadStatus.READED);
            }
            SetIsNew(false);
        }
    }
}
