/*
 * Loads a 3D player stage prefab once, keeps it alive across scene loads, and builds the player
 * model and camera that the display pages use. A single lazily created instance holds the stage,
 * its "StageRoot" ground, the "shadows" object and a floating message box. Init must finish
 * (IsInit true) before the Transit and Trigger methods are called, because they use objects that
 * Init finds. The Transit methods switch pages by toggling ground and shadow visibility and by
 * setting the camera depth and state. Destroy undoes Init and resets the flag so Init can run
 * again.
 */
using System;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using UnityEngine;
using VeryFS.Utilities;
using FairyGUI;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class AvatarMgr
    {
        #region 单例模式
        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        private static AvatarMgr _instance;
        public static AvatarMgr Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AvatarMgr();
                }
                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// Asset path that Init passes to LoadStageRes.
        /// </summary>
        private static readonly string stagePath = "model/player/playerstage.prefab";

        /// <summary>
        /// Set to true only after every step of Init succeeds. It stops Init from running twice,
        /// and it makes Destroy do nothing before then.
        /// </summary>
        private bool isInit = false;

        private Player3DModel playerModel;

        private PlayerCamera playerCamera;

        private GameObject playerStageGo;
        private GameObject playerShadow;

        private Transform stageRoot;

        /// <summary>
        /// Kept so that Destroy can release the stage asset. Each LoadStageRes call overwrites it.
        /// </summary>
        private AssetLoader stageAssetLoader;

        private GComponent msgBoxCom;

        /// <summary>
        /// The "delay_hide" transition of the message box, which ShowMsg restarts on each call.
        /// </summary>
        private Transition msgHideTransition;
        
        public PlayerCamera Camera
        {
            get
            {
                return this.playerCamera;
            }
        }

        public Player3DModel PlayerModel
        {
            get
            {
                return this.playerModel;
            }
        }

        public GameObject Stage => this.playerStageGo;

        public Transform StageRoot => this.stageRoot;

        public bool IsInit
        {
            get
            {
                return this.isInit;
            }
        }

        /// <summary>
        /// The message box is created outside the try block, so it exists even if loading fails.
        /// Any exception is logged and leaves isInit false, so a later call retries the load
        /// without creating the message box again.
        /// </summary>
        public async FSTask Init()
        {
            if (!this.isInit)
            {
                if (this.msgBoxCom == null)
                {
                    this.InitMsgBox();
                }
                try
                {
                    // LoadStageRes returns null on failure, so setting the name then throws, the
                    // catch below handles it, and isInit stays false.
                    playerStageGo = await this.LoadStageRes(stagePath);
                    playerStageGo.name = "PlayerStage";

                    stageRoot = playerStageGo.transform.Find("StageRoot");

                    playerModel = new Player3DModel();
                    await playerModel.LoadSkeleton();                    


                    this.playerCamera = new PlayerCamera();

                    // The stage survives scene changes, so only Destroy removes it.
                    GameObject.DontDestroyOnLoad(playerStageGo);

                    playerShadow = playerStageGo.transform.FindRecursive("shadows").gameObject;

                    Log.Info("[Player3D] stage loaded");
                    AppModule.onUpdate += this.Update;
                    this.isInit = true;
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex);
                }
            }
        }

        private void Update()
        {

        }

        /// <summary>
        /// Does nothing unless Init has succeeded. It releases the model and the stage asset,
        /// destroys the stage instance, disposes the message box and clears the references.
        /// </summary>
        public void Destroy()
        {
            if (this.isInit)
            {
                this.playerModel?.Destroy();
                this.stageAssetLoader?.Release();

                GameObject.Destroy(playerStageGo);

                this.msgBoxCom.RemoveFromStage();
                this.msgBoxCom.Dispose();
                this.msgBoxCom = null;


                this.playerModel = null;
                this.playerCamera = null;

                this.isInit = false;
            }
        }

        /// <summary>
        /// Waits for the asset to load. On success it instantiates a copy at x = 300, keeps the
        /// loader for Destroy to release, and returns the copy. On failure it releases the loader
        /// and returns null.
        /// </summary>
        public async FSTask<GameObject> LoadStageRes(string path)
        {
            this.stageAssetLoader = AssetLoader.StartLoad(path);
            await this.stageAssetLoader.WaitForCompletion();
            if (this.stageAssetLoader.isSuccess)
            {
                var prefab = this.stageAssetLoader.asset as GameObject;
                var go = GameObject.Instantiate(prefab);
                go.transform.position = new Vector3(300, 0, 0);
                return go;
            }
            else
            {
                this.stageAssetLoader.Release();
                return null;
            }
        }

        /// <summary>
        /// 切换为个人展示
        /// </summary>
        public void TransitToPersonalPage()
        {
            // Passing false hides StageRoot and, through TriggerGound, shows the shadow.
            this.TriggerGound(false);
            this.Camera.SetMainCameraDepth(2);
            this.Camera.TransitTo(PlayerCamera.CameraSate.Personal, true);
            this.Camera.ResetFieldOfView();
        }

        /// <summary>
        /// 进入换装场景
        /// </summary>
        public void TransitToMakeupStage()
        {
            this.msgBoxCom.visible = false;
            this.TriggerGound(true);            
            this.Camera.SetMainCameraDepth(0);
        }

        /// <summary>
        /// 切换到小单元制作界面
        /// </summary>
        public void TransitToUnitFinishPage()
        {
            this.TriggerGound(false);
            // Turns off the shadow that TriggerGound(false) just turned on, so this page shows
            // neither the ground nor the shadow.
            this.playerShadow.SetActive(false);
            this.Camera.SetMainCameraDepth(2);            
            this.Camera.TransitTo(PlayerCamera.CameraSate.UnitFinish, true);
        }

        /// <summary>
        /// 展示 模型阴影
        /// </summary>
        public void TriggerShadow(bool trigger)
        {
            playerShadow.SetActive(trigger);
        }

        /// <summary>
        /// 展示 场景
        /// </summary>
        public void TriggerGound(bool trigger)
        {
            // The ground and the shadow are opposites: true shows the ground and hides the shadow,
            // and false does the reverse.
            this.TriggerShadow(!trigger);
            this.StageRoot.gameObject.SetActive(trigger);
        }

        private void InitMsgBox()
        {
            var com = UIPackage.CreateObjectFromURL("ui://3DPlayer/msgbox");
            GRoot.inst.AddChild(com);
            this.msgBoxCom = com.asCom;
            this.msgHideTransition = this.msgBoxCom.GetTransition("delay_hide");
            // Stays hidden and ignores input until ShowMsg makes it visible.
            this.msgBoxCom.visible = false;
            this.msgBoxCom.touchable = false;            

            // Fixed fractions of the screen size in pixels, converted to GRoot local coordinates.
            // On a 1920x1080 screen, for example, x = 1635 and y ≈ 730.
            var x = Screen.width * 0.8515625f;
            var y = Screen.height * 0.67592597f;
            this.msgBoxCom.position = GRoot.inst.GlobalToLocal(new Vector2(x, y));
        }

        public void ShowMsg(string msg)
        {
            // Moves the box to child index 20 in its parent, which changes its draw order among
            // its siblings.
            this.msgBoxCom.parent.SetChildIndex(this.msgBoxCom, 20);
            // A null or empty message hides the box, but the hide transition still restarts.
            this.msgBoxCom.visible = !string.IsNullOrEmpty(msg);
            // Stopping the transition before playing it restarts the delayed hide from the
            // beginning on every call.
            this.msgHideTransition.Stop();
            this.msgHideTransition.Play();
            var tf = this.msgBoxCom.GetChild("msg").asTextField;
            tf.text = msg;
        }
    }
}
