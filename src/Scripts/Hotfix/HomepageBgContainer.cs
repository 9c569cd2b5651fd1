/*
 * Assigns the homepage course background texture to a given component once at construction,
 * choosing a lighter image path when the device reports low memory and the full image otherwise.
 */
using FairyGUI;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 首页背景图（低性能适配）
    /// </summary>
    class HomepageBgContainer
    {
        private GComponent _root;
        public HomepageBgContainer(GComponent component)
        {
            _root = component;
            if (DeviceInfo.LowMemoryDevice)
            {
                _root.icon = "texture/background/homepage_course_bg_low.png";
            }
            else
            {
                _root.icon = "texture/background/homepage_course_bg.png";
            }
        }
    }
}
