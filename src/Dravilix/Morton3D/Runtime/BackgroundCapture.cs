/*
 * Shows a captured screen image as a full-screen, non-interactive layer under the given root,
 * without owning the texture. The constructor builds the container and a stretched loader once;
 * SetTexture swaps the image or hides the layer, and Dispose removes the container.
 */
using FairyGUI;
using UnityEngine;

namespace Dravilix.Morton3D.Runtime
{
    /// <summary>
    /// 截屏取代Background，效率更高。
    /// </summary>
    public class BackgroundCapture
    {
        private GLoader _loader;
        private GComponent _root;

        public BackgroundCapture(GComponent root)
        {
            var container = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            container.touchable = false;
            root.AddChild(container);
            container.MakeFullScreen(); //match baselayer container

            _loader = UIObjectFactory.NewObject(ObjectType.Loader).asLoader;
            _loader.size = container.size;
            // ScaleFree stretches each axis on its own, so a capture with another aspect ratio is
            // distorted, not cropped.
            _loader.fill = FillType.ScaleFree;
            container.AddChild(_loader);
            _root = container;
        }

        /// <summary>
        /// 更新背景的截屏纹理。
        /// </summary>
        /// <param name="tex"></param>
        public void SetTexture(Texture2D tex)
        {
            if (null == tex)
            {
                SetVisible(false);
                return;
            }

            _loader.texture = new NTexture(tex);
            // DestroyMethod.None keeps the Texture2D alive when the wrapper goes;
            // TransitionElement.DestroyTexture destroys it and hides this layer.
            _loader.texture.destroyMethod = DestroyMethod.None;
            _root.visible = true;
        }

        public void SetVisible(bool visible)
        {
            _root.visible = visible;
        }

        public void Dispose()
        {
            if (null != _root)
            {
                _root.Dispose();
                // Nulling the field makes a second Dispose a no-op; SetTexture and SetVisible need
                // the container, so they must not run afterwards.
                _root = null;
            }
        }
    }
}
