/*
 * Mediator for the collection page with two tabs: tab 0 is the creation page, delegated to
 * CollectionCreationPage, and tab 1 is a role list built from DataManager's product list. OnCreate
 * wires view children and handlers. OnRegister, which depends on those, fetches the model and web
 * helper, renders the list, subscribes to coin changes and requests data. Each list item is filled
 * by RenderItem, which loads its icon through an md5-keyed texture cache and shows a Spine loading
 * effect until the icon arrives. Red dots depend on the coin balance and the model's clicked
 * state. OnRemove unsubscribes, disposes Spine loaders and cancels in-flight image requests.
 */
using System;
using FairyGUI;
using Storage;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Runtime;
using VeryFS.BehaviorTree.Runtime;
using System.Collections.Generic;
using System.Threading;
using Config;
using IDEGUI;
using IDEGUI.Data;
using Scripts.Application;
using Spine.Unity;
using VeryFS.Framework.Utility;
using UnityEngine;

namespace Scripts.Hotfix
{
    [View("CollectionPage.Collection", LayerType.HomeBase)]
    public class CollectionPageMediator : VeryMediator

    {
        private GList mListRole;
        private GList mListTab;
        private GTextField mCoin;
        private GTextField mNoMore;
        private Controller platformCtrl;
        private Controller tabCtrl;
        
        /// <summary>
        /// ui_state pages are selected by UIState name, so the view must have pages named loading,
        /// normal, empty and error.
        /// </summary>
        private Controller mUIStateController;
        private GButton mBtnRetry;
        protected AppProxy mAppProxy;
        public override string MediatorName
        {
            get => "CollectionPageMediator";
        }

        /// <summary>
        /// Both notifications are forwarded to the creation page; the unlock event also triggers an
        /// effect on the role list.
        /// </summary>
        private static readonly string[] notificationInterests =
        {
            "EVENT_VIEWTASK_STATUS_CHANGED",
            "EVENT_ON_UNLOCK_COLLECT_ROLE",
        };

        HomepageProxy mHomeProxy;
        public WebRequestHelper mWebHelper;
        private UISpineLoader mJustUnlockSpine;
        CollectionPageModel mModel;
        CollectionCreationPage creationPage;
        Action onErrorRetryAction;
        /// <summary>
        /// md5 to Texture2D cache shared by all role items, filled only on successful loads and
        /// cleared in OnRemove.
        /// </summary>
        private Dictionary<string, Texture2D> mCachedTextures = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Keyed by each item's GLoader3D, so a list item that is rendered again reuses its loading
        /// effect instead of loading a second one.
        /// </summary>
        private Dictionary<GLoader3D, UISpineLoader> mSpineLoaderDic = new Dictionary<GLoader3D, UISpineLoader>();
        
        // 跟踪所有进行中的异步加载操作，页面关闭时统一取消
        private List<CancellationTokenSource> _activeCts = new List<CancellationTokenSource>();

        public CollectionCreationPage CreateionPage
        {
            get { return creationPage; }
        }

        public bool IsAtCreationPage
        {
            // Tab index 0 is the creation page and 1 the role list.
            get { return tabCtrl.selectedIndex == 0; }
        }

        public delegate void OnLoadImageComplete(string md5, Texture texture);

        /// <summary>
        /// 收藏馆当前UI状态
        /// </summary>
        public enum UIState
        {
            loading,
            normal,
            empty,
            error
        }

        /// <summary>
        /// 收藏馆当前UI状态
        /// </summary>
        public UIState CurrentUIState
        {
            get { return mCurrentUIState; }
            // Besides switching the ui_state page, loading opens the common loading popup, and
            // every other state sends CMD_LOADING_COMMON_SUCCESS.
            set
            {
                mCurrentUIState = value;

                // 设置当前UI状态
                mUIStateController.SetSelectedPage(mCurrentUIState.ToString());

                //调用其他UI的相关逻辑
                switch (mCurrentUIState)
                {
                    case UIState.loading:
                        Facade.ShowWindowAsync("PopupLoadingCommon.Exam", null, false);
                        break;
                    case UIState.normal:
                    case UIState.empty:
                    case UIState.error:
                        SendNotification("CMD_LOADING_COMMON_SUCCESS");
                        break;
                }
            }
        }


