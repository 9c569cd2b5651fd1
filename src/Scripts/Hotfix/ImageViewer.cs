/*
 * Shows one or several images inside a FairyGUI component: from a URL, from raw bytes, from local
 * files cached in memory, or as a GIF decoded frame by frame. Each Set method resets some state,
 * makes the viewer visible, loads through SetImagePrivate or a new texture, and then re-centres
 * the loader via UpdateLoader. While visible, Update runs on every stage tick. It advances GIF
 * frames and, in natural-size mode, lays the loader out once for each change in source size.
 * DestroyOwnedTexture frees the textures this class creates, and Cleanup detaches the tick handler
 * and restores the default clamp range.
 */
using System.Collections.Generic;
using System.IO;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using Object = System.Object;

namespace Scripts.Hotfix
{
    public class ImageViewer
    {
        private Window window;
        private GComponent component;
        private GLoader loader;
        private GComponent safeArea;
        private GObject btnNext;
        private GObject btnPrevious;

        /// <summary>
        /// The last source size Update laid out for. A mismatch with the loader's source size
        /// triggers a new layout, and Vector2I.zero forces one.
        /// </summary>
        private Vector2I contentSize; // 图像分辨率
        /// <summary>
        /// True while the image is scaled to fill the safe area. False means natural-size mode, the
        /// only mode in which Update resizes the loader.
        /// </summary>
        private bool isFitSize;

        private string[] images;
        /// <summary>
        /// Bytes of local files, keyed by their index in images, so paging back reuses them instead
        /// of reading the file again. SetLocalImages and Cleanup clear it.
        /// </summary>
        private Dictionary<int,byte[]> localImgsDatas =new Dictionary<int, byte[]>();
        private int currentIndex;

        /// <summary>
        /// Selects the file-reading branch of SetImagePrivate. SetLocalImages sets it, and only
        /// Cleanup clears it.
        /// </summary>
        private bool isLocalUrl = false;
        private bool isGif = false;
        /// <summary>
        /// Once a GIF is rejected for its resolution this becomes false, and every later
        /// OnUpdateGifEx call returns at once. Nothing here sets it back to true.
        /// </summary>
        private bool isSupportPlayGif = true;
        /// <summary>
        /// Texture built from image bytes. It is owned here, and DestroyOwnedTexture destroys it
        /// before a replacement is made.
        /// </summary>
        private Texture2D ownTexture;

        private Controller typeCtrl;
        private GTextField labelCount;
        private GTextField fileName;
        private Controller uiStyleController;

        /// <summary>
        /// Raised with the new index after a navigation click, before that image is loaded.
        /// </summary>
        public System.Action<int> OnIndexChanged;

        public ImageViewer(Window Window, GComponent component)
        {
            window = Window;
            var safeArea = component.GetChild("safeArea").asCom;
            this.safeArea = safeArea;
            this.component = component;

            // Clicking the safe area closes the window. The loader's handler stops propagation, so
            // clicks on the image do not reach this handler.
            safeArea.onClick.Add(() => { window.Hide(); });

            loader = safeArea.GetChild("loader").asLoader;
            btnNext = component.GetChild("btnNext");
            btnPrevious = component.GetChild("btnPrevious");
            typeCtrl = component.GetController("type");
            labelCount = component.GetChild("lblCount").asTextField;
            fileName = component.GetChild("title")?.asTextField;

            component.GetChild("btnNext").onClick.Add(OnNavigationButtonClicked);
            component.GetChild("btnPrevious").onClick.Add(OnNavigationButtonClicked);
            component.GetChild("btnNextShadow")?.onClick.Add(OnNavigationButtonShadowClicked);
            component.GetChild("btnPreviousShadow")?.onClick.Add(OnNavigationButtonShadowClicked);
            
            // 遵循新主题设计规范
            uiStyleController = component.GetController("uiStyle");

            // Toggles between fill and natural size only when the click lands on the image itself,
            // tested in the image's local space. Any click that passes the null and empty-bounds
            // checks is stopped, so clicks beside the image inside the loader do not close the
            // window either. With no image, the click bubbles up and closes it.
            loader.onClick.Add((EventContext context) =>
            {
                if (loader.image == null)
                {
                    return;
                }

                var boundsRect = loader.image.GetBounds(loader.image);
                if (boundsRect.width == 0 || boundsRect.height == 0)
                {
                    return;
                }

                var pt = (Vector2)loader.image.WorldToLocal(HitTestContext.worldPoint, HitTestContext.direction);
                if (boundsRect.Contains(pt))
                {
                    ToggleFitSize();
                }
                context.StopPropagation();
                
            });
            // Keeps the loader centred whenever its size changes, including the resizes made by
            // Update and ToggleFitSize.
            loader.onSizeChanged.Add(() => { UpdateLoader(); });
        }

