/*
 * Picks the find-error info subclass from config's displayMode and initializes it from baseConfig,
 * returning null for an unknown mode.
 */
using Dravilix.Morton3D.Player.Config;
using UnityEngine;

namespace Scripts.Hotfix
{
    public static class FindErrorInfoFactory
    {
        public static FindErrorMortonInfo Create(IConfig config, IConfig baseConfig)
        {
            string displayMode = config.ReadString("displayMode");
            FindErrorMortonInfo info = null;

            switch (displayMode)
            {
                case "IMAGE":
                    // Only the image type takes baseConfig in its constructor, to capture the
                    // top-level pictures array before InitConfig runs.
                    info = new FindErrorImageInfo(baseConfig);
                    break;
                case "LONG_CODE":
                    info = new FindErrorLongCodeInfo();
                    break;
                case "SHORT_CODE":
                    info = new FindErrorShortCodeInfo();
                    break;
                default:
                    UnityEngine.Debug.LogError($"FindErrorFactory: Unknown displayMode [{displayMode}]");
                    return null;
            }

            // After the switch, info is non-null, because the default case returns early.
            if (info != null)
            {
                info.InitConfig(baseConfig);
            }

            return info;
        }
    }
}
