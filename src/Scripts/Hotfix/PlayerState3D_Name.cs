/*
 * Speaks a self-introduction built from the user's nickname in AppProxy and completes once the TTS
 * agent reports the audio ended, whatever its success flag.
 */
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class PlayerState3D_Name : Player3DState
    {
        public override string Name => "HtName";
        public override void OnEnter(string[] args)
        {

            string name = "我是" + appProxy.UserInfo.nickname + "宝贝创建的虚拟人物";
            // Assigned before Speak so the end of this speech is routed to Complete.
            ttsAgent.onAudioComplete = (bool success) =>
            {
                Complete();
            };
            ttsAgent.Speak(name);
        }
    }
}
