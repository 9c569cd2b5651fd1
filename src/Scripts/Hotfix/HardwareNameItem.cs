/*
 * Wraps one hardware row component so callers can set its name, icon, power level, last-download
 * time and display states through setters. The constructor resolves every child and controller
 * once, and each setter then writes straight to the cached object.
 */
using FairyGUI;
namespace Scripts.Hotfix
{
    internal class HardwareNameItem
    {
        private GComponent root;
        private GComponent mIcon;
        private GLoader mIconLoader;
        private GTextField mName;
        private GComponent mPower;

        private GComponent mLastTimeItem;
        private GTextField mLastDownTime;

        private Controller stateController;
        private Controller powerController;
        private Controller iconStateController;
        /// <summary>
        /// Init runs inside the constructor, so the component must already contain the named
        /// children and controllers before any setter is called.
        /// </summary>
        public HardwareNameItem(GComponent c)
        {
            this.root = c;
            Init();
        }

        private void Init()
        {
            mIcon = root.GetChild("icon").asCom;
            mLastTimeItem = root.GetChild("lastTimeItem").asCom;
            mPower = root.GetChild("power").asCom;
            mName = root.GetChild("name").asTextField;
            // The loader and the time field sit inside nested components, so they are looked up
            // only after their parents are resolved.
            mIconLoader = mIcon.GetChild("icon").asLoader;
            mLastDownTime = mLastTimeItem.GetChild("time").asTextField;

            stateController = root.GetController("state");
            powerController = mPower.GetController("level");
            iconStateController = mIcon.GetController("state");
        }

        public void SetName(string s)
        {
            mName.text = s;
        }

        public void SetIcon(string c)
        {
            mIconLoader.url = c;
        }

        public void SetState(int i)
        {
            stateController.selectedIndex = i;
        }

        public void SetIconState(int i)
        {
            iconStateController.selectedIndex = i;
        }

        public void SetLastDownCodeTime(string c)
        {
            mLastDownTime.text = c;
        }

        public void SetPowerLevel(int i)
        {
            powerController.selectedIndex = i;
        }
    }
}
