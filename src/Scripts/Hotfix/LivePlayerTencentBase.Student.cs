/*
 * Receives the effect SDK's license-check result and passes the error code and message unchanged
 * to the owning player's OnLicenseCheckFinish, which then advances or resets the sticker-effect
 * state.
 */
using VeryFS.Framework.Runtime.MVC;
using FairyGUI;
using LitJson;
using trtc;
using UnityEngine;
using Agora.Rtc;
using TencentEffectSDK;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public partial class LivePlayerTencentBase : ILivePlayer, ITRTCCloudCallback
    {
        public class TencentLicenseCheckListenerImpStudent : LicenseCheckListener
        {
            private LivePlayerTencentBase m_player;

            public TencentLicenseCheckListenerImpStudent(LivePlayerTencentBase _player)
            {
                m_player = _player;
            }

            public void onLicenseCheckFinish(int errorCode, string msg)
            {
                m_player.OnLicenseCheckFinish(errorCode, msg);
            }    
        }
    }
}
