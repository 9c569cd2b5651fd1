/*
 * Wraps a status component whose children are found by name in Init. Each button click is
 * forwarded to a callback field that callers fill later through the Set...Click methods. A click
 * that arrives before its callback is set does nothing, because of the null-conditional invoke.
 * Name, icon, state, download time and power level go straight to a HardwareNameItem built over
 * the "nameItem" child. That item must exist before those setters run, so the constructor calls
 * Init at once.
 */
using System;
using FairyGUI;

namespace Scripts.Hotfix
{
    internal class ConnectStatusPanel
    {
        GComponent root;
        
        GButton mHubIcon;
        
        GComponent mNameItemCom;
        
        GButton mTryBtn;
        
        GButton mFaceInputBtn;
        
        Controller hubStateController;

        

        bool hubConnected = false;

        public GButton FaceInputBtn => mFaceInputBtn;

        bool showHubIcon;

        Action onTryClick;
        Action onFaceInputClick;
        Action onHubClick;



        public ConnectStatusPanel(GComponent c)
        {
            root = c;
            Init();
        }
        
        void Init()
        {
            mTryBtn = root.GetChild("tryBtn").asButton;
            mFaceInputBtn = root.GetChild("btnFaceInput").asButton;
            mNameItemCom = root.GetChild("nameItem").asCom;
            mHubIcon = root.GetChild("hubIcon").asButton;
            // Set replaces any earlier handler on the button, so running Init again would not
            // stack duplicate listeners.
            mHubIcon.onClick.Set(() =>
            {
                onHubClick?.Invoke();
            });

            hubStateController = mHubIcon.GetController("state");
            mNameItem = new HardwareNameItem(mNameItemCom);
            
            mTryBtn.onClick.Set(() =>
            {
                onTryClick?.Invoke();
            });
            mFaceInputBtn.onClick.Set(() =>
            {
                onFaceInputClick?.Invoke();
            });
        }
        

        /// <summary>
        /// Page 1 of the hub icon's "state" controller is selected when v is true, page 0 when
        /// false.
        /// </summary>
        public void SetHubConnected(bool v)
        {
            hubConnected = v;
            hubStateController.selectedIndex = hubConnected?1:0;
        }

        public void SetHubIconVisible(bool b)
        {
            showHubIcon = b;
            mHubIcon.visible = showHubIcon;
            // Showing the icon also selects page 1 and hiding it selects page 0, so through this
            // method visibility and hub state always move together.
            SetHubConnected(b);
        }
        
        public void SetTryBtnVisible(bool b)
        {
            mTryBtn.visible = b;
        }

        public void SetFaceInputBtnVisible(bool b)
        {
            mFaceInputBtn.visible = b;
        }

        HardwareNameItem mNameItem;

        

        public void SetTryClick(Action c)
        {
            onTryClick = c;
        }

        public void SetFaceInputClick(Action c)
        {
            onFaceInputClick = c;
        }
        
        public void SetHubClick(Action c)
        {
            onHubClick = c;
        }
        
        public void SetName(string c)
        {
            mNameItem.SetName(c);
        }
        
        public void SetIcon(string c)
        {
            mNameItem.SetIcon(c);
        }

        public void SetState(int i)
        {
            mNameItem.SetState(i);
        }

        public void SetIconState(int i)
        {
            mNameItem.SetIconState(i);
        }

        public void SetLastDownCodeTime(string c)
        {
            mNameItem.SetLastDownCodeTime(c);
        }

        public void SetPowerLevel(int i)
        {
            mNameItem.SetPowerLevel(i);
        }
    }
}
