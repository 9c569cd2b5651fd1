/*
 * Drives a virtual FairyGUI list of creation modules inside a collection page owned by a
 * CollectionPageMediator. The mediator constructs it, OnRegister hooks the item renderer and the
 * coin event, and RequestData queues a RequestCreationModulesTask. The task's status notification
 * arrives through HandleNotification, which copies the shared DataModule's module list into
 * modules, sets the page state and re-renders. Each row shows a cover, tags, a scrollable role
 * strip with unlock progress, and a create button that builds a Scratch template and sends
 * CMD_ENTER_FREE_CREATION. justUnlockModuleList and navigateModule carry one-shot effects (unlock
 * animation, highlight) from a notification or a navigation call to the next render of the
 * matching row, and OnRemove clears them.
 */
using System.Collections.Generic;
using FairyGUI;
using IDEGUI.Data;
using PureMVC.Interfaces;
using Spine.Unity;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
namespace Scripts.Hotfix {
    public class CollectionCreationPage {
        /// <summary>
        /// Virtual list: only visible rows have objects, its item count comes from modules.Count,
        /// and OnRenderCreationItem fills each row.
        /// </summary>
        private GList mListCreation;

        private AppProxy appProxy;
        CollectionPageMediator mCollectionPageMediator;
        /// <summary>
        /// Target of NavigateToMudule; the first render of that module's row plays its highlight
        /// and resets this to null.
        /// </summary>
        private ModuleData navigateModule;

        /// <summary>
        /// Assigned only in HandleNotification, so RefreshState and RenderCreationList, which read
        /// its Count, need a module request to have reported a status first; list item indexes map
        /// directly onto this list.
        /// </summary>
        private List<ModuleData> modules;
        private static DataModule dataModule;

        /// <summary>
        /// Lazily creates one DataModule held in a static field, so every page instance reads the
        /// same module data.
        /// </summary>
        public static DataModule Modules {
            get {
                if (dataModule == null) {
                    dataModule = new DataModule();
                }
                return dataModule;
            }
        }

        /// <summary>
        /// One spine loader per unlock loader object, so reused row objects reuse their effect
        /// instead of loading it again; all are disposed in OnRemove.
        /// </summary>
        Dictionary<GLoader3D, UISpineLoader> mSpineLoaderDic = new Dictionary<GLoader3D, UISpineLoader>();

        /// <summary>
        /// Modules unlocked by a role-unlock notification whose row has not been rendered since;
        /// rendering plays the effect once and removes the module.
        /// </summary>
        List<ModuleData> justUnlockModuleList = new List<ModuleData>();

        /// <summary>
        /// Looks up the list at "list_creation.list", makes it virtual and sets a 50-pixel scroll
        /// step.
        /// </summary>
        public CollectionCreationPage(CollectionPageMediator collectionPage, GComponent ViewComponent) {
            appProxy = VeryFacade.Instance.RetrieveProxy(ProxyNames.AppProxy) as AppProxy;

            mCollectionPageMediator = collectionPage;
            mListCreation = ViewComponent.GetChildByPath("list_creation.list").asList;
            mListCreation.SetVirtual();
            mListCreation.scrollPane.scrollStep = 50;
        }

        /// <summary>
        /// Scrolls back to the top and subscribes to coin changes; OnRemove removes the same
        /// handler, so the two must be called in pairs.
        /// </summary>
        public void OnRegister()
        {
            mListCreation.ScrollToView(0);
            
            mListCreation.itemRenderer = OnRenderCreationItem;

            TweenHoverManager.Instance.Clear();

            DataUser.onCoinChange += OnCoinChange;
        }

        /// <summary>
        /// Disposes every cached spine loader, unsubscribes and drops pending unlock and navigation
        /// effects so nothing carries into the next registration.
        /// </summary>
        public void OnRemove() {
            TweenHoverManager.Instance.Clear();
            foreach (KeyValuePair<GLoader3D, UISpineLoader> pair in mSpineLoaderDic) {
                pair.Value.Dispose();
            }
            mSpineLoaderDic.Clear();
            DataUser.onCoinChange -= OnCoinChange;

            justUnlockModuleList.Clear();

            navigateModule = null;
        }

