/*
 * Wraps a UI panel that holds a stage-view slot and a start/stop toggle button, and owns whichever
 * AbstractStageView is placed in it. The constructor subscribes HandleUpdate to the app's
 * per-frame update so the button's selected state follows the player's running state. Dispose
 * removes that subscription and releases the player and the panel. SetPlayer disposes any previous
 * player before attaching the new one.
 */
using FairyGUI;
using Scripts.Hotfix;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    class IDEPlayerContainer
    {

        /** 整个GUI容器 */
        private GComponent component;
        public GComponent Component => component;

        // 实际的实例
        private AbstractStageView player;

        /** 开始、停止按钮 */
        private GButton btnStart;

        /** 放舞台的容器 */
        private GComponent target;

        public IDEPlayerContainer(bool noStart)
        {
            component = UIPackage.CreateObject("Morton", "IDEPlayerContainer").asCom;
            btnStart = component.GetChild("btnStart").asButton;
            target = component.GetChild("target").asCom;

            // When noStart is true the button starts disabled; the click handler separately checks
            // the global IDEProxy.NoStart flag as well.
            btnStart.enabled = !noStart;
            btnStart.onClick.Add(OnBtnStartBtnClicked);
            AppModule.onUpdate += HandleUpdate;
        }

        public void SetPlayer(AbstractStageView player)
        {
            if(player == this.player)
                return;

            if(this.player != null) { 
                this.player.Dispose();
            }
            this.player = player;

            // 控制宽度
            target.width = 1.3333334f * target.height;

            player.AttachTo(target, true, component.GetChildIndex(target));
        }

        public void Dispose() { 
            AppModule.onUpdate -= HandleUpdate;
            player?.Dispose();
            player = null;

            component?.Dispose();
            component = null;
        }

        public void Stop() {
            player?.Stop();
        }
        
        private void OnBtnStartBtnClicked() {
            if(ScratchIDE.Proxy.IDEProxy.NoStart)
                return;
            if (player.IsRunning) { 
                player.Stop();
            }
            else { 
                player.Run();
            }
        }

        private void HandleUpdate() {
            if (player != null && btnStart != null)
            {
                btnStart.selected = player.IsRunning;
            }
        }
    }
}
