/*
 * Resizes the banner to the screen scale and fits each banner item's picture inside its loader.
 * When an item is filled, its "status" controller is remembered against the item's component and
 * given the status handler, and the "fallback" loader is fitted at once. Later, a switch to the
 * success page fits the "icon" loader, and a switch to the failed page fits the "fallback" loader.
 * Fitting compares the loader's aspect ratio with the texture's and centres the image.
 */
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;

namespace Scripts.Hotfix {
    internal class HomepageBannerItemQuest : HomepageBannerItem {
        public static Vector2 DESIGN_SIZE = new Vector2(1560, 144);

        /// <summary>
        /// Maps each item's status controller back to its component, so the shared handler knows
        /// which item changed.
        /// </summary>
        private readonly Dictionary<Controller, GComponent> _controllerMap = new Dictionary<Controller, GComponent>();

        public HomepageBannerItemQuest(GComponent root) : base(root) {
        }

        public override void ScaleContent(float scale) {
            // Below 1 the banner keeps its design size and is scaled down as a whole. At 1 or
            // above it is unscaled and takes the parent's full width.
            if (scale < 1f) {
                root.size = DESIGN_SIZE;
                root.scale = Vector2.one * scale;
            } else {
                root.width = root.parent.width;
                root.scale = Vector2.one;
            }

            base.ScaleContent(scale);
        }

        protected override void OnFillBannerItem(int index, GObject obj) {
            var target = obj.asCom;
            var controller = target.GetController("status");
            // A refilled item reuses its controller, so the first mapping is kept and no duplicate
            // key is added.
            if (!_controllerMap.ContainsKey(controller)) {
                _controllerMap.Add(controller, target);
            }

            // Set replaces any earlier handler, so refilling an item does not stack callbacks.
            controller.onChanged.Set(OnStatusChanged);
            UpdateGLoader(target.GetChild("fallback").asLoader);
            base.OnFillBannerItem(index, obj);
        }

        private void OnStatusChanged(EventContext context) {
            if (context.sender is Controller controller) {
                if (_controllerMap.TryGetValue(controller, out var target)) {
                    if (controller.selectedPage == statusSuccess) {
                        UpdateGLoader(target.GetChild("icon").asLoader);
                    } else if (controller.selectedPage == statusFailed) {
                        UpdateGLoader(target.GetChild("fallback").asLoader);
                    }
                }
            }
        }

        private void UpdateGLoader(GLoader loader) {
            var nTexture = loader.texture;
            // Does nothing until a texture with a native texture is loaded.
            if (null != nTexture && null != nTexture.nativeTexture) {
                var width = nTexture.width;
                var height = nTexture.height;

                var objW = loader.width;
                var objH = loader.height;

                var objD = objW / objH;
                var imgD = ((float)width) / height;

                // Example: a 300x100 loader (3.0) holding a 200x100 image (2.0) matches width, so
                // the image fills the width and overflows in height. A wider image matches height
                // instead.
                if (objD > imgD) {
                    loader.fill = FillType.ScaleMatchWidth;
                } else {
                    loader.fill = FillType.ScaleMatchHeight;
                }

                loader.align = AlignType.Center;
                loader.verticalAlign = VertAlignType.Middle;
            }
        }
    }
}