        /// <summary>
        /// Recomputes the empty/normal state and re-renders from the modules already loaded,
        /// without a new request.
        /// </summary>
        public void OnTabChange() {

            RefreshState();
            RenderCreationList();
        }
        
        /// <summary>
        /// The result comes back later as EVENT_VIEWTASK_STATUS_CHANGED and is handled in
        /// HandleNotification.
        /// </summary>
        public void RequestData() {
            ViewTaskQueue.Instance.Add(new RequestCreationModulesTask(), true);
        }

        public void HandleNotification(INotification notification) {

            if (notification.Name == NotificationEvents.EVENT_ON_UNLOCK_COLLECT_ROLE) {
                ProductInfo productInfo = notification.Body as ProductInfo;
                OnUnlockRole(productInfo);
                
            } else if (notification.Name == RequestNotificationEvents.EVENT_VIEWTASK_STATUS_CHANGED) {
                // modules is reassigned and the list re-rendered on any status of this task, so a
                // failed request still shows whatever ModuleList holds, under the error state.
                ViewRequestTask viewTask = notification.Body as ViewRequestTask;
                if (viewTask is RequestCreationModulesTask) {
                    modules = Modules.ModuleList;
                    if (viewTask.status == RequestTask.Status.Success) {
                        RefreshState();
                    }
                    else if (viewTask.status == RequestTask.Status.Failed) {
                        mCollectionPageMediator.CurrentUIState = CollectionPageMediator.UIState.error;
                    }
                    RenderCreationList();
                }
            }
        }

        /// <summary>
        /// Empty/normal is decided here only while the creation page is showing; otherwise the
        /// mediator computes the state for its own page.
        /// </summary>
        void RefreshState() {
            if (mCollectionPageMediator.IsAtCreationPage) {
                if (modules.Count == 0) {
                    mCollectionPageMediator.CurrentUIState = CollectionPageMediator.UIState.empty;
                }
                else
                {
                    mCollectionPageMediator.CurrentUIState = CollectionPageMediator.UIState.normal;
                }
            }
            else
            {
                mCollectionPageMediator.RefreshState();
            }
        }

        /// <summary>
        /// Only modules that are fully unlocked after this material arrives are queued; a module
        /// that still lacks other sprites gets no effect.
        /// </summary>
        void OnUnlockRole(ProductInfo product) {
            List<ModuleData> modulesA = dataModule.GetModulesUseThisMaterialId(product.materialId);
            foreach (var module in modulesA) {
                if (module.IsUnlocked()) {
                    justUnlockModuleList.Add(module);
                }
            }
            RenderCreationList();
        }
        /// <summary>
        /// Setting numItems on a virtual list refreshes the visible rows, so this also redraws rows
        /// when the count is unchanged; nothing happens off the creation page.
        /// </summary>
        void RenderCreationList() {
            
            if (mCollectionPageMediator.IsAtCreationPage) {
                mListCreation.numItems = modules.Count;
            }
        }
        

        /// <summary>
        /// The index is taken before rendering; if the module is not in modules no scroll happens,
        /// but navigateModule stays set until that module's row renders or OnRemove runs.
        /// </summary>
        public void NavigateToMudule(ModuleData module) {
            
            navigateModule = module;
            int index = modules.IndexOf(module);
            RenderCreationList();
            if (index >= 0) {
                mListCreation.ScrollToView(index, true, true);
            }
        }

        /// <summary>
        /// The "other" creation item carries the module's name, sb3 URL and cover, and
        /// CurEnterMineFreeCreation is cleared so only this item is current in the proxy.
        /// </summary>
        public void EnterFreeCreation(ModuleData module) {
            HotLog.LogTrack("[Collection]", "EnterFreeCreation module name = " + module.name);
            FreeCreationOtherListItem freeCreationOtherListItem = new FreeCreationOtherListItem();
            freeCreationOtherListItem.Name = module.name;
            freeCreationOtherListItem.Url = module.sb3;
            freeCreationOtherListItem.Cover = module.cover;

            FreeCreationProxy freeCreationProxy = VeryFacade.Instance.RetrieveProxy(ProxyNames.FreeCreationProxy) as FreeCreationProxy;  
            freeCreationProxy.CurFreeCreationType = HomepageCreationModel.Type.Scratch;
            freeCreationProxy.CurEnterMineFreeCreation = null;
            freeCreationProxy.CurEnterOtherFreeCreation = freeCreationOtherListItem;
            
            var template = new Scratch2DMortonQuestionTemplate(null);
            if (freeCreationOtherListItem != null) {
                template.usedModuleId = module.id;
                template._sb3Url = freeCreationOtherListItem.Url;
                template.defaultCoverUrl = freeCreationOtherListItem.Cover;
            }
            VeryFacade.Instance.SendNotification(NotificationEvents.CMD_ENTER_FREE_CREATION, template);
        }

