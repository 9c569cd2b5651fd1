/*
 * Register is the single call that makes all eight hotfix block defines known to HetuExtensions. A
 * new define class in this folder is only registered by it once a line is added here.
 */
using Hetu.IDE;

namespace Scripts.Hotfix
{
    public static class PatchesExtensions
    {
        public static void Register()
        {
            HetuExtensions.RegisterExtension<KeepNDecimalPlacesDefine>();
            HetuExtensions.RegisterExtension<StopAnimationDefine>();
            HetuExtensions.RegisterExtension<SpriteClickedSenderNameDefine>();
            HetuExtensions.RegisterExtension<SetAnimationSpeedRatioDefine>();
            HetuExtensions.RegisterExtension<SetSaySkinDefine>();
            HetuExtensions.RegisterExtension<SetThinkSkinDefine>();
            HetuExtensions.RegisterExtension<ChangeADContainerTextureDefine>();
            HetuExtensions.RegisterExtension<NextADContainerTextureDefine>();
        }
    }
}
