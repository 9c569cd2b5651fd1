/*
 * Swaps a FairyGUI button's static icon for a Spine animation while the button is hovered or
 * pressed. The constructor subscribes to the button's "button" controller and starts loading the
 * Spine asset into a 3D loader. Once the asset loads, the skeleton is centred and UpdateState
 * applies the current page. Each page change either plays the hover or selected animation and
 * shows the spine in place of the icon, or hides the spine and shows the icon again. A per-frame
 * check releases the loader once the 3D loader object has been disposed.
 */
using FairyGUI;
using System;
using UnityEngine;
using VeryFS.Framework.Utility;

namespace Scripts.Hotfix
{
    public class SpineButton
    {
        UISpineLoader spineLoader;
        GLoader3D spine3d;
        Controller buttonController;
        GObject icon;
        string hoverName;
        string selectedName;
        public SpineButton(GButton button, string spine, string spinePath = "spine")
        {
            icon = button.GetChild("icon");
            button.cursor = "clickhand";
            buttonController = button.GetController("button");
            if (buttonController != null)
            {
                buttonController.onChanged.Add(UpdateState);
            }
            // The path must lead to a GLoader3D; otherwise asLoader3D yields null and later uses
            // of spine3d fail.
            spine3d = button.GetChildByPath(spinePath).asLoader3D;
            spineLoader = UISpineLoader.LoadSpine(spine3d, spine, 1.0f, (go) =>
            {
                //计算XY偏移
                Container container = spine3d.displayObject as Container;
                if (container != null)
                {
                    for (int i = 0; i < container.numChildren; i++)
                    {
                        var wrapper = container.GetChildAt(i) as GoWrapper;
                        if (wrapper != null)
                        {
                            // Each GoWrapper child is moved to the loader's centre, for example to
                            // 50,30 for a 100 by 60 loader, so the skeleton is drawn from the
                            // middle.
                            wrapper.xy = new Vector2(spine3d.size.x * 0.5f, spine3d.size.y * 0.5f);
                        }
                    }
                }
                UpdateState();
            }, false, true);
            icon.visible = true;
            spine3d.visible = false;
            // The stage update handler stays subscribed until OnUpdate sees spine3d disposed; it
            // then releases the loader and unsubscribes itself.
            Stage.inst.onUpdate += OnUpdate;
        }
        /// <summary>
        /// Until the hover or selected name is set, pages that need it leave the current visuals
        /// unchanged, because PlayAnimation returns on an empty name.
        /// </summary>
        public void SetHoverAnim(string animName)
        {
            hoverName = animName;
        }
        public void SetSelectedAnim(string animName)
        {
            selectedName = animName;
        }
        void Dispose()
        {
            spineLoader?.Dispose();
            spineLoader = null;
        }
        void OnUpdate()
        {
            if (spine3d.isDisposed)
            {
                Dispose();
                Stage.inst.onUpdate -= OnUpdate;
            }
        }
        void PlayAnimation(string animName, bool loop = false)
        {
            if (spineLoader == null || spineLoader == null || null == spineLoader.SkeletonAnimation)
            {
                return;
            }
            if (string.IsNullOrEmpty(animName))
            {
                return;
            }
            try
            {
                var s = spineLoader.SkeletonAnimation;
                var state = s.state;

                // Clearing first and then calling Update(0) applies the new track-0 animation's
                // pose within this frame.
                s.ClearState();

                if (string.IsNullOrEmpty(animName))
                {
                    state.SetEmptyAnimation(0, 0);
                }
                else
                {
                    state.SetAnimation(0, animName, loop);
                }
                //强制刷新一下姿势
                s.Update(0);
                s.loop = loop;
                spineLoader.SkeletonAnimation.AnimationState.SetAnimation(0, animName, loop);
                spine3d.visible = true;
                icon.visible = false;
            }
            catch (Exception e)
            {
                HotLog.Info("[SpineButton]error=" + e);
            }
        }
        void UpdateState()
        {
            // A button without a "button" controller never subscribes, yet the load callback still
            // calls this, so there is no page to apply without one.
            if (buttonController == null)
            {
                return;
            }
            // Pressing plays the selected animation once. Hovering loops the hover animation,
            // whether or not the button is selected. Every other page goes back to the icon.
            switch (buttonController.selectedPage)
            {
                case "down":
                    PlayAnimation(selectedName, false);
                    break;
                case "over":
                case "selectedOver":
                    PlayAnimation(hoverName, true);
                    break;
                default:
                    spine3d.visible = false;
                    icon.visible = true;
                    break;
            }
        }
    }
}