        private UIState mCurrentUIState;

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            // Runs before OnRegister; the lists, controllers, proxies and creationPage set up here
            // are used there.
            base.ViewComponent.GetChild("close").asLoader.onClick.Set(OnCloseClick);

            platformCtrl = base.ViewComponent.GetController("platform");
            tabCtrl = base.ViewComponent.GetController("tab");
            mListTab = base.ViewComponent.GetChild("tab_radio").asList;
            mUIStateController = base.ViewComponent.GetController("ui_state");

            mBtnRetry = base.ViewComponent.GetChildByPath("error.btn_retry").asButton;

            mCoin = base.ViewComponent.GetChildByPath("coin_bar.txt").asTextField;

            mNoMore = base.ViewComponent.GetChild("no_more").asTextField;

            mListRole = base.ViewComponent
                .GetChildByPath("list.list")
                .asList;
            mCoin.parent.asCom.onClick.Set(OnCoinClick);


            // The renderer and click handler read the product stored on each item's data by
            // OnRenderRoleItem.
            mListRole.itemRenderer = OnRenderRoleItem;
            mListRole.onClickItem.Set(OnClickRoleItem);
            mListRole.scrollPane.onScroll.Add(OnRoleScroll);

            // 设置List行间距，Editor下会有问题
            mListRole.columnGap = platformCtrl.selectedIndex == 0 ? 40 : 38;

            // The creation page receives this mediator and the whole view, and the notification,
            // data request and remove calls are forwarded to it.
            creationPage = new CollectionCreationPage(this, base.ViewComponent);

            mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            mHomeProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;

            //设置平台
            platformCtrl.SetSelectedIndex(UnityEngine.Application.isMobilePlatform ? 1 : 0);
            tabCtrl.onChanged.Set(OnTabChange);

            // 设置错误重试按钮
            mBtnRetry.onClick.Set(() => { onErrorRetryAction?.Invoke(); });
        }

        /// <summary>
        /// mModel and mWebHelper must be set before RefreshRoleItems, because setting numItems
        /// renders items immediately and rendering calls CanUnlockNewRole (mModel) and
        /// RequestImageAsync (mWebHelper).
        /// </summary>
        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");

            mModel = mHomeProxy.model.Get<CollectionPageModel>();
            mWebHelper = new WebRequestHelper(WebAPI.Instance.AssetHost);

            RefreshRoleItems();

            DataUser.onCoinChange += OnCoinChange;

            FirstShowTab();
            // Shows the current balance and syncs every item's can_unlock state and the tab red
            // dot once at start.
            OnCoinChange(DataUser.GlobalTotalCoin);

            mNoMore.visible = false;

            // 默认重试动作为刷新数据
            onErrorRetryAction = RequestData;
            RequestData();

            CollectionCreationPage.Modules.UpdateData();
            creationPage.OnRegister();
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            // Every notification reaches the creation page first, whatever its name.
            creationPage.HandleNotification(notification);

