/*
 * Drives a face-customization panel, where a radio list picks a model type and RefreshItems
 * refills the color and equipment lists for that type. Colors come from EquipColorData and
 * equipment from EquipData. Clicking an item applies it as a preview on
 * AvatarMgr.Instance.PlayerModel and records it per type in equipsOnPreview or colorInPreview.
 * RefreshSaveBtnState compares those records against the saved avatar to switch the save button's
 * "save_state" controller. OnCreate must run first, because it binds every UI field, the proxy and
 * the list callbacks that the other methods use.
 */
using System.Collections.Generic;
using FairyGUI;
using Scripts.Application.Models;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
    public class PlayerMakeFaceUI
    {
        /// <summary>
        /// Starts as SKIN_COLOR, which matches radio index 0, the one OnRegister selects.
        /// </summary>
        private ModelType currentModelType = ModelType.SKIN_COLOR;

        private GComponent makeUpContent;
        private GList makeUpRadioGroup;
        private GList colorGList;
        private GList equipGList;
        private GButton btnSave;
        
        private Player3DProxy proxy;

        private List<EquipData> equipList = new();
        /// <summary>
        /// Keyed by model type, so at most one tried-on item is held per type, and a later click on
        /// the same tab replaces it.
        /// </summary>
        private Dictionary<ModelType, EquipData> equipsOnPreview = new(); // 试穿的装备
        /// <summary>
        /// Values are indices into the colors list for that type, not Color values, because
        /// ChangeColor and IsSavedColor both take the index.
        /// </summary>
        private Dictionary<ModelType, int> colorInPreview = new(); // 试搭色
        private List<Color> colors = new();
        private GGraph bottomLine;
        
        /// <summary>
        /// btn_save is looked up on content.parent rather than on content, so content must already
        /// be attached under a parent that has that child.
        /// </summary>
        public void OnCreate(GComponent content)
        {
            proxy = VeryFacade.Instance.RetrieveProxy(Player3DProxy.NAME) as Player3DProxy;
            btnSave = content.parent.GetChild("btn_save").asButton;
            makeUpContent = content.GetChild("makeup_content").asCom;
            makeUpRadioGroup = content.GetChild("makeup_radio_group").asList;
            colorGList = makeUpContent.GetChild("color_list").asList;
            equipGList = makeUpContent.GetChild("part_list").asList;
            bottomLine = makeUpContent.GetChild("bottom_line").asGraph;
            makeUpRadioGroup.onClickItem.Set(OnModelTypeItemClick);
            colorGList.onClickItem.Set(OnColorItemClick);
            equipGList.onClickItem.Set(OnEquipItemClick);
            colorGList.itemRenderer = OnRenderItemColor;
            equipGList.itemRenderer = OnRenderItemEquip;
        }
        
        public void OnRegister()
        {
            // The index is set before the click is invoked so that OnModelTypeItemClick reads 0,
            // maps it to SKIN_COLOR and rebuilds the lists.
            makeUpRadioGroup.selectedIndex = 0; 
            makeUpRadioGroup.GetChildAt(0).onClick.Call();
        }

        public void OnRemove()
        {
            equipsOnPreview.Clear();
            colorInPreview.Clear();
        }

        public void RefreshItems()
        {
            // Collects every EquipData entry whose Type matches the current tab, keeping the
            // catalogue order, which the click and render handlers index into.
            equipList.Clear();
            colors = GetColors(currentModelType);
            foreach (var data in EquipData.EquipList)
            {
                if (data.Type == currentModelType)
                {
                    equipList.Add(data);
                }
            }

            // The color list is emptied and resized first, then the equipment list is placed at
            // the color list's y plus 38, or at the same y when the type has no colors. It is
            // refilled only after that.
            colorGList.numItems = 0;
            colorGList.ResizeToFit();
            equipGList.position = new Vector2(equipGList.position.x, colorGList.position.y + (colors.Count == 0 ? 0 : 38));
            colorGList.numItems = colors.Count;
            colorGList.ResizeToFit();
            // The skin-color tab shows no equipment items, even if EquipData holds entries of that
            // type.
            equipGList.numItems = currentModelType == ModelType.SKIN_COLOR ? 0 : equipList.Count;
            // Must follow the repositioning above, because the height is measured from the
            // equipment list's new y.
            UpdateEquipListSize();
            TrackPanelShow();
        }

        /// <summary>
        /// True as soon as anything has been previewed, even if it equals the saved look, unlike
        /// RefreshSaveBtnState, which checks against saved state.
        /// </summary>
        public bool HasMadeChanges()
        {
            return colorInPreview.Count > 0 || equipsOnPreview.Count > 0;
        }

        private void UpdateEquipListSize()
        {
            // Stretches the equipment list down to the bottom_line graph. For example, bottom line
            // at y 600 and list at y 238 gives height 362.
            equipGList.height = bottomLine.position.y - equipGList.position.y;
        }

        public void OnSavePortraitSuccess()
        {
            equipsOnPreview.Clear();
            colorInPreview.Clear();
            RefreshSaveBtnState();
        }

        /// <summary>
        /// Sets controller index 1 when any previewed equip ID is not saved or any previewed color
        /// index differs from the saved one for its type, and 0 otherwise. For example, previewing
        /// only the already-saved color gives 0.
        /// </summary>
        private void RefreshSaveBtnState()
        {
            var ctrl = btnSave.GetController("save_state");
            var equipChanged = false;
            foreach (var kvp in equipsOnPreview)
            {
                if (!AvatarMgr.Instance.PlayerModel.IsSavedEquip(kvp.Value.ID))
                {
                    equipChanged = true;
                    break;
                }
            }

            var colorChanged = false;
            foreach (var kvp in colorInPreview)
            {
                if (!AvatarMgr.Instance.PlayerModel.IsSavedColor(kvp.Key, kvp.Value))
                {
                    colorChanged = true;
                    break;
                }
            }

            ctrl.selectedIndex = equipChanged || colorChanged ? 1 : 0;
        }

        /// <summary>
        /// Uses only the first EquipColorData entry of the given type. The parse result is added
        /// whatever TryParseHtmlString returns, so the list length equals ColorList length and
        /// color item indices stay aligned with the stored indices.
        /// </summary>
        private List<Color> GetColors(ModelType modelType)
        {
            List<Color> color = new List<Color>();
            foreach (var data in EquipColorData.EquipColorList)
            {
                if (data.Type == modelType)
                {
                    foreach (var colorStr in data.ColorList)
                    {
                        ColorUtility.TryParseHtmlString(colorStr, out var parseColor);
                        color.Add(parseColor);
                    }
                    break;
                }
            }

            return color;
        }

        public void ClearPreviewEquip()
        {
            equipsOnPreview.Clear();
            colorInPreview.Clear();
        }

        #region FGUI回调

        /// <summary>
        /// The select state shows whether the item is currently dressed, not the preview choice.
        /// The icon folder is the part of Res before the first underscore, so a Res of "eyes_01"
        /// loads "texture/player3d/eyes/eyes_01.png".
        /// </summary>
        private void OnRenderItemEquip(int index, GObject obj)
        {
            var loader = obj.asCom.GetChild("icon").asLoader;
            var ctrl = obj.asCom.GetController("select");
            EquipData data = equipList[index];
            ctrl.selectedIndex = AvatarMgr.Instance.PlayerModel.HasEquipOnDress(data.ID) ? 1 : 0;
            var resPrefix = data.Res.Split('_');
            var modelType = resPrefix[0];
            loader.url = 
                $"texture/player3d/{modelType}/{data.Res}.png";
        }
        
        private void OnRenderItemColor(int index, GObject obj)
        {
            var color = obj.asCom.GetChild("color").asImage;
            var ctrl = obj.asCom.GetController("select");
            // The selected swatch is the color index the model currently wears for this tab.
            ctrl.selectedIndex = AvatarMgr.Instance.PlayerModel.HasColorOnDress(currentModelType, index)
                ? 1 : 0;
            Color colorObj = colors[index];
            // 如果是皮肤色，使用新的配色方案
            if (currentModelType == ModelType.SKIN_COLOR && index < 5)
            {
                var colorHex = "";
                switch (index)
                {
                    case 0: colorHex = "#FFF2E7"; break;
                    case 1: colorHex = "#FFD9C3"; break;
                    case 2: colorHex = "#FFB59E"; break; 
                    case 3: colorHex = "#BD7854"; break;
                    case 4: colorHex = "#774D3E"; break;
                }
                ColorUtility.TryParseHtmlString(colorHex, out colorObj);
            }
            color.color = colorObj;
        }
        
        private void OnEquipItemClick(EventContext context)
        {
            // Clears the select state on every rendered item, then marks only the clicked one.
            foreach (var item in equipGList.GetChildren())
            {
                var ctrl = item.asCom.GetController("select");
                ctrl.selectedIndex = 0;
            }

            var com = context.data as GComponent;
            var ctrlCom = com.GetController("select");
            ctrlCom.selectedIndex = 1;
            // The item's position among the list's children is used as the index into equipList.
            int index = equipGList.GetChildIndex(com);
            var data = equipList[index];
            equipsOnPreview[currentModelType] = data;
            UIModule.ShowModalWait();
            // The modal wait shown above is not closed in this class.
            AvatarMgr.Instance.PlayerModel.ChangeEquip(data.ID, data.Type, true);
            RefreshSaveBtnState();

            const int dressUpType = 2;
            int clothingId = 0;
            Dictionary<string, object> prop = new Dictionary<string, object>();
            prop["dress_up_type"] = dressUpType;
            prop["clothing_id"] = clothingId;
            prop["equip_id"] = data.ID;
            prop["goodsType"] = (int)data.Type;
            // goodsStatus is 2 when the item's ID is in the proxy's cupboard list, and 1
            // otherwise.
            prop["goodsStatus"] = proxy.CupboardEquipList.Contains(data.ID) ? 2 : 1;
            proxy.Track("avatar_dress_up_goods_tryOn_click", prop);
        }

        private void OnColorItemClick(EventContext context)
        {
            foreach (var item in colorGList.GetChildren())
            {
                var ctrl = item.asCom.GetController("select");
                ctrl.selectedIndex = 0;
            }

            var com = context.data as GComponent;
            var ctrlCom = com.GetController("select");
            ctrlCom.selectedIndex = 1;
            int index = colorGList.GetChildIndex(com);
            // Reapplies only when the clicked index differs from the one already previewed for
            // this tab, so clicking the same swatch again only tweens the model's rotation.
            if (!colorInPreview.ContainsKey(currentModelType) || colorInPreview[currentModelType] != index)
            {
                colorInPreview[currentModelType] = index;
                AvatarMgr.Instance.PlayerModel.ChangeColor(currentModelType, index, true);
                RefreshSaveBtnState();
            }

            AvatarMgr.Instance.PlayerModel.TweenToDefauldRotation();
        }
        
        private void OnModelTypeItemClick(EventContext context)
        {
            // Radio indices 0 to 4 map to the five tabs. Any other index leaves currentModelType
            // unchanged but still refreshes.
            switch (makeUpRadioGroup.selectedIndex)
            {
                case 0:
                    currentModelType = ModelType.SKIN_COLOR;
                    break;
                case 1:
                    currentModelType = ModelType.EYES;
                    break;
                case 2:
                    currentModelType = ModelType.EYEBROW;
                    break;
                case 3:
                    currentModelType = ModelType.MOUTH;
                    break;
                case 4:
                    currentModelType = ModelType.MAKEUP;
                    break;
            }

            RefreshItems();
        }
        #endregion

        /// <summary>
        /// Sends "pinch_face_show" with a context_type label for the current tab. A type outside
        /// the five cases sends an empty label.
        /// </summary>
        private void TrackPanelShow()
        {
            var desc = "";
            Dictionary<string, object> props = new Dictionary<string, object>();
            switch (currentModelType)
            {
                case ModelType.SKIN_COLOR:
                    desc = "肤色";
                    break;
                case ModelType.EYES:
                    desc = "眼睛";
                    break;
                case ModelType.EYEBROW:
                    desc = "眉毛";
                    break;
                case ModelType.MOUTH:
                    desc = "嘴巴";
                    break;
                case ModelType.MAKEUP:
                    desc = "妆容";
                    break;
            }
            props["context_type"] = desc;
            proxy.Track("pinch_face_show", props);
        }
    }
}
