/*
 * Drives a popup that shows one collectible role card and lets the user unlock it with coins.
 * OnRegister reads a ProductInfo from the clicked tab, fills in the price and usage text, and
 * flies the card from the tab's position to the screen center and back with DOTween. Owned cards
 * flip and then cycle through cached role textures on each update tick. Unowned, affordable cards
 * shake to prompt a purchase. A purchase sends a coin-exchange request, plays shake and Spine
 * unlock effects, and reveals the use button, which opens free creation. mCurrentState blocks
 * background-close until animations finish, and OnRemove resets everything for the next open.
 */
using DG.Tweening;
using FairyGUI;
using IDEGUI.Data;
using LitJson;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using Scripts.Application;
using Config;
using static Config.RoleInfo;

namespace Scripts.Hotfix
{
    [View("PopupCollectionUnlock.Collection")]
    public class PopupCollectionUnlockMediator:VeryMediator
    {
        /// <summary>
        /// UI handles are resolved once in OnCreate and reused on every OnRegister, so they must
        /// not be replaced per product.
        /// </summary>
        private GTextField mUseNum;
        private GTextField mCoinNum;
        private GTextField mPrice;
        private GButton mBtnUnlock;
        private GButton mBtnUse;
        private GImage mFlipLight;
        private GComponent mPageItem;
        private Controller mCardStateController;
        private GGroup mGroupInfo;
        private Controller loadingController;
        private Controller mOperationCotroller;
        private GLoader3D mUnlockLoader;
        private GLoader3D mShineLoader;
        private GLoader mIconLoader;
        private Transition mBgFadein;

        /// <summary>
        /// Comes from the tab's data in OnRegister. PurchaseAsync changes isHad and buyNum on this
        /// same instance, so the object held by the tab sees the change too.
        /// </summary>
        private ProductInfo product;

        private Sequence mSequenceTweenIn;
        private Sequence mSequenceUnlock;
        private Tweener mTweenRemindShake;

        /// <summary>
        /// The item's layout position and scale, captured in OnCreate. TweenIn, TweenUnlockShake
        /// and the flip all return the card to these values.
        /// </summary>
        private Vector2 originalItePos;
        private Vector2 originalItemScale;

        private UISpineLoader mSpineLoaderUnlock;
        private UISpineLoader mSpineLoaderShine;

        /// <summary>
        /// State for the owned-role frame cycle. animationUpdateTime counts down, and
        /// playingFrameAnimation stays false until an intro or unlock animation completes.
        /// </summary>
        private int animationFrame = 0;
        private float animationUpdateTime = 0;
        private bool playingFrameAnimation = false;
        private const float animationInterval = 0.2f;


        private AppProxy mAppProxy;

        /// <summary>
        /// Frames for the owned-role cycle, filled asynchronously by CacheTextures. Their order
        /// follows the order the callbacks arrive, not the Md5 index order.
        /// </summary>
        private List<NTexture> mCacheTextures = new List<NTexture>();


        public override string MediatorName
        {
            get { return "PopupCollectionUnlockMediator";}
        }

