/*
 * Drives the avatar screen's two pages, outfit (page 0) and photo (page 1), moving the avatar
 * camera between states. On the photo page the stage background can be swapped for a loaded
 * prefab. Page changes go through OnRadioPageChanged, which remembers the outfit page's camera
 * state and restores it, along with the default background, on the way back. Taking a photo plays
 * a sound and a flash transition, and the flash's completion hook captures a portrait texture and
 * opens it in PopupPhoto.3DPlayer. A per-user PlayerPrefs key hides the "new" badge once the photo
 * page has been opened, and several actions send analytics events through Player3DProxy.
 */
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;
using Scripts.Application.Models;
using SensorsAnalyticsSDK;
using Hetu.Avatar;
using VeryFS.Framework.Runtime.MVC;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    [View("PlayerCustomUI.3DPlayer", (int)ViewType.Popup)]
    public class TakePhotoMediator : VeryMediator
    {
        public override string MediatorName { get { return "TakePhotoMediator"; } }

        private GLoader takePhotoLoader;
        private GList mRadioPage;
        private GList backgroundList;
        private GComponent photoContent;
        private GButton btnHideUI;
        private GButton btnChangeView;
        private GButton btnSave;
        private Transition flashTransition;
        private GameObject avatarBg;
        /// <summary>
        /// The background instance currently placed on the stage, or null when the default
        /// background shows.
        /// </summary>
        private GameObject lastBg;
        private GGroup groupPhotoNew;
        private Controller hideUIController;
        /// <summary>
        /// OnCreate appends the user id, giving for example photo_clicked_key_42 for user 42, so
        /// each user has their own badge flag.
        /// </summary>
        private string photoClickedKey = "photo_clicked_key";
        private AppProxy proxy;
        private Player3DProxy player3dProxy;

        /// <summary>
        /// Camera state of the outfit page, restored when leaving the photo page.
        /// </summary>
        private PlayerCamera.CameraSate avatarPageCameraState = PlayerCamera.CameraSate.FullBody;
        private int currentPageIndex = 0;
        private List<ProductData> dataList = new List<ProductData>();
        private const string SoundName = "audio/shoot_photo.mp3";
        private static readonly string backgroundPath = "model/player/background";
        /// <summary>
        /// The default stage background is the first child of StageRoot. It is looked up lazily and
        /// cleared in OnRemove, so the next showing looks it up again.
        /// </summary>
        private GameObject AvatarBG
        {
            get
            {
                if (avatarBg == null)
                {
                    avatarBg = AvatarMgr.Instance.StageRoot.GetChild(0).gameObject;
                }

                return avatarBg;
            }
        }
        public override void OnCreate()
        {
            proxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            player3dProxy = Facade.RetrieveProxy("Player3DProxy") as Player3DProxy;

            takePhotoLoader = this.ViewComponent.GetChild("loader_photo").asLoader;
            mRadioPage = ViewComponent.GetChild("list_page").asList;
            btnChangeView = ViewComponent.GetChild("btn_view").asButton;
            btnHideUI = ViewComponent.GetChild("btn_hide_ui").asButton;
            btnSave = ViewComponent.GetChild("btn_save").asButton;
            flashTransition = this.ViewComponent.GetTransition("photo_flash");
            photoContent = ViewComponent.GetChild("photo_content").asCom;
            backgroundList = photoContent.GetChild("list").asList;
            groupPhotoNew = ViewComponent.GetChild("photo_new_group").asGroup;
            hideUIController = ViewComponent.GetController("hide_ui");

            mRadioPage.onClickItem.Add(OnRadioPageChanged);
            hideUIController.onChanged.Set(OnHideUIChange);
            takePhotoLoader.onClick.Add(OnTakePhotoClick);
            btnChangeView.onClick.Add(OnBtnChangeView);

            backgroundList.itemRenderer = OnRenderBackground;
            backgroundList.onClickItem.Set(OnBackgroundClick);

            photoClickedKey = photoClickedKey + string.Format("_{0}", proxy.UserId);
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            mRadioPage.selectedIndex = 0;
            currentPageIndex = 0;
            btnChangeView.selected = false;
            btnHideUI.selected = false;

            // Only the key's presence matters; its stored value is never read.
            bool clicked = PlayerPrefs.HasKey(photoClickedKey);
            groupPhotoNew.visible = !clicked;

            dataList.Clear();
            foreach (ProductData item in ProductData.ProductList)
            {
                if (item.Type == GoodsType.Background)
                {
                    dataList.Add(item);
                }
            }

            backgroundList.numItems = dataList.Count;
            // args[1], when given, is the page index. The handler is called directly because
            // setting selectedIndex from code does not raise onClickItem.
            if (args.Length > 1)
            {
                int selectedIndex = (int)args[1];
                mRadioPage.selectedIndex = selectedIndex;
                OnRadioPageChanged();
            }

            AudioModule.LoadSound(SoundName);
        }

        public override void OnRemove()
        {
            base.OnRemove();
            ResetBG();
            avatarBg = null;
        }

        /// <summary>
        /// Applies the layer to the object and to all its descendants, depth first.
        /// </summary>
        private void SetLayerRecursively(Transform transform, int layer)
        {
            transform.gameObject.layer = layer;
            foreach (Transform child in transform)
            {
                if (child != null)
                    SetLayerRecursively(child, layer);
            }
        }

        public void OnRadioPageChanged()
        {
            int index = mRadioPage.selectedIndex;
            // Read before currentPageIndex is overwritten, so the camera state is saved only when
            // arriving from another page. Without this, a second click on the photo tab would save
            // the Greet state.
            bool wasPhotoPage = currentPageIndex == 1;
            currentPageIndex = index;
            //0是换装 1是拍照
            btnSave.visible = index == 0;
            if (index == 1)
            {
                PlayerPrefs.SetInt(photoClickedKey, 1);
                groupPhotoNew.visible = false;
                // Clears the background selection so no item looks chosen while the default
                // background is shown.
                backgroundList.selectedIndex = -1;
                if (!wasPhotoPage)
                    avatarPageCameraState = AvatarMgr.Instance.Camera.CurrentCameraState;
                AvatarMgr.Instance.Camera.TransitTo(PlayerCamera.CameraSate.Greet, false);
            }
            else
            {
                // Leaving the photo page removes any loaded background and resets the framing
                // toggle before the saved camera state is restored.
                ResetBG();
                btnChangeView.selected = false;
                AvatarMgr.Instance.Camera.TransitTo(avatarPageCameraState, false);
            }
        }

        private void ResetBG()
        {
            AvatarBG.SetActive(true);
            if (lastBg != null)
            {
                GameObject.Destroy(lastBg);
                lastBg = null;
            }
        }

        private void OnRenderBackground(int index, GObject obj)
        {
            GComponent itemCom = obj.asCom.GetChild("icon").asCom;
            GTextField tfName = obj.asCom.GetChild("name").asTextField;

            GLoader icon = itemCom.GetChild("loader").asLoader;
            ProductData data = dataList[index];
            icon.icon = "ui://3DPlayer/" + data.Res;
            tfName.text = data.Name;
        }

        private void OnBackgroundClick()
        {
            ProductData productData = dataList[backgroundList.selectedIndex];
            // Loading is asynchronous, and each completed load replaces whatever lastBg holds, so
            // the last load to finish stays. The analytics event below is sent at once, whether or
            // not the load succeeds.
            AssetLoader.StartLoad($"{backgroundPath}/{productData.Res}.prefab", (isOk, obj) =>
            {
                if (isOk)
                {
                    AvatarBG.SetActive(false);
                    if (lastBg != null)
                    {
                        GameObject.Destroy(lastBg);
                        lastBg = null;
                    }
                    GameObject bg = UnityEngine.Object.Instantiate(obj) as GameObject;
                    lastBg = bg;
                    bg.transform.parent = AvatarMgr.Instance.StageRoot;
                    bg.transform.localPosition = Vector3.zero;
                    bg.transform.localEulerAngles = Vector3.zero;
                    // Gives the new background and every child the stage root's layer.
                    SetLayerRecursively(bg.transform, bg.transform.parent.gameObject.layer);
                }
            });
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic["equip_id"] = productData.ID;
            dic["goodsType"] = (int)productData.Type;
            player3dProxy.Track("avatar_photoShoot_goods_tryOn_click", dic);
        }

        private void OnTakePhotoClick()
        {
            AudioModule.PlaySound(SoundName, AudioChannel.SoundFx);
            flashTransition.Play();
            // The capture waits for the flash transition to complete. OnFlashDone then clears the
            // hook.
            flashTransition.SetHook("complete", OnFlashDone);

            Dictionary<string, object> dic = new Dictionary<string, object>();
            player3dProxy.Track("avatar_photoShoot_shoot_click", dic);
        }

        private void OnFlashDone()
        {
            flashTransition.ClearHooks();

            // A null capture opens no window.
            Texture2D captureTexture = AvatarMgr.Instance.Camera.CapturePortraitTexture();
            if (captureTexture != null)
            {
                Facade.ShowWindowAsync("PopupPhoto.3DPlayer", new object[] { captureTexture }, true);
            }
        }

        private void OnBtnChangeView()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // framing 2 is the portrait view and 1 the full-body view, matching the camera state
            // chosen below.
            dic["framing"] = btnChangeView.selected ? 2 : 1;
            player3dProxy.Track("avatar_photoShoot_fram_click", dic);
            AvatarMgr.Instance.Camera.TransitTo(btnChangeView.selected ? PlayerCamera.CameraSate.Portrait : PlayerCamera.CameraSate.FullBody, false);
        }

        private void OnHideUIChange()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // UI_status is 1 when the controller is on index 1, and 2 otherwise.
            dic["UI_status"] = hideUIController.selectedIndex == 1 ? 1 : 2;
            player3dProxy.Track("avatar_photoShoot_UI_status_click", dic);
        }
    }

}