        public void SetVisible(bool visible)
        {
            component.visible = visible;
            // Removing before adding keeps a single subscription however often this is called with
            // true.
            Stage.inst.beforeUpdate -= Update;
            if (visible) Stage.inst.beforeUpdate += Update;
        }

        public void SetImage(string url)
        {
            // Clearing images makes UpdateNavigationButtonStates use single-image mode.
            images = null;
            SetVisible(true);
            SetImagePrivate(url);
            UpdateLoader();
        }

        public void SetImages(string[] urls, string current)
        {
            images = urls;
            // current must be an element of urls. Otherwise IndexOf returns -1 and the indexing
            // below throws.
            currentIndex = System.Array.IndexOf(urls, current);
            SetVisible(true);
            SetImagePrivate(urls[currentIndex]);
            UpdateLoader();
        }

        public void SetLocalImages(string[] paths, string current)
        {
            localImgsDatas.Clear();
            images = paths;
            currentIndex = System.Array.IndexOf(paths, current);
            isLocalUrl = true;
            // The navigation buttons are shown only when there are two or more paths.
            bool exist = paths != null && paths.Length > 1;
            btnNext.visible = exist;
            btnPrevious.visible = exist;

            SetVisible(true);
            SetImagePrivate(paths[currentIndex]);
            UpdateLoader();
        }

        public void SetImage(byte[] bytes)
        {
            images = null;
            DestroyOwnedTexture();
            // The 2×2 size is only a starting point. LoadImage replaces the texture's size and
            // contents with the decoded image.
            ownTexture = new Texture2D(2, 2);
            ownTexture.LoadImage(bytes);
            SetVisible(true);
            loader.texture = new NTexture(ownTexture);
            // Setting true and then toggling leaves isFitSize false. Each new image therefore
            // starts in natural-size mode, with contentSize reset to zero so Update lays it out.
            isFitSize = true;
            ToggleFitSize();

            UpdateNavigationButtonStates();
            UpdateLoader();
        }
        
        /// <summary>
        /// GIF playback state: the raw file, a decoder stream created on the first tick, the reused
        /// frame texture, the delay before the next frame (0.033 s at first, then each frame's own
        /// delay), and the time of the last frame.
        /// </summary>
        byte[] gifDatas;
        GifDecoder.GifStream gifStream = null;
        Texture2D frameTexture2D;
        float frameWaitTime = 0.033f;
        float m_last_gif_update_time = 0;
        public void SetGif(byte[] bytes)
        {
            // SetImage runs first, so DestroyOwnedTexture there still sees the previous isGif
            // value. It frees an earlier GIF's frame texture and stream before isGif is set for
            // this one.
            SetImage(bytes);
            
            isGif = true;
            gifDatas = bytes;
            
        }

        // 图像分辨率
        int hightMaxResolution = 1920 * 1280; // 2.5MP
        /// <summary>
        /// Pixel-count caps for GIF frames: 1920×1280 = 2,457,600 on any device, and 400×300 =
        /// 120,000 on low-memory devices.
        /// </summary>
        int lowMaxResolution = 400 * 300; // 120kp
        