        private PopupWindow window => ViewComponent as PopupWindow;
        /// <summary>
        /// Only TweenComplete is tested (in OnBgClick); the other values mark the running animation
        /// phase.
        /// </summary>
        PopupCollectionUnlockMediator.State mCurrentState = PopupCollectionUnlockMediator.State.OnStart;
        CollectionPageMediator mCollectionPageMediator;
        Config.RoleInfo roleInfo;
        /// <summary>
        /// Runs once for the view. Close and background clicks use Set, which replaces any earlier
        /// handler, while the two buttons use Add.
        /// </summary>
        public override void OnCreate()
        {
            mUseNum = window.contentPane.GetChild("use_num").asTextField;
            mCoinNum = window.contentPane.GetChild("coin_num").asTextField;
            mBtnUnlock = window.contentPane.GetChild("btn_unlock").asButton;
            mBtnUse = window.contentPane.GetChild("btn_use").asButton;
            
            ViewComponent.MakeFullScreen();
            mPageItem = window.contentPane.GetChild("item").asCom;
            mCardStateController = window.contentPane.GetController("card_state");
            mGroupInfo = window.contentPane.GetChild("group_info").asGroup;
            mFlipLight = window.contentPane.GetChild("light").asImage;
            
            window.contentPane.GetChildByPath("top_bar.close").asLoader.onClick.Set(OnCloseClick);
            loadingController = mPageItem.GetController("loading_state");
            mOperationCotroller = window.contentPane.GetController("operation");
            mUnlockLoader = window.contentPane.GetChild("unlock_3dLoader").asLoader3D;
            mShineLoader = window.contentPane.GetChild("shine_3dLoader").asLoader3D;
            mPrice = mBtnUnlock.GetChild("title").asTextField;
            mIconLoader = mPageItem.GetChildByPath("icon.image").asLoader;//图片加载后的图标
            mBgFadein = window.contentPane.GetTransition("bg_fadein");
            window.contentPane.GetChild("bg").asGraph.onClick.Set(OnBgClick);
            mShineLoader.onClick.Set(OnBgClick);
            mBtnUnlock.onClick.Add(OnUnlockClick);
            mBtnUse.onClick.Add(OnUseClick);
            window.onShowAnimation = (PopupWindow win) => {
            };
            originalItemScale = mPageItem.scale;
            originalItePos = mPageItem.position;
            mFlipLight.alpha = 0;
            // Preloaded here because OnPurchaseSuccess plays this clip as soon as the server
            // confirms a purchase.
            AudioModule.LoadSound("audio/unlock_role.mp3");
            mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
        }
        /// <summary>
        /// Expects args[0] to be a GComponent whose data is a ProductInfo. All per-product state is
        /// reset here because the same mediator instance serves every open.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            mCollectionPageMediator = Facade.RetrieveMediator("CollectionPageMediator") as CollectionPageMediator;
            mCurrentState = PopupCollectionUnlockMediator.State.OnStart;
            mBgFadein.Play();
            playingFrameAnimation = false;
            animationFrame = 0;
            // Starting at the full interval means the first frame swap happens 0.2s after
            // playingFrameAnimation turns on.
            animationUpdateTime = animationInterval;
            // Paired with the unsubscribe in OnRemove; without it, UpdateAnimation would keep
            // running after close.
            AppModule.onUpdate += OnUpdate;
            mCoinNum.text = DataUser.GlobalTotalCoin.ToString();
            // Index 1 while browsing; OnUnlockClick switches to 0 once a purchase request is sent.
            mOperationCotroller.selectedIndex = 1;
            GComponent tab = args[0] as GComponent;
            product = tab.data as ProductInfo;
            mCardStateController.SetSelectedIndex(product.isHad ? 1 : 0);
            loadingController.SetSelectedIndex(1);

            // Owned cards send the show event now. Unowned cards send the same event only after
            // unlocking, in TweenUnlockShake.
            if (product.isHad)
            {
                var properties = mAppProxy.BuildCommonTrackProperties();
                properties["character_id"] = product.productId;
                SensorsAnalytics.SensorsDataAPI.Track("Charactercollection_creation_show", properties);
            }
            mPrice.text = $"{product.price}解锁";
            mUseNum.text = $"- {product.buyNum}人已使用 -";
            // For example, price 100 with 80 coins greys the button. The grayed flag also decides
            // in OnTweenInComplete whether the remind shake starts.
            mBtnUnlock.grayed = DataUser.GlobalTotalCoin < product.price;

            mCollectionPageMediator.RenderItem(mPageItem, product, 0.93f);
            // Replaces the icon with the product's main image once it arrives. That may happen
            // during or after TweenIn.
            mCollectionPageMediator.RequestImageAsync(product.md5, (string md5, Texture texture) =>
            {
                mIconLoader.texture = new NTexture(texture);
            });

