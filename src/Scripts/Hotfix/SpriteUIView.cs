/*
 * Adapts a runtime UIView to the IDE's sprite model so the editor can show, edit and script it.
 * Property getters and setters forward to the wrapped view, converting between UI and math-book
 * coordinates and between percentage and unit scale. The constructor fixes the panel's property
 * list and extended properties, which ShouldShowPropertyOnPanel and BuildOptions then refine for
 * the follow target. IsValidBlock narrows the block palette to what the view's content supports,
 * and the asset methods expose only sound and video children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Hetu.Block;
using Hetu.Block.UI;
using VeryFS.Creation.Runtime;
using UIObject = VeryFS.Creation.Runtime.UIObject;
using Hetu.IDE;
using FairyGUI;
using LitJson;
using Hetu.Block.Instructions;
using VeryFS.Utilities;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Object = VeryFS.Creation.Runtime.Object;
using Sprite = Hetu.IDE.Sprite;
using ContextMenu = Hetu.Block.UI.ContextMenu;

namespace Scripts.Hotfix
{
    public class SpriteUIView : Sprite
    {
        /// <summary>
        /// Set once from the constructor's object by cast; every override reads and writes through
        /// it.
        /// </summary>
        UIView mUIView;

        public override bool IsSceneSprite
        {
            get { return false; }
        }

        public override bool GlobalIsMarkable
        {
            get { return false; }
        }

        public override string Icon
        {
            get { return UIViewAsset.GetIcon(mUIView.Type); }
        }

        public override bool IsVisible
        {
            get { return mUIView.Visible; }
            set { mUIView.Visible = value; }
        }

        public override float RotationX
        {
            get
            {
                return MathUtils.RuntimePitch2Sprite(mUIView.Rotation);
            }
            set
            {
                mUIView.Rotation = MathUtils.SpritePitch2Runtime(value);
            }
        }

        /// <summary>
        /// A UI view has a single rotation, so Z aliases X and both go through the same pitch
        /// conversion.
        /// </summary>
        public override float RotationZ
        {
            get { return RotationX; }
            set { RotationX = value; }
        }

        public override Vector3 Position
        {
            get
            {
                var prePos = new Vector2(mUIView.Position.x, mUIView.Position.y);
                prePos = MathUtils.ToMathBook(prePos);
                // Depth is filled with the converted y; the setter drops z and converts only x and
                // y back to UI space.
                return new Vector3(
                    prePos.x,
                    prePos.y,
                    prePos.y);
            }
            set
            {
                var toPos = new Vector2(value.x, value.y);
                mUIView.Position = MathUtils.ToUI(toPos);
            }
        }

        public override float Scale
        {
            // Sprite scale is a percentage: a view scale of 1.5 reads as 150, and setting 150
            // first clamps to the SetSpriteSize range, then stores 1.5.
            get { return mUIView.Scale * 100f; }
            set
            {
                mUIView.Scale = Mathf.Clamp(value, SetSpriteSize.MIN_SIZE, SetSpriteSize.MAX_SIZE) * 0.01f;
            }
        }

        public override Vector3 Size
        {
            get
            {
                return mUIView.Size;
            }
        }

        public override float UnityScale
        {
            get { return mUIView.Scale; }
        }

        public override float UnityRotation
        {
            get { return mUIView.Rotation; }
        }

        public override Bounds ConstraintBounds
        {
            get
            {
                // The 1920 by 1080 size is converted to math-book space and doubled by absolute
                // value, giving a box centred on the origin whose half-extents are the converted
                // magnitudes.
                var abBounds = MathUtils.ToMathBook(new Vector2(1920, 1080));
                abBounds = new Vector2(Mathf.Abs(abBounds.x * 2), Mathf.Abs(abBounds.y * 2));
                return new Bounds(Vector3.zero, abBounds);
            }
        }

        public override bool IsDisable
        {
            get
            {
                return mUIView.Disable;
            }
            set
            {
                mUIView.Disable = value;
            }
        }

        public SpriteUIView( Object obj)
            : base(obj)
        {
            mUIView = obj as UIView;

            // Built-in properties the panel shows, all editable.
            properties = new PropertyDefine[]
            {
                new PropertyDefine{Idx = PropertyIndex.Locked, Editable = true},
                new PropertyDefine{Idx = PropertyIndex.Visible, Editable = true},
                new PropertyDefine{Idx = PropertyIndex.Scale, Editable = true},
                new PropertyDefine{Idx = PropertyIndex.Pos, Editable = true},
                new PropertyDefine{Idx = PropertyIndex.Rotation, Editable = true},
                new PropertyDefine{Idx = PropertyIndex.Layer, Editable = true},
                new PropertyDefine{Idx = PropertyIndex.Transparency, Editable = true},
                new PropertyDefine{Idx = PropertyIndex.Tintcolor, Editable = true},
                new PropertyDefine{Idx = PropertyIndex.AutoSizePivot, Editable = true},
                new PropertyDefine{Idx = PropertyIndex.TargetAnchor, Editable = true},
                new PropertyDefine{Idx = PropertyIndex.Name, Editable = true},
            };

            List<Property> extendProperties = new List<Property>();
            // Extended properties are looked up by these names on the view; their order here is
            // the order stored in ExtendProperties.
            AddExtendProperty("Type", extendProperties);
            AddExtendProperty("Pivot", extendProperties);
            AddExtendProperty("Follow", extendProperties);
            AddExtendProperty("FollowNode", extendProperties);
            AddExtendProperty("Value", extendProperties);
            AddExtendProperty("MaxValue", extendProperties);
            AddExtendProperty("Title", extendProperties);
            AddExtendProperty("Icon", extendProperties);
            AddExtendProperty("Anchor", extendProperties);
            AddExtendProperty("Disable", extendProperties);
            ExtendProperties = extendProperties.ToArray();
            // Changing Follow refreshes the extended properties, which lets FollowNode appear or
            // hide as ShouldShowPropertyOnPanel decides.
            mUpdateExtendPropertiesOnChanged.Add("Follow");
        }

        public override bool ShouldShowPropertyOnPanel(Property property)
        {
            // FollowNode is hidden when nothing or a UI object is followed. For a scene object it
            // is shown only if that object has a dummy point other than DummyHUD; any other
            // followed type falls back to the base rule.
            if (property.Name == "FollowNode")
            {
                if (mUIView.Follow is UIObject || mUIView.Follow == null)
                {
                    return false;
                }
                else
                {
                    var host = mUIView.Follow as SceneObject;
                    if (host != null)
                    {
                        var list = Array.FindAll(host.GetDummyPoints(), (x) => x.Name != "DummyHUD").ToArray();
                        return list.Length > 0;
                    }
                }
            }

            return base.ShouldShowPropertyOnPanel(property);
        }

        public override DropListItem BuildOptions(Property property)
        {
            if (property.Name == "FollowNode")
            {
                var host = mUIView.Follow as SceneObject;
                if (host != null)
                {
                    // Uses the same DummyHUD filter as ShouldShowPropertyOnPanel, so the offered
                    // names match the visibility test; keys come from Str().Value and values are
                    // the raw names.
                    var list = Array.FindAll(host.GetDummyPoints(), (x) => x.Name != "DummyHUD").ToArray();

                    return new DropListItem
                    {
                        keys = list.Select(x => x.Name.Str().Value).ToArray(),
                        values = list.Select(x => x.Name).ToArray(),
                    };
                }
            }

            return base.BuildOptions(property);
        }

        public override AssetData[] BuildAssets()
        {
            var datas = new List<AssetData>();

            // Only Sound and Video children become assets; every other child is skipped.
            for (var i = 0; i < mUIView.ChildNum; i++)
            {
                var child = mUIView.GetChildAt(i);

                if (child is Sound || child is Video)
                {
                    var assetData = new AssetData
                    {
                        name = child.Name,
                        child = child,
                    };

                    // Videos are deletable but neither playable nor duplicable; sounds are
                    // playable and deletable, with canDuplicate left at its default. Both use the
                    // same icon.
                    if (child is Video)
                    {
                        assetData.icon = "ui://Hetu/icon_sound";
                        assetData.canDelete = true;
                        assetData.category = "Videos";
                        assetData.canDuplicate = false;
                        assetData.canPlay = false;
                    }
                    else
                    {
                        assetData.icon = "ui://Hetu/icon_sound";
                        assetData.category = "Sounds";
                        assetData.canPlay = true;
                        assetData.canDelete = true;
                    }

                    datas.Add(assetData);
                }
            }

            return datas.ToArray();
        }

        protected override Sprite CloneImpl()
        {
            // StartInitialize runs on the copy before the new sprite wraps it.
            var cloneObject = this.Object.Clone();
            cloneObject.StartInitialize();

            return new SpriteUIView(cloneObject);
        }

        public override bool DeleteAsset(Object asset)
        {
            var result = base.DeleteAsset(asset);
            if (result)
            {
                // Removing a UI package changes which images IconDropList can offer, so the UI
                // block list is asked to rebuild.
                if (asset is UIPackageObject)
                {
                    VeryFacade.Instance.SendNotification("Hetu.IDE.UpdateBlockList", "UI", null);
                }
            }

            return result;
        }

        public override bool IsValidBlock(Block block)
        {

            // The cases match the Name strings of the hotfix defines, and a block is offered only
            // when the view can act on it. Unlisted names fall back to
            // SpriteUIViewAPI.StaticIsTargetBlock.
            switch (block.define.Name)
            {
                case "PlayTransition":
                case "StopTransition":
                    // Transitions and controllers are counted on the view's FairyGUI component.
                    return mUIView.Go.asCom.Transitions.Count > 0;
                case "SetControllerState":
                    return mUIView.Go.asCom.Controllers.Count > 0;
                case "SetTitle":
                    return mUIView.ExistTitle;
                case "SetIcon":
                    return mUIView.ExistIcon;
                case "SetProgressBarValue":
                case "AddProgressBarValue":
                    return mUIView.Type == "ProgressBar";
                case "SetChildStringProperty":
                case "SetChildListProperty":
                    var slist = new List<string>();
                    // String blocks need a child with a title and list blocks a child with an
                    // icon; an empty result hides the block.
                    var key = block.define.Name == "SetChildStringProperty" ? "title" : "icon";
                    ChildDropList.BuildChildrenList(key, string.Empty, mUIView.Go.asCom, slist);
                    return slist.Count > 0;
                default:
                    return SpriteUIViewAPI.StaticIsTargetBlock(block);
            }
        }

        public override List<string> BuildAssetCategories()
        {
            var list = base.BuildAssetCategories();
            // UI views offer no Animations category.
            list.Remove("Animations");
            return list;
        }

        public override MaterialCategoryData[] BuildMaterialCategoryDatas(AssetLibrary library)
        {
            return library.AllCategories(MaterialType.LOOKS_IMAGE, MaterialType.LOOKS_VIDEO);
        }

        protected override bool HandleAddAsset(Project project, MaterialInfo material, MaterialAsset asset, HashSet<string> updateCategories)
        {
            // Only UI sound and video materials are accepted; true is returned for them with no
            // further work done here.
            switch (asset.Type)
            {
                case MaterialType.UI_SOUND:
                case MaterialType.UI_VIDEO:
                    break;
                default:
                    return false;
            }

            return true;
        }

        protected override void CopyCoordinateToPasteBoard(EventContext context)
        {
            // Stores the position under the coordinate2d type, which PasteCoordinate reads back.
            ContextMenu.inst.CopyData = new ContextMenu.CopyPasteData()
            {
                type = "coordinate2d",
                value = new JsonData()
                {
                    ["position"] = Position.ToJsonData(),
                }
            };
        }

        protected override void PasteCoordinate(EventContext context)
        {
            if (ContextMenu.inst.CopyData != null)
            {
                // A missing position key keeps the current position; the copy data is cleared
                // after one paste.
                Position = ContextMenu.inst.CopyData.value.GetVec3Value("position", Position);
                ContextMenu.inst.CopyData = null;
            }
        }
    }
}