        /// <summary>
        /// When set, Update gives the loader a fixed size clamped into rangeX and rangeY instead of
        /// fitting it to the safe area's width. Cleanup turns this off and restores these defaults.
        /// </summary>
        bool useClampRange = false;

        Vector2 rangeX = new Vector2(0, 1920);

        Vector2 rangeY = new Vector2(0, 1080);
        public void SetClampRange(Vector2 xRange, Vector2 yRange)
        {
            useClampRange = true;
            rangeX = xRange;
            rangeY = yRange;
        }
        
        /// <summary>
        /// 遵循新主题设计规范
        /// </summary>
        private bool isNewUIStyle = false;
        /// <summary>
        /// The flag is stored only when the component has a uiStyle controller. Without one, the
        /// navigation buttons keep full alpha.
        /// </summary>
        public void SetUIStyle(bool isNewUI)
        {
            if (uiStyleController != null)
            {
                isNewUIStyle = isNewUI;
                uiStyleController.selectedIndex = isNewUI ? 1 : 0;
            }
        }

        /// <summary>
        /// Called from Update while isGif is true. It shows at most one frame per call, and only
        /// after the current frame's delay has passed since the last one.
        /// </summary>
        private void OnUpdateGifEx()
        {
            if(!isSupportPlayGif)
            {
                return;
            }
            
            // 控制播放频率
            if(gifDatas==null)
            {
                return;
            }
            if (Time.realtimeSinceStartup - m_last_gif_update_time < frameWaitTime)
            {
                return;
            }
            m_last_gif_update_time = Time.realtimeSinceStartup;
            
            
            // Gif播放逻辑
            if (gifDatas != null && gifStream == null)
            {
                gifStream = new GifDecoder.GifStream(gifDatas);
            }

            // Advance an image toekn
            while (gifStream.HasMoreData)
            {
                switch (gifStream.CurrentToken)
                {
                    case GifDecoder.GifStream.Token.Image:
                        GifDecoder.GifImage gifImage = gifStream.ReadImage();

                        // Create or resize our frame texture.
                        frameWaitTime = gifImage.DelaySeconds;
                        // The texture is sized from the GIF header once. For example, a 500×400
                        // GIF has 200,000 pixels: over the low-memory cap but under the general
                        // one, so only low-memory devices hide the window and show the message.
                        if (frameTexture2D == null)
                        {
                            // 防止异常Gif导致高内存
                            if(gifStream.Header.width*gifStream.Header.height>lowMaxResolution && DeviceInfo.LowMemoryDevice)
                            {
                                window.Hide();
                                isSupportPlayGif = false;
                                UIModule.MsgBox(I18NEx.Str("Tips"), "GIF分辨率过高，当前设备无法播放！", MsgBoxType.OK);
                                return;
                            }
                            if(gifStream.Header.width*gifStream.Header.height>hightMaxResolution)
                            {
                                window.Hide();
                                isSupportPlayGif = false;
                                UIModule.MsgBox(I18NEx.Str("Tips"), "GIF分辨率过高，当前设备无法播放！", MsgBoxType.OK);
                                return;
                            }
                            
                            // Later frames overwrite this texture's pixels, so each frame's
                            // colours are written into a texture of the header's size.
                            frameTexture2D = new Texture2D(gifStream.Header.width, gifStream.Header.height,
                                TextureFormat.RGB24, false);
                        }

                        // Copy frame data onto texture buffer.
                        frameTexture2D.SetPixels32(gifImage.colors);
                        frameTexture2D.Apply();

                        // Show the frame.
                        loader.texture = new NTexture(frameTexture2D);
                        return;
                    case GifDecoder.GifStream.Token.Comment:
                        string comment = gifStream.ReadComment();
                        Debug.Log(comment);
                        continue;
                    default:
                        gifStream.SkipToken();
                        continue;
                }
            }

            // With no data left, Reset is called on the stream, so a later tick reads frames again
            // through this loop.
            gifStream.Reset(false, true);
            
        }
        
