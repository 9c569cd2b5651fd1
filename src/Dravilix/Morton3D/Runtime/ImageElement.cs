/*
 * Shows a single image through a FairyGUI loader, either at the image's own size or scaled to
 * cover a screen-shaped box centered on the design size. The constructor fixes the sizing mode
 * once and stores the url. When the base class's enableLoadUnload is off, the url is applied at
 * once. Otherwise it is held until LoadImpl, cleared by UnloadImpl, and SetUrl only pushes a new
 * url to the loader while loaded is true.
 */
using FairyGUI;
using VeryFS.Framework.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    /// <summary>
    /// 图片元素
    /// </summary>
    public class ImageElement : GUIElement
    {
        private string url;
        private GLoader loader;
        private bool loaded;
        /// <summary>
        /// autoFitWidth selects the mode: false keeps the image's natural size, true sizes the
        /// loader to the current screen aspect ratio.
        /// </summary>
        public ImageElement(string url, bool autoFitWidth = false) : base(UIObjectFactory.NewObject(ObjectType.Loader))
        {
            loader = go.asLoader;
            if (autoFitWidth == false)
            {
                // 原始尺寸，图片大了会超过屏幕
                loader.autoSize = true;
            }
            else
            {
                // 设定一个充满全屏的大小，自动知道铺满（会居中，不一定露出完整图片）
                loader.autoSize = false;
                loader.align = AlignType.Center;
                loader.verticalAlign = VertAlignType.Middle;

                // Compare the window's aspect ratio with the design aspect ratio to decide which
                // axis keeps the design length.
                float designRatio = (float)AVGStage.DesignWidth / AVGStage.DesignHeight;
                float currentRatio = (float)UIModule.SubwindowRoot.width / UIModule.SubwindowRoot.height;

                // The window is wider than the design, so height stays at the design height and
                // width grows; e.g. design 1280x720 on a 2400x1080 window gives w = 2400/1080*720
                // = 1600, so the size is 1600x720.
                if (currentRatio > designRatio)
                {
                    loader.fill = FillType.ScaleMatchWidth;
                    float w = UIModule.SubwindowRoot.width / UIModule.SubwindowRoot.height * AVGStage.DesignHeight;
                    loader.SetSize(w, AVGStage.DesignHeight);
                }
                else
                {
                    // The window is narrower or equal, so width stays at the design width; e.g.
                    // design 1280x720 on 1024x768 gives h = 1280*768/1024 = 960, so the size is
                    // 1280x960.
                    loader.fill = FillType.ScaleMatchHeight;
                    float h = AVGStage.DesignWidth * UIModule.SubwindowRoot.height / UIModule.SubwindowRoot.width;
                    loader.SetSize(AVGStage.DesignWidth, h);
                }

            }

            this.url = url;
            if (enableLoadUnload == false)
            {
                loader.url = url;
            }
        }

        protected override void LoadImpl()
        {
            loaded = true;
            loader.url = url;
        }

        protected override void UnloadImpl()
        {
            loaded = false;
            loader.url = string.Empty;
        }

        /// <summary>
        /// 设置url
        /// </summary>
        /// <param name="url"></param>
        public void SetUrl(string url)
        {
            this.url = url;
            // With load/unload on, a url set while unloaded is only stored and is applied by the
            // next LoadImpl.
            if (enableLoadUnload == false || loaded)
                loader.url = url;
        }
    }
}
