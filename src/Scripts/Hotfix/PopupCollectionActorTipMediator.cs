/*
 * Shows a popup for one collectible character, passed in as the first registration argument as a
 * ProductInfo. The popup holds the character's name, description, use count, a buy-or-use button
 * and a virtual list of the modules that use its material id. Buying posts a coin exchange; on
 * success the local state is updated and the "lock" transition plays, and the transition's hooks
 * show an effect, play a sound, refresh the content and then animate module cells. OnRegister
 * snapshots each module's unlocked state into unlockDict, and PlayModelUnlockAnim compares against
 * that snapshot to find cells that changed. Clicking a module asks for confirmation and hands off
 * to CollectionPageMediator. OnRemove unhooks the per-frame update and disposes the icon item, the
 * web helper and any live spine loader.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using Storage;
using FairyGUI;
using LitJson;
using VeryFS.Framework.App;
using SensorsAnalytics;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using IDEGUI;
using IDEGUI.Data;
using Scripts.Application;
using Spine.Unity;
using UnityEngine.UI;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{

    [View("PopupCollectionActorTip.Collection", 0)]
    public class PopupCollectionActorTipMediator : VeryMediator
    {
        public override string MediatorName => "PopupCollectionActorTipMediator";

        /// <summary>
        /// Cast of the view component; it is null if the view is not a PopupWindow, and every
        /// member below that touches Window assumes it is one.
        /// </summary>
        private PopupWindow Window => ViewComponent as PopupWindow;

        private AppProxy mAppProxy;
        private GButton mCloseBtn;
        private GComponent mIcon;
        private GTextField mName;
        private GTextField mCount;
        private GTextField mDesc;
        private GButton mOKBtn;
        private GList mList;
        private GButton mRightArrow;
        private GButton mLeftArrow;
        private Transition mTransition;
        private ProductInfo productInfo;
        /// <summary>
        /// Created in OnRegister. The transition hooks and OnUpdate dereference it, so they rely on
        /// OnRegister having run with a non-null productInfo.
        /// </summary>
        private CollectionPageItem iconItem = null;
        private GTextField mCoinNum;
        private Controller mIsLockController;
        private GLoader3D mUnlockLoader3D = null;
        private GTextField mNoModelTip;
        private WebRequestHelper mWebHelper = null;
        private UISpineLoader mSpineLoaderUnlock = null;

        private CollectionPageMediator mCollectionPageMediator;

        private GGroup mContent;
        /// <summary>
        /// Modules that use the character's material id, filled in OnRegister. RenderListItem
        /// indexes it by virtual-list index, so mList.numItems must be set from its Count, which
        /// RefreshList does.
        /// </summary>
        private List<ModuleData> mExculsiveList = null;
        private int selectExculsWorkId = 0;
        /// <summary>
        /// Set only by a successful purchase; the close button sends EVENT_ON_UNLOCK_COLLECT_ROLE
        /// only when it is true.
        /// </summary>
        private bool justUnlock = false;


        /// <summary>
        /// Textures keyed by md5, filled by RequestImageAsync and cleared in OnRemove.
        /// </summary>
        private Dictionary<string, Texture2D> mCachedTextures = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Module name mapped to (list index, unlocked state at registration). Duplicate names
        /// overwrite, so the last index wins. PlayModelUnlockAnim reads the bool to detect modules
        /// whose state changed since the popup opened.
        /// </summary>
        private Dictionary<string, KeyValuePair<int, bool>> unlockDict = new Dictionary<string, KeyValuePair<int, bool>>();

        // sensors 事件 - 角色图鉴-模块列表页 曝光
        private const string u3d_characterillustration_module_show = "u3d_characterillustration_module_show";
        // sensors 事件 - 角色图鉴-模块列表页 点击
        private const string u3d_characterillustration_module_click = "u3d_characterillustration_module_click";

        public override void OnCreate()
        {
            mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            
            mTransition = Window.contentPane.GetTransition("lock");
            mLeftArrow = Window.contentPane.GetChild("LeftArrow").asButton;
            mRightArrow = Window.contentPane.GetChild("RightArrow").asButton;
            mList = Window.contentPane.GetChild("List").asList;
            mOKBtn = Window.contentPane.GetChild("OKBtn").asButton;
            mDesc = Window.contentPane.GetChild("Desc").asTextField;
            mCount = Window.contentPane.GetChild("Count").asTextField;
            mName = Window.contentPane.GetChild("Name").asTextField;
            mIcon = Window.contentPane.GetChild("Icon").asCom;
            mCloseBtn = Window.contentPane.GetChild("CloseBtn").asButton;
            mUnlockLoader3D = Window.contentPane.GetChild("UnlockLoader3D").asLoader3D;
            mCoinNum = Window.contentPane.GetChild("CoinNum").asTextField;
            mContent = Window.contentPane.GetChild("Content").asGroup;
            mIsLockController = Window.contentPane.GetController("is_lock");
            mNoModelTip = Window.contentPane.GetChild("NoModelTip").asTextField;

            // 监听 list 滑动，控制[左右箭头按钮]显隐
            mList.SetVirtual();
            // In virtual mode only visible cells exist and are recycled, so this renderer runs
            // again for each index that scrolls into view.
            mList.itemRenderer = RenderListItem;
            mList.foldInvisibleItems = true;

            // 监听弹窗出现动画
            Window.onShowAnimation = OnShowAnimation;

            // The labels are hook points on the "lock" transition; they fire when the timeline
            // started by StartUnlock reaches them.
            mTransition.SetHook("effect", () =>
            {
                AddUnlockEffect();
            });

            mTransition.SetHook("audio", () =>
            {
                AudioModule.PlaySound("audio/unlock_role.mp3", AudioChannel.Collection);
            });

            // Runs after the purchase has set isHad, so RefreshContent switches the button to
            // "去使用". The icon is re-bound with false here, where OnRegister passes true.
            mTransition.SetHook("update", () =>
            {
                iconItem.SetData(productInfo, false);
                RefreshContent();
                Facade.SendNotification("EVT_COLLECTION_ACTOR_UNLOCK", new object[] { productInfo });
            });

            // Frees the large unlock effect, enables icon animation now that the character is
            // owned, and starts the cell animations without awaiting them.
            mTransition.SetHook("end", () =>
            {
                if (mSpineLoaderUnlock != null)
                {
                    mSpineLoaderUnlock.Dispose();
                    mSpineLoaderUnlock = null;
                }
                iconItem.SetCanAnimation(true);
                PlayModelUnlockAnim();
                mUnlockLoader3D.visible = false;
            });

            // Arrow visibility is recomputed on every scroll event; refreshArrow itself waits a
            // frame before reading the scroll metrics.
            mList.scrollPane.onScroll.Add(() =>
            {
                refreshArrow();
            });

            mCloseBtn.onClick.Set(() =>
            {
                if (justUnlock)
                {
                    Facade.SendNotification("EVENT_ON_UNLOCK_COLLECT_ROLE", productInfo);
                }

                Window.Hide();
            });

            mLeftArrow.onClick.Set(() =>
            {
                // Scrolls by seven scroll steps with animation; the right arrow mirrors this.
                mList.scrollPane.ScrollLeft(7f, true);
            });

            mRightArrow.onClick.Set(() =>
            {
                mList.scrollPane.ScrollRight(7f, true);
            });

            mOKBtn.onClick.Set(gotoUse);

            // Stretches the popup to the full root size.
            Window.SetSize(GRoot.inst.width, GRoot.inst.height);

            //预加载 [使用小怪兽解锁] 解锁音效
            AudioModule.LoadSound("audio/unlock_role.mp3");
            AudioModule.LoadSound("audio/model_unlock.mp3");
        }

        /// <summary>
        /// Three outcomes. If the character is not owned and there are enough coins, it confirms
        /// and then starts PurchaseAsync without awaiting it. If it is not owned and coins are
        /// short, it only shows a hint. If it is owned, it confirms, enters free creation and
        /// hides.
        /// </summary>
        private async void gotoUse()
        {
            if (!productInfo.isHad)
            {
                if (IsCanUnlock())
                {
                    int ret = await UIModule.MsgBox("", "确认要购买角色吗？", MsgBoxType.YesNo);
                    
                    if (ret == (int)MsgBoxResult.Yes)
                    {
                        PurchaseAsync();
                    }
                }
                else
                {
                    Facade.ShowHint("金币不足");
                }
            }
            else
            {
                //使用
                int ret = await UIModule.MsgBox("", "确认要进入作品吗？", MsgBoxType.YesNo);
                if (ret == (int)MsgBoxResult.Yes)
                {
                    EnterFreeCreation();
                    Window.Hide();
                }
            }
        }

        /// <summary>
        /// Resets FreeCreationProxy to a new Scratch creation with no current mine or other
        /// creation, sends the enter command with a fresh template, and records the character md5
        /// in a static field on ScratchIDEProxy.
        /// </summary>
        private void EnterFreeCreation()
        {
            HotLog.LogTrack(MediatorName, "enterMineFreeCreation");
            var freeCreationProxy = Facade.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
            freeCreationProxy.CurFreeCreationType = HomepageCreationModel.Type.Scratch;
            freeCreationProxy.CurEnterMineFreeCreation = null;
            freeCreationProxy.CurEnterOtherFreeCreation = null;
            var scratch2DTemplate = new Scratch2DMortonQuestionTemplate(null);
            VeryFacade.Instance.SendNotification("CMD_ENTER_FREE_CREATION", scratch2DTemplate);

            ScratchIDEProxy.FreeCreationWillAddRoleMD5 = productInfo.md5;
        }

        /// <summary>
        /// Waits one Update frame so the scroll pane's percX and widths reflect the latest layout.
        /// Arrows show only on desktop editor or player platforms, and only when the content is
        /// wider than the view. Example: viewWidth 800, contentWidth 1200; at percX 0 only the
        /// right arrow shows, and at percX 1 only the left.
        /// </summary>
        private async void refreshArrow()
        {
            await UniTask.DelayFrame(1, PlayerLoopTiming.Update);

            //scrollPane.percX 是横向滑动进度
            //scrollPane.viewWidth 是可见区域宽度
            //scrollPane.contentWidth 内容区域

            bool pc = UnityEngine.Application.platform == RuntimePlatform.OSXEditor
                || UnityEngine.Application.platform == RuntimePlatform.WindowsEditor
                || UnityEngine.Application.platform == RuntimePlatform.OSXPlayer
                || UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer;

            mLeftArrow.visible = pc && mList.scrollPane.percX > 0 && mList.scrollPane.viewWidth < mList.scrollPane.contentWidth;
            mRightArrow.visible = pc && mList.scrollPane.percX < 1 && mList.scrollPane.viewWidth < mList.scrollPane.contentWidth;
        }

        /// <summary>
        /// The window starts at half scale and fully transparent around its centre, then scales to
        /// 1 over 0.28s and fades in over 0.24s. The content group fades in over a further 0.24s
        /// after that, so it is fully shown about 0.48s in.
        /// </summary>
        private void OnShowAnimation(PopupWindow w)
        {
            Window.SetPivot(0.5f, 0.5f);
            Window.scale = Vector2.one * 0.5f;
            Window.alpha = 0;

            //内容
            mContent.alpha = 0;

            //然后弹出
            Window.TweenScale(Vector2.one, 0.28f);
            Window.TweenFade(1, 0.24f);

            GTween.DelayedCall(0.24f).OnComplete(() =>
            {
                //内容
                mContent.TweenFade(1, 0.24f);
            });
        }

        /// <summary>
        /// isGray greys the background and drops it to half alpha; isLock shows the coin icon and
        /// the new cost; showOldCost shows the old cost field.
        /// </summary>
        private void SetOkBtnText(int newCost, int oldCost, string txt, bool isGray, bool isLock, bool showOldCost)
        {
            var bg = mOKBtn.GetChild("bg").asImage;
            bg.grayed = isGray;
            bg.alpha = isGray ? 0.5f : 1;

            var icon = mOKBtn.GetChild("icon").asImage;
            icon.visible = isLock;

            var newCostField = mOKBtn.GetChild("newCost").asTextField;
            newCostField.text = newCost.ToString();
            newCostField.visible = isLock;

            var oldCostField = mOKBtn.GetChild("oldCost").asTextField;
            oldCostField.text = oldCost.ToString();
            oldCostField.visible = showOldCost;

            var title = mOKBtn.GetChild("title").asTextField;
            title.text = txt;
        }

        /// <summary>
        /// Small per-cell effect, different from AddUnlockEffect. The sound plays even when loader
        /// is null, and in that case the method returns null. finishCallBack runs as soon as the
        /// loaded spine has a SkeletonAnimation with a state and its one-shot "animation" is set,
        /// which is before the animation ends. The caller owns the returned loader and disposes it.
        /// </summary>
        private UISpineLoader AddUnLockEffect(GLoader3D loader, System.Action finishCallBack)
        {
            AudioModule.PlaySound("audio/model_unlock.mp3", AudioChannel.Collection);
            if (loader == null)
            {
                return null;
            }
            UISpineLoader spLoader = UISpineLoader.LoadSpine(loader, "prefab/eff_suo.prefab", 0.43f, (spine) =>
            {
                SkeletonAnimation eff = spine?.GetComponent<SkeletonAnimation>();
                if (eff != null && eff.AnimationState != null)
                {
                    eff.AnimationState.ClearTrack(0);
                    eff.AnimationState.SetAnimation(0, "animation", false);
                    finishCallBack?.Invoke();
                }
            });
            return spLoader;
        }

        /// <summary>
        /// Cells are recycled, so every controller is reset and each handler is attached with Set,
        /// which replaces the old one. This keeps a reused cell from keeping a previous module's
        /// state or click target. On the lock controller, page 0 means unlocked and page 1 means
        /// locked.
        /// </summary>
        private void RenderListItem(int index, GObject cell)
        {
            var item = mExculsiveList[index];


            var group = cell.asCom.GetChild("Icon").asCom;
            var title = cell.asCom.GetChild("title").asTextField;
            var selectController0 = cell.asCom.GetController("select");
            var bg0 = group.GetChild("Img").asLoader;
            var bg = group.GetChild("Bg").asLoader;
            var selectController = group.GetController("select");
            var lockController = group.GetController("lock");
            var mLoading = group.GetController("loading");

            mLoading.SetSelectedIndex(0);
            selectController.SetSelectedIndex(0);
            selectController0.SetSelectedIndex(0);
            lockController.SetSelectedIndex(item.IsUnlocked() ? 0 : 1);

            bg0.url = item.cover;
            title.text = item.name;

            bg.onRollOver.Set(() =>
            {
                selectController.SetSelectedIndex(1);
                selectController0.SetSelectedIndex(1);
            });

            bg.onRollOut.Set(() =>
            {
                selectController.SetSelectedIndex(0);
                selectController0.SetSelectedIndex(0);
            });

            bg.onClick.Set(() =>
            {
                AskGotoCreationPage(item);
            });
        }

        /// <summary>
        /// Sends the click event first. It asks for confirmation unless the collection page is
        /// already at its creation page and the module is locked; in that one case it jumps without
        /// a prompt. A locked module goes to NavigateToModule and an unlocked one to
        /// EnterFreeCreation. The popup hides only when the jump happens.
        /// </summary>
        private async void AskGotoCreationPage(ModuleData module)
        {
            // 跳转到创意新建页
            bool transfer = true;

            // 详情弹窗内模块点击
            SendCharacterillustrationModuleClickEvent(productInfo.materialId, module.name);

            // 弹签询问是否跳转
            if (!mCollectionPageMediator.IsAtCreationPage || module.IsUnlocked())
            {
                string prompt = module.IsUnlocked() ? "确认要进入作品吗？" : "确认要进入作品图鉴吗？";
                int ret = await UIModule.MsgBox("", prompt, MsgBoxType.YesNo);
                transfer = ret == (int)MsgBoxResult.Yes;
            }

            if (transfer)
            {
                //创意模本
                if (!module.IsUnlocked())
                {
                    Debug.Log("Enter  mCollectionPageMediator.NavigateToModule");
                    mCollectionPageMediator.NavigateToModule(module);
                }
                else
                {
                    Debug.Log("Enter mCollectionPageMediator.CreateionPage.EnterFreeCreation");
                    mCollectionPageMediator.CreateionPage.EnterFreeCreation(module);
                }
                Window.Hide();
            }
        }

        /// <summary>
        /// Cleared first so that re-registering rebuilds the snapshot from the current list.
        /// </summary>
        private void InitUnlockDict()
        {
            unlockDict.Clear();
            for (int index = 0; index < mExculsiveList.Count; ++index)
            {
                unlockDict[mExculsiveList[index].name] = new KeyValuePair<int, bool>(index, mExculsiveList[index].IsUnlocked());
            }
        }


        /// <summary>
        /// Order matters here. A null productInfo hides the popup and returns before the update
        /// hook, the module list and iconItem are set. The module list must exist before
        /// InitUnlockDict, the show event and RefreshList. args must hold a ProductInfo or null at
        /// index 0.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            mCollectionPageMediator = Facade.RetrieveMediator("CollectionPageMediator") as CollectionPageMediator;
            // Reset so that only a purchase during this registration makes the close button send
            // the unlock notification.
            justUnlock = false;
            mUnlockLoader3D.visible = false;
            productInfo = (ProductInfo)args[0];
            if (productInfo == null)
            {
                Window.Hide();
                return;
            }

            AppModule.onUpdate += OnUpdate;
            mExculsiveList = CollectionCreationPage.Modules.GetModulesUseThisMaterialId(productInfo.materialId);
            InitUnlockDict();

            // sensors 事件 - 角色图鉴-模块列表页 曝光
            List<string> ids = new List<string>();
            foreach (var item in mExculsiveList)
            {
                ids.Add(item.name);
            }
            SendCharacterillustrationModuleShowEvent(productInfo.materialId, ids.ToArray());

            mWebHelper = new WebRequestHelper(ScratchIDEProxy.DataManagerInstance().IDEData.AssetHost);

            iconItem = new CollectionPageItem(mIcon);
            iconItem.SetData(productInfo, true);
            // Animation stays off while the character is locked; the transition's "end" hook turns
            // it on after a purchase.
            iconItem.SetCanAnimation(productInfo.isHad);

            RefreshContent();
            RefreshList();

            refreshArrow();
        }

        /// <summary>
        /// An equal balance counts as enough: 100 coins against a price of 100 gives true.
        /// </summary>
        private bool IsCanUnlock()
        {
            return DataUser.GlobalTotalCoin >= productInfo.price;
        }

        /// <summary>
        /// Subscribed in OnRegister and removed in OnRemove; it drives the icon animation every
        /// frame.
        /// </summary>
        private void OnUpdate()
        {
            iconItem.UpdateAnimation();
        }

        /// <summary>
        /// If the character is owned, the button shows "去使用" with no cost and the lock controller
        /// is on page 0. Otherwise the controller is on page 1, the button is greyed when coins are
        /// below the price, and a price of 0 also shows 800 in the old-cost field. Example: price 0
        /// with 50 coins gives a non-grey button showing 0 and 800. The coin label is updated only
        /// in the locked branch.
        /// </summary>
        public void RefreshContent()
        {
            mName.text = productInfo.name;
            mDesc.text = productInfo.desc;
            mCount.text = string.Format("{0}人已使用", productInfo.buyNum);

            if (productInfo.isHad)
            {
                SetOkBtnText(0, 0, "去使用", false, false, false);
                mIsLockController.SetSelectedIndex(0);
            }
            else
            {
                mIsLockController.SetSelectedIndex(1);
                if (DataUser.GlobalTotalCoin < productInfo.price)
                {
                    if(productInfo.price == 0)
                    {
                        SetOkBtnText(productInfo.price, 800, "解锁", true, true, true);
                    }
                    else
                    {
                        SetOkBtnText(productInfo.price, 0, "解锁", true, true, false);
                    }
                }
                else
                {
                    if(productInfo.price == 0)
                    {
                        SetOkBtnText(productInfo.price, 800, "解锁", false, true, true);
                    }
                    else
                    {
                        SetOkBtnText(productInfo.price, 0, "解锁", false, true, false);
                    }
                }

                mCoinNum.text = string.Format("{0}", DataUser.GlobalTotalCoin);
            }
        }

        public void RefreshList()
        {
            // Setting numItems makes the virtual list render its visible cells; an empty module
            // list shows NoModelTip instead.
            mList.numItems = mExculsiveList.Count;
            mNoModelTip.visible = mExculsiveList.Count == 0;
        }

        /// <summary>
        /// On a cache hit the callback runs synchronously with the cached texture. On a miss it
        /// requests the image through mWebHelper, caches a non-null result, and calls back with
        /// null on failure. Two requests for the same md5 made before the first completes both go
        /// to the network.
        /// </summary>
        public async void RequestImageAsync(string md5, CollectionPageMediator.OnLoadImageComplete onLoadDone)
        {
            if(mCachedTextures.ContainsKey(md5))
            {
                onLoadDone.Invoke(md5, mCachedTextures[md5]);
            }
            else
            {
                var cancellationTokenSource = new System.Threading.CancellationTokenSource();
                var assetLoader = mWebHelper.RequestImage(md5, cancellationTokenSource.Token);
                TextureAsset texture = await assetLoader.Task;
                if(texture != null)
                {
                    mCachedTextures[md5] = texture.texture;
                    onLoadDone(md5, texture.texture);
                }
                else
                {
                    onLoadDone(md5, null);
                }
            }
        }

        /// <summary>
        /// Removing the update handler is harmless even when OnRegister returned early and never
        /// added it.
        /// </summary>
        public override void OnRemove()
        {
            AppModule.onUpdate -= OnUpdate;
            if(iconItem != null)
            {
                iconItem.Dispose();
                iconItem = null;
            }

            if(mWebHelper != null)
            {
                mWebHelper.Dispose();
                mWebHelper = null;
            }
            mCachedTextures.Clear();

            if (mSpineLoaderUnlock != null)
            {
                mSpineLoaderUnlock.Dispose();
                mSpineLoaderUnlock = null;
            }
        }

        /// <summary>
        /// Compares each module's current unlocked state with the snapshot. At the first difference
        /// it scrolls that item into view and waits 100ms so the virtual list can create its cell.
        /// A cell is animated only if its centre lies inside the viewport. Example: x 600, posX
        /// 400, width 160 gives 280, which is inside a viewWidth of 800. If nothing was animated,
        /// the list is re-rendered so the lock states still update.
        /// </summary>
        private async FSTask PlayModelUnlockAnim()
        {
            bool play = false;
            bool refreshed = false;

            for (var index = 0; index < mExculsiveList.Count; ++index)
            {
                if(mExculsiveList[index].IsUnlocked() != unlockDict[mExculsiveList[index].name].Value)
                {
                    if (!refreshed)
                    {
                        mList.ScrollToView(index);
                        await FSTask.Delay(100);
                        refreshed = true;
                    }
                    // Items without a live cell give a child index outside the range checked below
                    // and are skipped.
                    var childIndex = mList.ItemIndexToChildIndex(index);
                    if (childIndex < 0 || childIndex >= mList.numChildren)
                    {
                        continue;
                    }
                    var cell = mList.GetChildAt(childIndex);
                    var objPos = cell.x - mList.scrollPane.posX + cell.width / 2;
                    if(objPos >= 0 && objPos <= mList.scrollPane.viewWidth)
                    {
                        PlayCellUnlockAnim(cell);
                        play = true;
                    }


                    cell = null;
                }
            }

            if(!play)
            {
                mList.RefreshVirtualList();
            }
        }

        /// <summary>
        /// Plays the transition whose hooks were registered in OnCreate.
        /// </summary>
        private void StartUnlock()
        {
            mTransition.Play();
        }

        /// <summary>
        /// Shrinks the cell icon to 0.88 over 0.2s, then starts the lock effect; the effect's
        /// callback flips the lock controller to page 0. It then grows the icon back to 1 over
        /// 0.2s, waits 1s, re-renders the virtual list from data and disposes the effect. The
        /// getters and setters null-check group.
        /// </summary>
        private void PlayCellUnlockAnim(GObject cell)
        {
            var group = cell.asCom.GetChild("Icon").asCom;
            var loader = group.GetChild("LockLoader").asLoader3D;
            UISpineLoader eff = null;

            var sequence = DOTween.Sequence();
            sequence.Append(DOTween.To(() =>
            {
                return group?.scale ?? Vector2.zero;
            }, (scale) =>
            {
                if (group != null)
                {
                    group.scale = scale;
                }
            }, new Vector2(0.88f, 0.88f), 0.2f).SetEase(Ease.OutQuad));
            
            sequence.AppendCallback(() =>
            {
                eff = AddUnLockEffect(loader, () =>
                {
                    var ctrl = group.GetController("lock");
                    ctrl.SetSelectedIndex(0);
                });
            });
            sequence.Append(DOTween.To(() =>
            {
                return group?.scale ?? Vector2.zero;
            }, (scale) =>
            {
                if (group != null)
                {
                    group.scale = scale;
                }
            }, new Vector2(1f, 1f), 0.2f).SetEase(Ease.OutQuad))
                .AppendInterval(1)
                .AppendCallback(() =>
                {
                    mList.RefreshVirtualList();
                    if (eff != null)
                    {
                        eff?.Dispose();
                        eff = null;
                    }
                });

            sequence.Play();
        }


        /// <summary>
        /// Posts a coin exchange for the product. With errcode 0 it marks the character owned
        /// locally, raises buyNum, subtracts the price from the global coin total, sets justUnlock
        /// and starts the unlock transition. Any other errcode shows errmsg, or "购买失败" when errmsg
        /// is empty. A response without errcode does nothing, and exceptions from the request or
        /// the parse are only logged.
        /// </summary>
        public async void PurchaseAsync()
        {
            try
            {
                string url = string.Format("{0}/mall-service/v1/goodsExchange", WebAPI.Instance.strHost);

                JsonData body = new JsonData();
                body["productId"] = productInfo.productId;
                body["userId"] = mAppProxy.UserId;
                body["currencyType"] = "Coin";
                body["appClient"] = "IDE";

                string rsp = await HttpRequest.Instance.SendRequest(url, body, "POST");
                Debug.Log($"[PaidCharacter] purchase, url = {url}, response = {rsp}");

                JsonData result = JsonMapper.ToObject(rsp);
                if (result != null && result.ContainsKey("errcode"))
                {
                    int errcode = result.ReadInt("errcode");
                    if (errcode == 0)
                    {
                        productInfo.isHad = true;
                        productInfo.buyNum++;
                        justUnlock = true;
                        DataUser.GlobalTotalCoin -= productInfo.price;
                        StartUnlock();
                    }
                    else
                    {
                        string errMsg = result.ReadString("errmsg");
                        if (string.IsNullOrEmpty(errMsg))
                        {
                            errMsg = "购买失败";
                        }
                        UIModule.MsgBox("", errMsg, MsgBoxType.Ok);
                        Log.Debug($"[collectRole] 请求解锁角色 errcode={errcode} errmsg={errMsg}");
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.Log("PurchaseAsync Exception:" + e.Message);
            }
        }

        /// <summary>
        /// 播放解锁特效
        /// </summary>
        private void AddUnlockEffect()
        {
            // The loader is kept in mSpineLoaderUnlock so the transition's "end" hook or OnRemove
            // can dispose it.
            mUnlockLoader3D.visible = true;
            mSpineLoaderUnlock = UISpineLoader.LoadSpine(mUnlockLoader3D, "prefab/eff_collect_jiesuo.prefab", 0.95f, (spine) =>
            {
                SkeletonAnimation eff = spine?.GetComponent<SkeletonAnimation>();
                if (eff == null || eff.AnimationState == null)
                {
                    return;
                }
                eff.AnimationState.ClearTrack(0);
                eff.AnimationState.SetAnimation(0, "animation", false);
            });
        }

        /// <summary>
        /// sensors 事件: 角色图鉴-模块列表页 页面曝光
        /// </summary>
        /// <param name="characterId"></param>
        /// <param name="ids"></param>
        private void SendCharacterillustrationModuleShowEvent(string characterId, string[] ids)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();
            // The common properties are filled first, so the keys set after them override any
            // entry with the same name.
            mAppProxy.FillCommonTrackProperties(properties);
            properties["characterId"] = characterId;                    // 角色 id
            properties["moduleIds"] = ids;                              // 模块 ids
            SensorsDataAPI.Track(u3d_characterillustration_module_show, properties);
        }

        /// <summary>
        /// sensors 事件: 角色图鉴-点击模块列表页
        /// </summary>
        /// <param name="characterId"></param>
        /// <param name="id"></param>
        private void SendCharacterillustrationModuleClickEvent(string characterId, string id)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();
            mAppProxy.FillCommonTrackProperties(properties);
            properties["characterId"] = characterId;                    // 角色 id
            properties["moduleId"] = id;                                // 模块 id
            SensorsDataAPI.Track(u3d_characterillustration_module_click, properties);
        }
    }
}