        /// <summary>
        /// Called on removal. isGif is cleared only after DestroyOwnedTexture, so GIF resources are
        /// still freed.
        /// </summary>
        public void Cleanup()
        {
            Stage.inst.beforeUpdate -= Update;
            DestroyOwnedTexture();
            localImgsDatas.Clear();
            isLocalUrl = false;
            isGif = false;
            
            useClampRange = false;
            rangeX = new Vector2(0, 1920);
            rangeY = new Vector2(0, 1080);
        }

        private void Update()
        {
            if (isGif)
            {
                OnUpdateGifEx();
            }
            // Layout runs only in natural-size mode and only when the source size differs from
            // contentSize, so it happens once per new image rather than on every tick.
            if (!isFitSize)
            {
                if (contentSize.x != loader.sourceWidth || contentSize.y != loader.sourceHeight)
                {
                    if (useClampRange)
                    {
                        // A GIF whose source is still under 10×10 is skipped without updating
                        // contentSize, so the check repeats on later ticks until a larger frame
                        // size appears.
                        bool isDefaultGifSize = isGif && loader.sourceWidth < 10 && loader.sourceHeight < 10;
                        if (isDefaultGifSize)
                        {
                            return;
                        }
                        // Example: a 2500×500 source with the default ranges (0–1920, 0–1080)
                        // gives 1920×500, and the loader scales the image into that box.
                        int x = Mathf.Clamp(loader.sourceWidth, (int)rangeX.x, (int)rangeX.y);
                        int y = Mathf.Clamp(loader.sourceHeight, (int)rangeY.x, (int)rangeY.y);
                        contentSize = new Vector2I(x, y);

                        safeArea.width = contentSize.x;
                        safeArea.height = contentSize.y;
                        loader.width = contentSize.x;
                        loader.height = contentSize.y;
                        loader.fill = FillType.Scale;
                        return;
                    }
                    else
                    {
                        contentSize = new Vector2I(loader.sourceWidth, loader.sourceHeight);

                        // 图像分辨率较小时，使用图像分辨率
                        if (contentSize.x < safeArea.width)
                        {
                            loader.autoSize = true;
                        }
                        else
                        {
                            loader.autoSize = false;
                            loader.width = safeArea.width;
                            loader.height = loader.width * loader.sourceHeight / loader.sourceWidth;
                            loader.fill = FillType.ScaleFree;
                        }
                    }
                }
            }
        }
        

        /// <summary>
        /// Centres the loader, but pins a loader taller than the safe area to the top and scrolls
        /// the safe area back up, so a tall image starts at its upper edge.
        /// </summary>
        private void UpdateLoader()
        {
            loader.Center();
            if (loader.height > safeArea.height)
            {
                loader.y = 0;
            }

            if (safeArea.scrollPane != null)
            {
                safeArea.scrollPane.percY = 0;
            }
        }

        /// <summary>
        /// Remote URLs go straight to the loader and are never treated as GIFs. Local files are
        /// read once, cached under currentIndex and decoded into ownTexture. A .gif file is also
        /// kept as gifDatas for frame playback. A failed read is logged, and the fit-size and
        /// navigation steps below still run.
        /// </summary>
        private void SetImagePrivate(string url)
        {
            if (!isLocalUrl)
            {
                isGif = false;
                loader.url = url;
            }
            else
            {
                // isGif is set before DestroyOwnedTexture, so the GIF cleanup there follows the
                // new file's type.
                isGif = Path.GetExtension(url).ToLower() == ".gif";
                try
                {
                    var bytes = localImgsDatas.ContainsKey(currentIndex) ? localImgsDatas[currentIndex] : null;
                    if (bytes == null)
                    {
                        bytes = File.ReadAllBytes(url);
                        localImgsDatas[currentIndex] = bytes;
                    }

                    DestroyOwnedTexture();
                    ownTexture = new Texture2D(2, 2);
                    ownTexture.LoadImage(bytes);
                    loader.texture = new NTexture(ownTexture);
                    gifDatas = isGif ? bytes : null;
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e);
                }

                if (fileName != null)
                {
                    fileName.text = Path.GetFileNameWithoutExtension(url);
                }
            }