            // Converts the tab's origin into the item parent's space so the card appears to fly
            // out from the tapped tab.
            Vector2 globalPos = tab.LocalToGlobal(Vector2.zero);
            Vector2 localPos = mPageItem.parent.GlobalToLocal(globalPos);
            TweenIn(localPos);
            // Async and not awaited, so frames may still be arriving when the frame cycle starts;
            // UpdateAnimation just uses whatever is in the list.
            CacheTextures();
        }
        /// <summary> 动画播放 </summary>
        void OnUpdate()
        {
            UpdateAnimation();
        }
        /// <summary>
        /// Selects the role entry whose first md5 matches product.md5, falling back to entry 0 when
        /// none matches. It then requests every md5 image of that role, keeping only the results
        /// that still belong to it.
        /// </summary>
        async void CacheTextures()
        {
            DisposeCacheTextures();
            var info = await DataManager.Instance.Materials.GetMaterialsByType(RoleType.Role);
            roleInfo = info.Infos(0).Value;
            for (int i = 0; i < info.InfosLength; i++)
            {
                Config.RoleInfo data = info.Infos(i).Value;
                if(data.Md5(0).Equals(product.md5))
                {
                    roleInfo = data;
                    break;
                }
            }
            for (int i = 0; i < roleInfo.Md5Length; i++)
            {
                mCollectionPageMediator.RequestImageAsync(roleInfo.Md5(i), (string md5, Texture texture) =>
                {
                    // roleInfo may be replaced by a later open before old requests return, so only
                    // md5s of the current role are added.
                    if(IsBelongThisProduct(md5))//防止回调数据错误
                    {
                        mCacheTextures.Add(new NTexture(texture));
                    }
                });
            }
        }
        /// <summary>
        /// With 0.2s per step and 4 cached textures, frames 0 to 3 show for 0.2s each. After frame
        /// 3 the index wraps to 0 and the timer is set to 0.8s, so the last frame is held longer
        /// before the loop restarts. With an empty list the timer just resets every 0.2s and
        /// nothing changes.
        /// </summary>
        void UpdateAnimation()
        {
            if (playingFrameAnimation && animationUpdateTime > 0)
            {
                animationUpdateTime -= Time.deltaTime;
                if (animationUpdateTime <= 0)
                {
                    animationUpdateTime = animationInterval;
                    if (animationFrame < mCacheTextures.Count)
                    {
                        mIconLoader.texture = mCacheTextures[animationFrame++];
                        if (animationFrame >= mCacheTextures.Count)
                        {
                            animationFrame = 0;
                            animationUpdateTime = 0.8f;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Scans every md5 of the current roleInfo with no early exit and returns true if any entry
        /// equals the given md5.
        /// </summary>
        bool IsBelongThisProduct(string md5)
        {
            bool isHad = false;
            for (int i = 0; i < roleInfo.Md5Length; i++)
            {
                if (roleInfo.Md5(i).Equals(md5))
                {
                    isHad = true;
                }
            }
            return isHad;
        }

        void DisposeCacheTextures()
        {
            mCacheTextures.Clear();
        }
        /// <summary> 持续加载动画 </summary>
        void TweenIn(Vector2 startPos)
        {
            mCurrentState = PopupCollectionUnlockMediator.State.TweeningIn;
            mPageItem.alpha = 0;
            mPageItem.scale = Vector2.one;
            mPageItem.position = startPos;
            mGroupInfo.alpha = 0;

            //参数
            float alphaDuration = 0.1f;         //透明度变化动画时间

            float scaleDuration = 0.3f;        //中部变化动画时间
            float positionDuration = 0.3f;        //位置变化动画时间
            float nextAnimationDely = 0.3f;     //每段动画之间所需时间
            // Makes the centered card stop 30 units lower on y than the exact screen center.
            Vector2 positionOffset = new Vector2(0, 30);
            Vector2 brandScale = Vector2.one * 1.7f;        //中部放大的比例

            //中央位置
            Vector2 rawPos = new Vector2(Screen.width / 2f, Screen.height / 2f);
            // The screen center is in global coordinates, so it is converted into the same parent
            // space as mPageItem.position.
            Vector2 targetPos = mPageItem.parent.GlobalToLocal(rawPos);

            mSequenceTweenIn = DOTween.Sequence();

            //透明度提升
            mSequenceTweenIn.Append(DOTween.To((alpha) => { mPageItem.alpha = alpha; },
                0, 1, alphaDuration).SetEase(Ease.Linear));

            //中部放大
            mSequenceTweenIn.Append(DOTween.To(() => new Vector2(mPageItem.position.x, mPageItem.position.y), (v) => mPageItem.position = v,
                targetPos + positionOffset, positionDuration).SetEase(Ease.Linear));
            mSequenceTweenIn.Join(DOTween.To(() => mPageItem.scale, (v) => mPageItem.scale = v,
                brandScale, positionDuration).SetEase(Ease.Linear));


            mSequenceTweenIn.Append(DOTween.To(() => new Vector2(mPageItem.position.x, mPageItem.position.y), (v) => mPageItem.position = v,
              originalItePos, nextAnimationDely).SetEase(Ease.Linear));

            //新解锁角色加入翻转动画
            if (product.isHad)
            {
                // Flip timing with a 0.3s last step: x-scale shrinks to 0 over 0–0.15s. The light
                // fades in over 0.05–0.15s, peaking when the card is edge-on, and fades out over
                // 0.15–0.25s. The x-scale then grows back over 0.15–0.3s.
                mSequenceTweenIn.Join(DOTween.To(() => mPageItem.scale, (v) => mPageItem.scale = v,
                    new Vector2(0, originalItemScale.y), nextAnimationDely / 2));

                float duration = scaleDuration / 3;
                mSequenceTweenIn.Join(DOTween.To((alpha) => { mFlipLight.alpha = alpha; },
                    0, 1, duration).SetEase(Ease.Linear).SetDelay(nextAnimationDely / 2 - duration));
                mSequenceTweenIn.Join(DOTween.To((alpha) => { mFlipLight.alpha = alpha; },
                   1, 0, duration).SetEase(Ease.Linear).SetDelay(nextAnimationDely / 2));
                mSequenceTweenIn.Join(DOTween.To(() => mPageItem.scale, (v) => mPageItem.scale = v,
                   originalItemScale, nextAnimationDely / 2).SetDelay(nextAnimationDely / 2));
            }
            else
            {
                // Unowned cards skip the flip and simply ease back to the layout scale over the
                // full 0.3s.
                mSequenceTweenIn.Join(DOTween.To(() => mPageItem.scale, (v) => mPageItem.scale = v,
                  originalItemScale, nextAnimationDely).SetEase(Ease.Linear));
            }
            mSequenceTweenIn.Join(DOTween.To((alpha) => { mGroupInfo.alpha = alpha; },
               0, 1, nextAnimationDely).SetEase(Ease.Linear));
            // OnTweenInComplete is what moves the state to TweenComplete and enables the frame
            // cycle or the shake.
            mSequenceTweenIn.onComplete = OnTweenInComplete;
            mSequenceTweenIn.Play();
        }
        /// <summary> 持续加载动画播放完成后逻辑处理 </summary>
        void OnTweenInComplete()
        {
            mCurrentState = State.TweenComplete;
            if (product.isHad)
            {
                playingFrameAnimation = true;
            }
            else
            {
                if (!mBtnUnlock.grayed)
                {
                    TweenRemindShake();
                }
            }
        }

        /// <summary> 持续引导节点抖动，引导点击解锁 </summary>
        void TweenRemindShake()
        {
            Vector3[] values = new Vector3[]
            {
                new Vector3(0f,0f,10f),
                new Vector3(0f,0f,-8f),
                new Vector3(0f,0f,6f),
                new Vector3(0f,0f,-3f),
                new Vector3(0f,0f,0f)
            };
            float[] durations = new float[]
            {
                0.1f,
                0.15f,
                0.12f,
                0.1f,
                0.05f
            };
            mTweenRemindShake = DOTween.ToArray(() =>
            {
                // DOTween.ToArray works on Vector3, so rotation is carried in z and the other
                // components are ignored.
                return new Vector3(0, 0, mPageItem.rotation);
            }, (v) =>
            {
                mPageItem.rotation = v.z;
            }, values, durations).SetEase(Ease.Linear).SetDelay(1);
            mTweenRemindShake.onComplete = TweenRemindShake;
            mTweenRemindShake.Play();
        }
        /// <summary> 购买成功之后的解锁动画 </summary>
        void TweenUnlockShake()
        {
            mCurrentState = State.TweenUnlocking;
            mUnlockLoader.visible = true;
            mSpineLoaderUnlock = UISpineLoader.LoadSpine(mUnlockLoader, "prefab/eff_collect_jiesuo.prefab", 0.95f, (GameObject spine) =>
            {
                var skeletonAnimation = spine?.GetComponent<Spine.Unity.SkeletonAnimation>();
                skeletonAnimation.AnimationState.ClearTrack(0);
                skeletonAnimation.AnimationState.SetAnimation(0, "animation", false);
            }, true);//面板资源使用独立Canvas, 需要调整SpineLoader的渲染优先级

            mSequenceUnlock = DOTween.Sequence();
            mTweenRemindShake.Kill();
            mPageItem.rotation = 0f;

            Vector3[] values = new Vector3[]
            {
                new Vector3(0f,0f,15f),
                new Vector3(0f,0f,-13f),
                new Vector3(0f,0f,12f),
                new Vector3(0f,0f,-10f),
                new Vector3(0f,0f,9f),
                new Vector3(0f,0f,-8f),
                new Vector3(0f,0f,8f),
                new Vector3(0f,0f,-8f),
                new Vector3(0f,0f,8f),
                new Vector3(0f,0f,-8f),
                new Vector3(0f,0f,8f),
                new Vector3(0f,0f,-8f),
                new Vector3(0f,0f,8f),
                new Vector3(0f,0f,-8f),
                new Vector3(0f,0f,8f),
                new Vector3(0f,0f,-8f),
                new Vector3(0f,0f,0f)
            };
            float[] durations = new float[]
            {
                0.1f,
                0.16f,
                0.13f,
                0.1f,
                0.08f,
                0.06f,
                0.04f,
                0.04f,
                0.03f,
                0.03f,
                0.03f,
                0.03f,
                0.03f,
                0.03f,
                0.03f,
                0.02f,
                0.02f
            };

            for (int i = 0; i < values.Length; i++)
            {
                // Turns the z offsets into absolute keyframes from the current position. For y=500
                // the card moves to 515, 487, 512, and so on, ending back at 500.
                values[i] = new Vector3(mPageItem.position.x, mPageItem.position.y + values[i].z);
            }

            Tweener tweenRoleUnlock = DOTween.ToArray(() =>
            {
                return mPageItem.position;
            }, (v) =>
            {
                mPageItem.position = v;
            }, values, durations).SetEase(Ease.Linear);

            // The 17 durations add up to 0.96s, so the shrink to originalItemScale/1.1 lasts
            // exactly as long as the bounce.
            float tallDuration = 0;
            foreach (var duration in durations)
            {
                tallDuration += duration;
            }
            mSequenceUnlock.onComplete = OnUnlockTweenComplete;
            mSequenceUnlock.Append(tweenRoleUnlock);
            mSequenceUnlock.Join(DOTween.To(() => mPageItem.scale, (v) => mPageItem.scale = v,
               originalItemScale / 1.1f, tallDuration).SetEase(Ease.Linear));

            // OnStart runs when the 0.3s scale-back begins. That is when the card state switches
            // to unlocked and the shine effect starts, while the use button is hidden until
            // OnUnlockTweenComplete fades it in.
            mSequenceUnlock.Append(DOTween.To(() => mPageItem.scale, (v) => mPageItem.scale = v,
               originalItemScale, 0.3f).SetEase(Ease.Linear).OnStart(() =>
               {
                   mBtnUse.alpha = 0;
                   mCardStateController.selectedIndex = 1;
                   var properties = mAppProxy.BuildCommonTrackProperties();
                   properties["character_id"] = product.productId;
                   SensorsAnalytics.SensorsDataAPI.Track("Charactercollection_creation_show", properties);
                   mSpineLoaderShine = UISpineLoader.LoadSpine(mShineLoader, "prefab/jiesuo.prefab", 1.8f, (GameObject spine) =>
                   {
                       var skeletonAnimation = spine?.GetComponent<Spine.Unity.SkeletonAnimation>();
                       skeletonAnimation.AnimationState.ClearTrack(0);
                       skeletonAnimation.AnimationState.SetAnimation(0, "jiesuodonghua-xunhuan", true);
                   }, false);
               }));
            mSequenceUnlock.Play();
        }

        /// <summary>
        /// This sets the item's own card_state controller, which is separate from the popup-level
        /// one set during the sequence. It then fades in the use button over 0.3s, starts the frame
        /// cycle and re-enables background-close.
        /// </summary>
        void OnUnlockTweenComplete()
        {
            mPageItem.GetController("card_state").selectedIndex = 1;

            Tweener tweenUseButton = DOTween.To((alpha) => mBtnUse.alpha = alpha, 0, 1, 0.3f).SetEase(Ease.Linear);
            tweenUseButton.Play();

            playingFrameAnimation = true;
            mUnlockLoader.visible = false;
            mCurrentState = State.TweenComplete;
        }

        /// <summary> 申请购买解锁 </summary>
        public async void PurchaseAsync()
        {
            string url = WebAPI.Instance.strHost + "/mall-service/v1/goodsExchange";
            JsonData body = new JsonData();
            body["productId"] = product.productId;
            body["userId"] = mAppProxy.UserId;
            body["currencyType"] = "Coin";
            body["appClient"] = "IDE";


            string rsp = await HttpRequest.Instance.SendRequest(url, body, "POST", needCache: false, useCookie: true);
            Debug.Log("[PaidCharacter] purchase, url = " + url + ", response = " + rsp);

            JsonData ret = JsonMapper.ToObject(rsp);
            if (ret != null && ret.ContainsKey("errcode"))
            {
                int errcode = ret.ReadInt("errcode");
                if (errcode == 0)
                {
                    // Local ownership, usage count and coin total are updated from the known price
                    // instead of being re-read from the server.
                    product.isHad = true;
                    product.buyNum += 1;
                    DataUser.GlobalTotalCoin -= product.price;
                    OnPurchaseSuccess(product);
                }
                else
                {
                    string errMsg = ret.ReadString("errmsg", "");
                    if (string.IsNullOrEmpty(errMsg))
                    {
                        errMsg = "购买失败";
                    }
                    UIModule.MsgBox("", errMsg, MsgBoxType.Confirm);
                    VeryFS.Framework.App.Log.Debug($"[collectRole] 请求解锁角色 errcode={errcode} errmsg={errMsg}");
                }
            }
        }
        /// <summary> 购买成功播放翻转流光 </summary>
        /// <param name="product"></param>
        void OnPurchaseSuccess(ProductInfo product)
        {
            // The collection page reflects the unlock, the preloaded sound plays, and the unlock
            // animation runs in that order.
            mCollectionPageMediator.AddUnlockRoleEffect(product);
            VeryFS.Framework.Runtime.AudioModule.PlaySound("audio/unlock_role.mp3");
            TweenUnlockShake();
        }

        /// <summary>
        /// Clears any current free-creation selection, sets the creation type and sends the enter
        /// command with a fresh template. The role md5 is passed on through a static field on
        /// ScratchIDEProxy.
        /// </summary>
        void EnterFreeCreation()
        {
            HotLog.LogTrack(MediatorName, "enterMineFreeCreation");
            var freeCreationProxy = VeryFacade.Instance.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
            freeCreationProxy.CurFreeCreationType = HomepageCreationModel.Type.Scratch;
            freeCreationProxy.CurEnterMineFreeCreation = null;
            freeCreationProxy.CurEnterOtherFreeCreation = null;
            var baseQuestionTemplate = new Scratch2DMortonQuestionTemplate(null);
            VeryFacade.Instance.SendNotification("CMD_ENTER_FREE_CREATION", baseQuestionTemplate);
            ScratchIDEProxy.FreeCreationWillAddRoleMD5 = product.md5;
        }
        /// <summary>
        /// Background and shine clicks are ignored until the state is TweenComplete, so they cannot
        /// close the popup mid-animation; the close button always works.
        /// </summary>
        void OnBgClick()
        {
            if (mCurrentState != State.TweenComplete)
            {
                return;
            }
            window.Hide();
        }
        void OnCloseClick()
        {
            window.Hide();
        }
        /// <summary>
        /// Sends the click event and hides the popup before entering free creation with this
        /// product's role.
        /// </summary>
        void OnUseClick()
        {
            var properties = mAppProxy.BuildCommonTrackProperties();
            properties["character_id"] = product.productId;
            SensorsAnalytics.SensorsDataAPI.Track("Charactercollection_creation_click", properties);
            window.Hide();
            EnterFreeCreation();
        }
        /// <summary>
        /// The coin balance is checked again at click time rather than relying on the grayed flag.
        /// Affordable clicks send the purchase and switch the operation controller; otherwise a
        /// not-enough-coins hint appears.
        /// </summary>
        void OnUnlockClick()
        {
            if (mSequenceTweenIn.IsPlaying())//入场动画未结束期间，不响应
            {
                return;
            }
            if (product.price <= DataUser.GlobalTotalCoin)
            {
                var properties = mAppProxy.BuildCommonTrackProperties();
                properties["character_id"] = product.productId;
                SensorsAnalytics.SensorsDataAPI.Track("Charactercollection_purchase_click", properties);
                PurchaseAsync();
                mOperationCotroller.selectedIndex = 0;
            }
            else
            {
                Facade.ShowHint("金币不足");
            }
        }


        /// <summary>
        /// Kills all tweens and resets the alpha and rotation they change, so the next OnRegister
        /// starts from the layout state. It also disposes both Spine loaders and drops the icon and
        /// cached frames.
        /// </summary>
        public override void OnRemove()
        {
            base.OnRemove();
            AppModule.onUpdate -= OnUpdate;
            mSequenceTweenIn?.Kill();
            mSequenceUnlock.Kill();
            mTweenRemindShake?.Kill();
            mFlipLight.alpha = 0f;
            mPageItem.rotation = 0f;
            mPageItem.alpha = 1f;
            mBtnUse.alpha = 1f;
            mSpineLoaderUnlock?.Dispose();
            mSpineLoaderShine?.Dispose();
            
            mIconLoader.texture = null;
            DisposeCacheTextures();
        }
        /// <summary>
        /// Phases of the popup's animation lifecycle, in the order they are entered.
        /// </summary>
        enum State
        {
            OnStart = 0,
            TweeningIn = 1,
            TweenUnlocking = 2,
            TweenComplete = 3
        }

    }
}
