/*
 * Scratch free-creation view controller. On registration it fills the title input from the entered
 * work, checking another user's work first and then the user's own. If neither is set, it builds a
 * default title from the child's nickname, then sends an auto-run notification. Saving sends a
 * tracking event carrying the subject id and then starts a draft upload. When a test listener
 * exists in the scene, it also hooks that listener's code getter.
 */
using System;
using FairyGUI;
using LitJson;
using Scripts.Application;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class ScratchFreeCreationlViewController : ScratchViewController
    {
        private FreeCreationProxy _freeCreationProxy;
        public ScratchFreeCreationlViewController(GComponent view, VeryMediator mediator) : base(view, mediator)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
        }
        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            _freeCreationProxy = Facade.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
            if (_freeCreationProxy.CurEnterOtherFreeCreation != null)
            {
                this.inputTitle.text = _freeCreationProxy.CurEnterOtherFreeCreation.Name;
                this.inputTitle.editable = true;
            }
            else if (_freeCreationProxy.CurEnterMineFreeCreation != null)
            {
                this.inputTitle.text = _freeCreationProxy.CurEnterMineFreeCreation.Name;
                this.inputTitle.editable = true;
            }
            else
            {
                string nickName = _appProxy.UserInfo?.childNickname;
                // With no nickname the fixed default title is used; otherwise the nickname is
                // prefixed, so a nickname X gives "X的作品".
                this.inputTitle.text = string.IsNullOrEmpty(nickName) ? "小创客的作品" : $"{nickName}的作品";
                this.inputTitle.editable = true;              
            }

            _xiaobu?.Init();
            //自动运行一次用于初始化
            Facade.SendNotification("EVT_AUTO_RUN_SCRATCH");
        }

        public override void OnRemove()
        {
            base.OnRemove();
        }

        protected override async FSTask SaveAsync(bool showWait = true, string eventTypeStr = null, bool showSaveSuccess = true, string fileName = "")
        {
            JsonData evData = new JsonData();
            var subjectId = _freeCreationProxy.CreationTypeToSubjectId(_freeCreationProxy.CurFreeCreationType);
            evData["subjectId"] = subjectId;
            _appProxy.TrackSensorsEvent("u3d_creatSys_ide_save_click", evData);
            // The upload call is not awaited, so SaveAsync returns before the draft upload
            // finishes.
            FreeCreationUpLoadAsync("DRAFT", true);
        }
        protected override void InitAirTestDelegate()
        {
            // Without a test listener in the scene, nothing is hooked.
            var pc = UnityEngine.Object.FindObjectOfType<PocoCustomListener>();
            if(pc == null) return;
            pc.GetCodeDelegate = GetVertualCurCode;
        }

        private async FSTask<string> GetVertualCurCode()
        {
            // The code handed to the test listener comes from the static hardware Python data.
            return ScratchIDEProxy.GetHardwarePythonData();
        }
    }
}