        void OnCoinChange(int coinNum) {
            
        }

        /// <summary>
        /// The loader is visible when the row is locked (controller index 0) or an effect is
        /// requested; the spine is created once per loader and plays from its load callback, using
        /// the play value of that first call.
        /// </summary>
        void AddUnlockEffect(GComponent creationItem, bool play)
        {
            GLoader3D unlock_loader = creationItem.GetChildByPath("icon.unlock_loader").asLoader3D;
            Controller unlockCtrl = creationItem.GetController("unlock");

            unlock_loader.visible = (unlockCtrl.selectedIndex == 0) || play;
            
            if (mSpineLoaderDic.ContainsKey(unlock_loader))
            {
                PlaySpineAnim(mSpineLoaderDic[unlock_loader].SkeletonAnimation, play);
            }
            else
            {
                mSpineLoaderDic[unlock_loader] = UISpineLoader.LoadSpine(unlock_loader, "prefab/eff_collect_unlock.prefab", 1f,
                    (GameObject spine) => {
                        SkeletonAnimation animation = spine?.GetComponent<SkeletonAnimation>();

                        if (animation != null)
                        {
                            PlaySpineAnim(animation, play);
                        }
                    });
            }
        }

        /// <summary>
        /// Clearing track 0 first restarts the non-looping "animation" from its start; with play
        /// false it is set and then cleared at once, leaving nothing playing.
        /// </summary>
        void PlaySpineAnim(SkeletonAnimation mLoadingSpineAnim, bool play)
        {
            if (mLoadingSpineAnim != null && mLoadingSpineAnim.AnimationState != null)
            {
                mLoadingSpineAnim.AnimationState.ClearTrack(0);
                mLoadingSpineAnim.AnimationState.SetAnimation(0, "animation", false);
                if (!play) {
                    mLoadingSpineAnim.AnimationState.ClearTrack(0);
                }
            }
        }
        /// <summary>
        /// Row objects are reused across modules, so every handler here is installed with Set,
        /// which replaces the previous module's handler, instead of Add.
        /// </summary>
        void OnRenderCreationItem(int index, GObject item) {

            GComponent creationIcon = item.asCom.GetChild("icon").asCom;

            GTextField title = item.asCom.GetChild("title").asTextField;
            GTextField titleAlign = item.asCom.GetChild("title_align").asTextField;
            GTextField description = item.asCom.GetChild("desc").asTextField;

            Controller iconState = creationIcon.GetController("loading_state");
            GGraph bg = item.asCom.GetChild("bg").asGraph;
            CustomGLoader iconLoader = creationIcon.GetChild("icon").asLoader as CustomGLoader;
            GList roleList = item.asCom.GetChild("list_role").asCom.GetChild("list").asList;
            GList tagList = item.asCom.GetChild("list_label").asList;

            GButton btnArrowRight = item.asCom.GetChild("btn_arrow_right").asButton;
            GButton btnArrowLeft = item.asCom.GetChild("btn_arrow_left").asButton;
            
            GButton btnCreate = item.asCom.GetChild("btn_create").asButton;

            Controller unlockCtrl = item.asCom.GetController("unlock");
            GProgressBar progressBar = item.asCom.GetChild("progress").asProgress;
            GTextField progressText = progressBar.GetChild("title1").asTextField;
            ModuleData module = modules[index];

            item.data = module;
            bg.color = Color.white;
            title.text = module.name;
            titleAlign.text = module.name;
            description.text = module.desc;

            // Index 1 means unlocked, 0 locked; the following call with false stops any effect
            // left on a reused row.
            unlockCtrl.SetSelectedIndex(module.IsUnlocked() ? 1 : 0);
            AddUnlockEffect(item.asCom, false);

            // Compared before the URL is assigned: if the loader already shows this cover the
            // state is 1 at once, otherwise 0 until the download callback sets 1 on success or 2
            // on failure.
            iconState.SetSelectedIndex(iconLoader.url == module.cover ? 1 : 0);
            iconLoader.url = module.cover;
            iconLoader.DownloadCallback = (bool isOk, Texture2D texture)=> {
                iconState.SetSelectedIndex(isOk ? 1 : 2);
            };

            btnArrowRight.onClick.Set(()=> {
                roleList.scrollPane.ScrollRight(10, true);
            });
            btnArrowLeft.onClick.Set(()=> {
                roleList.scrollPane.ScrollLeft(10, true);
            });
            // The right arrow hides at the right end; the left arrow shows once the strip has
            // moved more than 1 pixel from the left.
            roleList.scrollPane.onScroll.Set(() => {
                btnArrowRight.visible = !roleList.scrollPane.isRightMost;
                btnArrowLeft.visible = roleList.scrollPane.scrollingPosX > 1;
            });
            roleList.scrollPane.mouseWheelEnabled = false;

            // Counts sprites whose product exists and is owned; with 3 of 5 owned the text reads
            // 3/5 with the 3 colored, and the bar runs 0 to 5 at 3.
            int unlockedCount = 0;
            foreach (var materialId in module.sprites) {
                ProductInfo product = DataManager.Instance.Materials.GetProductByMaterialId(materialId);
                if (product != null && product.isHad) {
                    unlockedCount++;
                }
            }
            progressText.text = string.Format("[color=#FF5000]{0}[/color]/{1}", unlockedCount, module.sprites.Length);
            progressBar.max = module.sprites.Length;
            progressBar.value = unlockedCount;

            // Renders each role card from this row's module; a material with no product resets the
            // card to card_state 0.
            roleList.itemRenderer = (int index1, GObject item1) => {
                string materialId = module.sprites[index1];
                GComponent content = item1.asCom.GetChild("content").asCom;
                ProductInfo product = DataManager.Instance.Materials.GetProductByMaterialId(materialId);
                if (product != null) {
                    item1.asCom.data = product;
                    float scale = 0.66f;
                    mCollectionPageMediator.RenderItem(content, product, scale);
                    item1.asCom.onClick.Set(()=> {
                        mCollectionPageMediator.Track("u3d_creativezone_character_click", "", materialId);
                        VeryFacade.Instance.ShowWindowAsync("PopupCollectionActorTip.Collection", new object[] { product }, true);

                    });
                } else {
                    Controller controller = content.GetController("card_state");
                    controller.selectedIndex = 0;
                }
            };
            roleList.numItems = module.sprites.Length;


            // Shows at most the first two tags, each cut to 12 characters, so a 15-character tag
            // shows its first 12.
            tagList.itemRenderer = (int index1, GObject item1) => {
                GTextField tagTitle = item1.asCom.GetChild("title").asTextField;
                string text = module.tags[index1];
                if (text.Length > 12) {
                    text = text.Substring(0, 12);
                }
                tagTitle.text = text;
            };
            tagList.numItems = Mathf.Min(2, module.tags.Length);

            btnCreate.onClick.Set(() => {
                mCollectionPageMediator.Track("u3d_creativezone_tocreative_click", module.name, "");
                EnterFreeCreation(module);
            });

            // Plays the unlock effect once and removes the module so later renders of the row do
            // not replay it.
            if (justUnlockModuleList.Contains(module)) {
                AddUnlockEffect(item.asCom, true);
                justUnlockModuleList.Remove(module);
            }

            // Stop before Play restarts the highlight if it is already running; clearing
            // navigateModule keeps it to one play.
            if (navigateModule != null && navigateModule == module) {
                Transition highlightTran = item.asCom.GetTransition("highlight");
                highlightTran.Stop();
                highlightTran.Play();
                navigateModule = null;
            }
            DelayRefreshArrow(roleList);

        }

        /// <summary>
        /// After 100 ms, invokes the role strip's onScroll handler directly so both arrows match
        /// the current scroll position without waiting for a user scroll.
        /// </summary>
        async void DelayRefreshArrow(GList list) {
            await FSTask.Delay(100);
            //Refresh Arrow
            list.scrollPane.onScroll.Call();
        }
    }
}
