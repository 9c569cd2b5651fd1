/*
 * Drives one collection card from a ProductInfo. SetData stores the product, and Refresh shows the
 * name, the owned or unowned state and the grey filter, can start a Spine loading effect, and
 * fetches the static icon by md5. CacheTextures then finds the role whose first md5 matches the
 * product and fetches every frame of that role for a flipbook. UpdateAnimation, driven each frame
 * by the owner, steps through those frames. Icon loads and frame loads each have their own
 * CancellationTokenSource, so a new SetData drops late results of the previous product. Dispose
 * cancels both loads before releasing textures and the web helper.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Config;
using Cysharp.Threading.Tasks;
using FairyGUI;
using IDEGUI;
using IDEGUI.Data;
using Scripts.Application;
using Spine.Unity;
using Storage;
using UnityEngine;
using VeryFS.Framework.Utility;

namespace Scripts.Hotfix
{
    public class CollectionPageItem
    {
        private GComponent root;
        private GComponent content;
        private GTextField name;
        private GLoader icon;
        private Controller cardStateController;
        private Controller loadingStateController;
        private Controller canUnlockController;
        
        private GLoader3D loadingLoader;// loading动画
        
        /// <summary>
        /// Last icon texture received; _iconNTexture wraps it and is disposed whenever a new icon
        /// replaces it.
        /// </summary>
        private Texture textureT;
        private NTexture _iconNTexture;
        
        /// <summary>
        /// Index of the next frame in mCacheTextures to show; wraps back to 0 after the last frame.
        /// </summary>
        private int animationFrame = 0;
        /// <summary>
        /// Countdown in seconds to the next frame. UpdateAnimation only advances while this is
        /// above zero, so the initial 0 keeps the card static until SetData sets it to
        /// animationInterval.
        /// </summary>
        private float animationUpdateTime = 0f;
        private const float animationInterval = 0.2f;
        /// <summary>
        /// Extra gate set from outside through SetCanAnimation; frames advance only while it is
        /// true and the product is owned.
        /// </summary>
        private bool canAnimation = false;

        /// <summary>
        /// product is set by SetData and read by Refresh and CacheTextures; roleInfo is the role
        /// chosen by CacheTextures and is the reference set for IsBelongThisProduct.
        /// </summary>
        ProductInfo product;
        RoleInfo roleInfo;
        private WebRequestHelper mWebHelper;

        private UISpineLoader mSpineLoader;

        // 每个 item 各自维护自己的取消源，互不影响
        private CancellationTokenSource _iconLoadCts;
        private CancellationTokenSource _animLoadCts;

        /// <summary>
        /// Per-item md5 to Texture2D cache for frame downloads, filled only on success; entries
        /// outlive SetData calls, so showing the same role again reuses its frames without new
        /// requests.
        /// </summary>
        Dictionary<string, Texture2D> mCachedTextures = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Frames ready for UpdateAnimation, rebuilt in index order each time another frame
        /// arrives.
        /// </summary>
        List<NTexture> mCacheTextures = new List<NTexture>();

        /// <summary>
        /// Looks up the card's child components and controllers by name under "content"; every
        /// lookup assumes the FairyGUI component has those children.
        /// </summary>
        public CollectionPageItem(GComponent root)
        {
            content = root.GetChild("content").asCom;
            name = content.GetChild("name").asTextField;
            icon = content
                .GetChild("icon")
                .asCom.GetChild("image").asLoader;

            cardStateController = content.GetController("card_state");
            loadingStateController = content.GetController("loading_state");
            canUnlockController = content.GetController("can_unlock");

            loadingLoader = content.GetChild("3dLoader").asLoader3D;

            mWebHelper = new WebRequestHelper(ScratchIDEProxy.DataManagerInstance().IDEData.AssetHost);
        }

        /// <summary>
        /// Resolves which role matches the current product, then loads every frame texture of that
        /// role into mCacheTextures. Frames are kept in index order, whatever order they
        /// arrive in.
        /// </summary>
        private async void CacheTextures()
        {
            // 取消并重置动画加载 token
            _animLoadCts?.Cancel();
            // The old source is cancelled before being replaced, so frame requests still pending
            // for the previous product see a cancelled token after their await and never call
            // back.
            _animLoadCts?.Dispose();
            _animLoadCts = new CancellationTokenSource();
            var token = _animLoadCts.Token;

            // Runs before the await so that, until the first new frame arrives, UpdateAnimation
            // has no frames to show and cannot show frames of the previous product.
            DisposeCacheTextures();
            var roleInfos = await DataManager.Instance.Materials.GetMaterialsByType(RoleType.default_type);
            HotLog.Debug(
                $"CollectionPageItem.CacheTextures1 name={product.name} md5={product.name} roleInfos.InfosLength={roleInfos.InfosLength}");
            // Defaults to the first role so roleInfo has a value for the not-found log below.
            roleInfo = roleInfos.Infos(0).Value;
            var found = false;
            for (var i = 0; i < roleInfos.InfosLength; i++)
            {
                var info = roleInfos.Infos(i).Value;
                // Only a role's first md5 is compared with the product md5; the remaining md5
                // values are its frames.
                if (info.Md5(0).Equals(product.md5))
                {
                    HotLog.Debug($"CollectionPageItem.CacheTextures2 name={info.Name} md5={info.Md5(0)}");
                    roleInfo = info;
                    found = true;
                    break;
                }
            }

            if (found)
            {
                // Sized to the role's md5 count and filled by index, so frames land in their slots
                // regardless of completion order.
                var frames = new NTexture[roleInfo.Md5Length];
                for (var i = 0; i < roleInfo.Md5Length; i++)
                {
                    // Copied into a local so each callback captures its own index rather than the
                    // shared loop variable.
                    var index = i;
                    RequestImageAsync(roleInfo.Md5(i), token, (md5, texture) =>
                    {
                        // Ignores a frame whose md5 is not in the current roleInfo, which can be a
                        // different role by the time a callback runs.
                        if (IsBelongThisProduct(md5))
                        {
                            frames[index] = new NTexture(texture);
                            // The list is rebuilt from the array on every arrival. With 3 frames,
                            // if 0 and 2 arrive first the list is [f0, f2]; when 1 arrives it
                            // becomes [f0, f1, f2].
                            mCacheTextures.Clear();
                            foreach (var frame in frames)
                            {
                                if (frame != null)
                                {
                                    mCacheTextures.Add(frame);
                                }
                            }
                        }
                    });
                }
            }
            else
            {
                HotLog.Debug(
                    $"CollectionPageItem.CacheTextures3 not found, md51={product.md5} md52={roleInfo.Md5(0)}");
            }
        }

        /// <summary>
        /// Linear scan over every md5 of roleInfo; true if any of them equals the given md5.
        /// </summary>
        private bool IsBelongThisProduct(string md5)
        {
            var belongs = false;
            for (var i = 0; i < roleInfo.Md5Length; i++)
            {
                if (roleInfo.Md5(i).Equals(md5))
                {
                    belongs = true;
                }
            }

            return belongs;
        }

        /// <summary>
        /// Applies the look used for unowned products: contrast -1, brightness +0.5 and a light
        /// blue tint on the loader.
        /// </summary>
        void AddColorFilter(GLoader loader)
        {
            ColorFilter cf = new ColorFilter();
            cf.AdjustContrast(-1f);
            cf.AdjustBrightness(0.5f);
            cf.Tint(new Color(0.635f, 0.815f, 1f));
            loader.filter = cf;
        }

        /// <summary>
        /// Order matters: product must be set before Refresh, which returns early on a null
        /// product, and before CacheTextures, which reads product.md5. Resetting the countdown
        /// starts the flipbook timer.
        /// </summary>
        public void SetData(ProductInfo info, bool showLoading)
        {
            HotLog.Debug($"CollectionPageItem.SetData name={info.name} md5={info.md5} isHad={info.isHad}");
            product = info;
            Refresh(showLoading);
            CacheTextures();
            animationUpdateTime = animationInterval;
        }

        public void SetCanAnimation(bool b)
        {
            canAnimation = b;
        }

        /// <summary>
        /// Must be called every frame because it subtracts Time.deltaTime. With 3 cached frames it
        /// shows frame 0, 1 and 2 at 0.2 s intervals. After frame 2 the index returns to 0 and the
        /// next wait is 0.8 s.
        /// </summary>
        public void UpdateAnimation()
        {
            if (product.isHad && animationUpdateTime > 0 && canAnimation)
            {
                animationUpdateTime -= Time.deltaTime;
                if (animationUpdateTime <= 0)
                {
                    animationUpdateTime = animationInterval;
                    // With no frames cached yet, the countdown just restarts and the icon keeps
                    // whatever it shows.
                    if (animationFrame < mCacheTextures.Count)
                    {
                        icon.texture = mCacheTextures[animationFrame++];
                        if (!(animationFrame < mCacheTextures.Count))
                        {
                            animationFrame = 0;
                            animationUpdateTime = 0.8f;
                        }
                    }
                }
            }
        }

        public void Refresh(bool showLoading)
        {
            if (product == null)
            {
                return;
            }

            name.text = product.name;
            // card_state page 1 means owned, page 0 not owned.
            cardStateController.SetSelectedIndex(product.isHad ? 1 : 0);

            if (product.isHad)
            {
                ActiveNormalColor();
            }
            else
            {
                ActiveMonoColor();
            }

            // loading_state page 0 is loading; RequestImageAsync later switches it to 1 on success
            // or 2 on failure.
            loadingStateController.SetSelectedIndex(0);
            if (showLoading)
            {
                //添加loading动画
                mSpineLoader = UISpineLoader.LoadSpine(loadingLoader, "prefab/eff_collect_jiazai.prefab", 0.92f,
                    (spine) =>
                    {
                        var skeletonAnim = spine?.GetComponent<SkeletonAnimation>();
                        skeletonAnim.AnimationState.ClearTrack(0);
                        skeletonAnim.AnimationState.SetAnimation(0, "animation", true);
                    });
            }

            HotLog.Debug(
                $"CollectionPageItem.Refresh name={product.name} md5={product.md5} isHad={product.isHad}");

            RequestImageAsync(product.md5);
        }

        public void ActiveMonoColor()
        {
            AddColorFilter(icon);
        }

        public void ActiveNormalColor()
        {
            icon.filter = null;
        }

        /// <summary>
        /// Each call cancels and replaces the previous icon request, so only the latest md5 may
        /// update the icon.
        /// </summary>
        public async void RequestImageAsync(string md5)
        {
            _iconLoadCts?.Cancel();
            _iconLoadCts?.Dispose();
            _iconLoadCts = new CancellationTokenSource();
            var token = _iconLoadCts.Token;

            var assetLoader = mWebHelper.RequestImage(md5, token);
            var textureObj = await assetLoader.Task;
            HotLog.Debug($"CollectionPageItem.RequestImageAsync1 md5={md5}");

            // Checked after the await, so a response for a product that has already been replaced
            // does not overwrite the icon.
            if (token.IsCancellationRequested) return;

            textureT = textureObj != null ? textureObj.texture : null;
            if (textureT != null)
            {
                loadingStateController.SetSelectedIndex(1);
                // The loader is cleared before the old NTexture is disposed, so it never points at
                // a disposed texture.
                icon.texture = null;
                _iconNTexture?.Dispose();
                _iconNTexture = new NTexture(textureT);
                icon.texture = _iconNTexture;
            }
            else
            {
                loadingStateController.SetSelectedIndex(2);
            }
        }

        /// <summary>
        /// A cache hit calls onLoadDone synchronously, before this method returns. A failed
        /// download calls back with a null texture and is not cached, so a later call requests it
        /// again.
        /// </summary>
        private async void RequestImageAsync(string md5,
            CancellationToken token,
            Action<string, Texture2D> onLoadDone)
        {
            if (mCachedTextures.ContainsKey(md5))
            {
                onLoadDone.Invoke(md5, mCachedTextures[md5]);
            }
            else
            {
                var assetLoader = mWebHelper.RequestImage(md5, token);
                var texture = await assetLoader.Task;
                if (token.IsCancellationRequested) return;

                if (texture != null)
                {
                    mCachedTextures[md5] = texture.texture;
                    onLoadDone.Invoke(md5, texture.texture);
                }
                else
                {
                    onLoadDone.Invoke(md5, null);
                }
            }
        }

        /// <summary>
        /// Blanks the icon, rewinds the flipbook and empties the frame list; the md5 cache is kept.
        /// </summary>
        private void DisposeCacheTextures()
        {
            icon.texture = null;
            animationFrame = 0;
            mCacheTextures.Clear();
        }

        /// <summary>
        /// Both loads are cancelled first so any await that completes later returns early instead
        /// of writing to the released icon or textures.
        /// </summary>
        public void Dispose()
        {
            _iconLoadCts?.Cancel();
            _iconLoadCts?.Dispose();
            _iconLoadCts = null;
            _animLoadCts?.Cancel();
            _animLoadCts?.Dispose();
            _animLoadCts = null;
            icon.texture = null;
            _iconNTexture?.Dispose();
            _iconNTexture = null;
            DisposeCacheTextures();
            mWebHelper.Dispose();
            mSpineLoader?.Dispose();
            textureT = null;
        }
    }
}