            if (notification.Name == "EVENT_ON_UNLOCK_COLLECT_ROLE")
            {
                var product = notification.Body as ProductInfo;
                AddUnlockRoleEffect(product);
            }
        }

        private void FirstShowTab()
        {
            tabCtrl.selectedIndex = 0;
            Track("u3d_creativezone_show");
        }

        /// <summary>
        /// 请求数据
        /// </summary>
        void RequestData()
        {
            // Opens the loading popup through the CurrentUIState setter before the creation page
            // starts its request.
            CurrentUIState = UIState.loading;
            creationPage.RequestData();
        }

        /// <summary>
        /// 刷新角色列表
        /// </summary>
        void RefreshRoleItems()
        {
            // Takes the DataManager list itself rather than a copy. Tweens are cleared before
            // numItems re-renders, because RenderItem creates a new tween for each rendered item.
            mProducts = DataManager.Instance.Materials.ProductList;
            TweenHoverManager.Instance.Clear();
            mListRole.numItems = mProducts.Count;
        }

        /// <summary>
        /// Finds the product by productId and uses its index in mProducts as the list child index.
        /// It removes the grey filter, plays a one-shot flow effect and switches the card to owned.
        /// If no product matches, nothing changes.
        /// </summary>
        public void AddUnlockRoleEffect(ProductInfo product)
        {
            foreach (var productInfo in mProducts)
            {
                if (productInfo.productId == product.productId)
                {
                    var index = mProducts.IndexOf(productInfo);
                    var item = mListRole.GetChildAt(index);
                    var content = item.asCom.GetChild("content").asCom;
                    var iconLoader = content.GetChildByPath("icon.image").asLoader;
                    iconLoader.filter = null;
                    var loadingLoader = content.GetChild("newRole_3dLoader").asLoader3D;
                    // Only one unlock effect exists at a time; a newer unlock disposes the one
                    // still playing.
                    if (mJustUnlockSpine != null)
                    {
                        mJustUnlockSpine.Dispose();
                    }

                    mJustUnlockSpine = UISpineLoader.LoadSpine(loadingLoader,
                        "prefab/eff_collect_liuguang.prefab", 0.92f,
                        (spine) =>
                        {
                            var skeletonAnim = spine?.GetComponent<SkeletonAnimation>();
                            if (skeletonAnim != null && skeletonAnim.AnimationState != null)
                            {
                                skeletonAnim.AnimationState.ClearTrack(0);
                                skeletonAnim.AnimationState.SetAnimation(0, "animation", false);
                                // When the single non-looping play finishes, the effect is
                                // disposed and the field cleared.
                                skeletonAnim.AnimationState.Complete += (entry) =>
                                {
                                    if (mJustUnlockSpine != null)
                                    {
                                        mJustUnlockSpine.Dispose();
                                    }

                                    mJustUnlockSpine = null;
                                };
                            }
                        }, true);
                    var state = content.GetController("card_state");
                    state.SetSelectedIndex(1);
                    break;
                }
            }
        }

        public void NavigateToModule(ModuleData module)
        {
            creationPage.NavigateToMudule(module);
            tabCtrl.selectedIndex = 0;
        }

        private void OnRenderRoleItem(int index, GObject item)
        {
            var product = mProducts[index];
            // Stores the product on the item so OnClickRoleItem and OnCoinChange can read it back
            // later.
            item.asCom.data = product;
            var content = item.asCom.GetChild("content").asCom;
            var canUnlock = content.GetController("can_unlock");
            canUnlock.selectedIndex = CanUnlockNewRole(product) ? 1 : 0;
            RenderItem(content, product);
        }

        private List<ProductInfo> mProducts;

        /// <summary>
        /// 是否可以解锁新角色
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        bool CanUnlockNewRole(ProductInfo product)
        {
            // True only when the red dot was not clicked yet, the price is within the coin
            // balance, and the role is not owned. Example: price 100 with 120 coins, unowned and
            // unclicked gives true; after the player clicks it, the result is false even though
            // the role is still affordable.
            var clicked = mModel.IsReddotClicked(product.md5);
            var ret = !clicked && product.price <= DataUser.GlobalTotalCoin && !product.isHad;
            return ret;
        }

        /// <summary>
        /// A cache hit calls back synchronously. On a miss, the request's source is tracked in
        /// _activeCts so OnRemove can cancel it. Failed loads call back with null and are not
        /// cached.
        /// </summary>
        public async void RequestImageAsync(string md5 , OnLoadImageComplete onLoadDone)
        {
            if (mCachedTextures.ContainsKey(md5))
            {
                onLoadDone.Invoke(md5, mCachedTextures[md5]);
            }
            else
            {
                // 创建可取消的加载令牌
                var cts = new CancellationTokenSource();
                _activeCts.Add(cts);
                var token = cts.Token;
                
                var assetLoader = mWebHelper.RequestImage(md5, token);
                var texture = await assetLoader.Task;
                
                // 从跟踪列表中移除
                _activeCts.Remove(cts);
                cts.Dispose();
                
                // 如果操作被取消，直接返回（mediator 已经关闭）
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
        /// 渲染角色列表项
        /// </summary>
        /// <param name="component">要填充的列表项的View对象</param>
        /// <param name="product">列表项对应的角色数据</param>
        public void RenderItem(GComponent component, ProductInfo product, float loadingEffectScale = 0.93f)
        {
            TweenHoverManager.Instance.CreateTween(component);

            var name = component.GetChild("name").asTextField;
            var cardState = component.GetController("card_state");
            var iconLoader = component.GetChildByPath("icon.image").asLoader;
            name.text = product.name;

            cardState.SetSelectedIndex(product.isHad ? 1 : 0);

            if (product.isHad)
            {
                iconLoader.filter = null;
            }
            else
            {
                AddColorFilter(iconLoader);
            }
         

            //添加loading动画
            var loadingLoader = component.GetChild("3dLoader").asLoader3D;
            var loadingController = component.GetController("loading_state");
            loadingController.SetSelectedIndex(0);
            if (!mSpineLoaderDic.ContainsKey(loadingLoader))
            {
                mSpineLoaderDic[loadingLoader] = UISpineLoader.LoadSpine(loadingLoader,
                    "prefab/eff_collect_jiazai.prefab", loadingEffectScale,
                    (spine) =>
                    {
                        var skeletonAnim = spine?.GetComponent<SkeletonAnimation>();
                        if (skeletonAnim != null && skeletonAnim.AnimationState != null)
                        {
                            skeletonAnim.AnimationState.ClearTrack(0);
                            skeletonAnim.AnimationState.SetAnimation(0, "animation", true);
                        }
                    });
            }

            // A re-rendered item still holds its previous texture, so it stays hidden until the
            // new product's icon arrives.
            iconLoader.visible = false;
            RequestImageAsync(product.md5 , (md5, texture) =>
            {
                if (texture != null)
                {
                    loadingController.SetSelectedIndex(1);
                    // Each render wraps the cached Texture2D in a new NTexture, even on a cache
                    // hit.
                    iconLoader.texture = new NTexture(texture);
                    iconLoader.visible = true;
                }
                else
                {
                    loadingController.SetSelectedIndex(2);
                }
            });
        }
        
        void AddColorFilter(GLoader loader)
        {
            ColorFilter cf = new ColorFilter();
            cf.AdjustContrast(-1f);
            cf.AdjustBrightness(0.5f);
            cf.Tint(new Color(0.635f, 0.815f, 1f));
            loader.filter = cf;
        }

        /// <summary>
        /// Builds the asset address as the IDE asset host followed by
        /// /internalapi/asset/{md5}/get/.
        /// </summary>
        private static string GetUrl(ProductInfo productInfo)
        {
            var url = ScratchIDEProxy.DataManagerInstance().IDEData.AssetHost +
                      "/internalapi/asset/" + productInfo.md5 + "/get/";
            return url;
        }

        void RefreshTabDot()
        {
            // Child 1 of the tab list is the role tab; its red dot is on when the model reports
            // any role that can be unlocked.
            var child = mListTab.GetChildAt(1).asCom;
            var dot = child.GetController("reddot");
            dot.SetSelectedIndex(mModel.HasAnyRoleCanUnlock() ? 1 : 0);
        }

        void OnRoleScroll()
        {
        }

        /// <summary>
        /// Recomputes can_unlock only for item components that currently exist in the role list,
        /// using the product stored on each item's data, then refreshes the tab dot.
        /// </summary>
        void OnCoinChange(int coinNum)
        {
            mCoin.text = coinNum.ToString();

            var children = mListRole.GetChildren();
            foreach (var item in children)
            {
                var content = item.asCom.GetChild("content").asCom;
                var canUnlock = content.GetController("can_unlock");
                canUnlock.selectedIndex = CanUnlockNewRole((item.data as ProductInfo)) ? 1 : 0;
            }

            RefreshTabDot();
        }

        private void OnTabChange(EventContext context)
        {
            Controller controller = context.sender as Controller;
            // Index 0 hands control to the creation page; any other index sets the empty or normal
            // state from the product count and re-renders the role list.
            if (controller.selectedIndex == 0)
            {
                Track("u3d_creativezone_show");
                // 创意馆
                creationPage.OnTabChange();
            }
            else
            {
                // 角色列表
                Track("u3d_characterillustration_show");
                RefreshState();
                RefreshRoleItems();
            }
        }

        public void RefreshState()
        {
            if (DataManager.Instance.Materials.ProductList.Count == 0)
            {
                CurrentUIState = UIState.empty;
            }
            else
            {
                CurrentUIState = UIState.normal;
            }
        }

        /// <summary>
        /// While an item's loading_state is still 0 the click only shows a hint. Otherwise a
        /// pending red dot is marked clicked in the model and hidden, and the role tip popup opens
        /// with the product.
        /// </summary>
        void OnClickRoleItem(EventContext context)
        {
            var item = context.data as GComponent;
            var product = item.data as ProductInfo;
            Track("u3d_characterillustration_character_click", "", product.materialId);
            var content = item.asCom.GetChild("content").asCom;
            var loadingController = content.GetController("loading_state");
            if (loadingController.selectedIndex == 0)
            {
                Facade.ShowHint("正在加载中...");
                RefreshTabDot();
                return;
            }


            if (CanUnlockNewRole(product))
            {
                mModel.SetClicked(product.md5);
                var canUnlock = content.GetController("can_unlock");
                canUnlock.selectedIndex = 0;
            }

            Facade.ShowWindowAsync("PopupCollectionActorTip.Collection", new object[] { product }, true);
            RefreshTabDot();
        }

        void OnCloseClick()
        {
            Facade.NavigateBack();
        }

        void OnCoinClick()
        {
            Facade.ShowWindowAsync("PopupCoinDetail.Main", null, true);
        }

        /// <summary>
        /// Releases everything OnRegister and rendering created. In-flight image requests are
        /// cancelled so their awaits return without calling back into a removed view.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();

            creationPage.OnRemove();

            mCachedTextures.Clear();

            mWebHelper?.Dispose();

            // 清理事件监听
            DataUser.onCoinChange -= OnCoinChange;

            // 清理 spine loader
            foreach (var kvp in mSpineLoaderDic)
            {
                kvp.Value?.Dispose();
            }

            mSpineLoaderDic.Clear();
            mJustUnlockSpine?.Dispose();
            mJustUnlockSpine = null;

            // 取消并释放所有进行中的异步加载操作
            foreach (var cts in _activeCts)
            {
                cts?.Cancel();
                cts?.Dispose();
            }
            _activeCts.Clear();

            // 清理 TweenHoverManager
            TweenHoverManager.Instance?.Clear();
        }


        /// <summary>
        /// Sends an analytics event with the app's common properties; moduleId and characterId are
        /// added only when non-empty.
        /// </summary>
        public void Track(string eventName, string moduleId = "", string characterId = "")
        {
            var commonProperties = mAppProxy.BuildCommonTrackProperties();
            if (!string.IsNullOrEmpty(moduleId))
            {
                commonProperties["moduleId"] = moduleId;
            }

            if (!string.IsNullOrEmpty(characterId))
            {
                commonProperties["characterId"] = characterId;
            }

            SensorsAnalytics.SensorsDataAPI.Track(eventName, commonProperties);
        }
    }
}