            isFitSize = true;
            ToggleFitSize();
            UpdateNavigationButtonStates();
        }

        private void ToggleFitSize()
        {
            // Fill mode sizes the loader to the safe area with uniform scaling. Leaving fill mode
            // zeroes contentSize so that Update lays out the natural size again.
            isFitSize = !isFitSize;
            if (isFitSize)
            {
                loader.autoSize = false;
                loader.size = safeArea.size;
                loader.fill = FillType.Scale;
                if (loader.sourceWidth != 0 && loader.sourceHeight != 0)
                {
                    // Subtracts the image's offset inside the loader on both sides. Example: a
                    // 1000×800 safe area with the image at (50, 0) gives a 900×800 loader.
                    var res = loader.image;
                    loader.width -= res.x * 2;
                    loader.height -= res.y * 2;
                }
            }
            else
            {
                contentSize = Vector2I.zero;
            }
        }

        /// <summary>
        /// There is no bounds check here. The index relies on UpdateNavigationButtonStates
        /// disabling Next on the last image and Previous on the first.
        /// </summary>
        private void OnNavigationButtonClicked(EventContext context)
        {
            if (btnNext == context.sender)
            {
                ++currentIndex;
            }
            else if (btnPrevious == context.sender)
            {
                --currentIndex;
            }

            OnIndexChanged?.Invoke(currentIndex);

            SetImagePrivate(images[currentIndex]);
            UpdateNavigationButtonStates();

            context.StopPropagation();
        }

        /// <summary>
        /// Stops clicks on the shadow buttons from bubbling further.
        /// </summary>
        private void OnNavigationButtonShadowClicked(EventContext context)
        {
            context.StopPropagation();
        }

        /// <summary>
        /// typeCtrl page 1 is the multi-image layout. Example: at index 0 of 5 the label reads
        /// "1/5", Previous is disabled and Next is enabled. In the new style, a disabled button
        /// also fades to 0.35 alpha. With one image or none, only the controller changes.
        /// </summary>
        private void UpdateNavigationButtonStates()
        {
            bool multiMode = images != null && images.Length > 1;
            typeCtrl.selectedIndex = multiMode ? 1 : 0;
            if (multiMode)
            {
                btnNext.enabled = currentIndex < images.Length - 1;
                btnNext.alpha = 1;
                btnPrevious.enabled = currentIndex > 0;
                btnPrevious.alpha = 1;
                labelCount.text = $"{currentIndex + 1}/{images.Length}";

                // 遵循新主题设计规范
                if (isNewUIStyle)
                {
                    btnNext.alpha = currentIndex < images.Length - 1 ? 1 : 0.35f;
                    btnPrevious.alpha = currentIndex > 0 ? 1 : 0.35f;
                }
            }
        }

        /// <summary>
        /// Always releases ownTexture. When isGif is true, it also destroys the loader's current
        /// native texture, the frame texture and the decoder stream, and nulls gifDatas so that GIF
        /// ticks stop.
        /// </summary>
        private void DestroyOwnedTexture()
        {
            if (null != ownTexture)
            {
                UnityEngine.Object.Destroy(ownTexture);
                ownTexture = null;
            }
            
            // 清理Gif资源
            if(isGif)
            {
                if(loader.texture!=null)
                {
                    if(loader.texture.nativeTexture!=null)
                    {
                        UnityEngine.Object.Destroy(loader.texture.nativeTexture);
                    }
                    
                    loader.texture = null;
                }
                if(frameTexture2D!=null)
                {
                    UnityEngine.Object.Destroy(frameTexture2D);
                    frameTexture2D = null;
                }
                gifDatas = null;
                gifStream?.Dispose();
                gifStream = null;
            }
        }
    }
}
