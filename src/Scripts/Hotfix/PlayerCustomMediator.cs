/*
 * Runs the 3D avatar dress-up screen, with three tabs: shop, cupboard, and a portrait tab handled
 * by PlayerMakeFaceUI. OnCreate binds widgets and handlers; OnRegister runs each time the view is
 * shown: it loads server data, sets up the camera, and either plays the first-time greeting or
 * opens the shop tab; OnRemove undoes its subscriptions. The tab, model-type and quality selectors
 * set currentPanelType, currentModelType and currentQuality. RefreshItemList then rebuilds
 * filterEquips, the shared list that both item renderers and click handlers index into. Try-ons go
 * through ExchangePreviewEquip into equipsOnPreview, and leaving a tab or going back routes
 * through RestoreEquip and AskSave, which either save through the proxy or revert the model.
 */
using System;
using VeryFS.Framework.Runtime;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using IDEGUI.Data;
using System.Linq;
using Scripts.Application.Models;

namespace Scripts.Hotfix
{
    [View("PlayerCustomUI.3DPlayer")]
    public class PlayerCustomMediator : VeryMediator
    {
        /// <summary>
        /// PlayerPrefs key for the last saved outfit without a suit. UpdateLastSavedNoneSuitEquips
        /// writes it as equip IDs joined by '_', and InitLastSavedNoneSuitEquips parses it back.
        /// </summary>
        private const string LastSavedNoneSuitKey = "last_saved_none_suit";

        /// <summary>
        /// SelectPanelBtn casts a button's position in panelRadios to this enum. OnCreate fills
        /// panelRadios as shop, portrait, cupboard, so positions 0, 1 and 2 must stay in the order
        /// Shop, Portrait, Cupboard. None is never a tab; it marks lastPanelType before any tab has
        /// been selected.
        /// </summary>
        protected enum PanelType
        {
            Shop,
            Portrait,
            Cupboard,
            None,
        }

        /// <summary>
        /// OnRadioPageChanged casts mRadioPage.selectedIndex to this enum, so the order must follow
        /// the page list items. The values plus one are also sent as tracking fields.
        /// </summary>
        protected enum PageType
        {
            Avatar,
            Photo,
        }

        /// <summary>
        /// Records what triggered a save or restore. It decides whether AskSave shows a dialog,
        /// whether a failed save reverts the model, and whether navigation back follows.
        /// </summary>
        protected enum ClickAction
        {
            ClickBack,
            ClickTab,
            ClickBtnSave,
        }

        /// <summary>
        /// The order here defines the tab index to PanelType mapping used by SelectPanelBtn. Its
        /// Count minus one is also the child index each selected tab button is moved to.
        /// </summary>
        List<FairyGUI.GButton> panelRadios = new List<FairyGUI.GButton>();

        FairyGUI.GComponent panel;

        FairyGUI.GGraph rotateAreaView;
        /// <summary>
        /// Holds four rendered items. Each item's index is cast directly to EquipQuality, both in
        /// OnRenderItemQuality and in OnQualityItemClick.
        /// </summary>
        FairyGUI.GList qualityRaidoGroup;
        /// <summary>
        /// Item positions map to model types in OnModelTypeClick and RefreshEquipTypeRadio: 0 Suit,
        /// 1 Hair, 2 Top, 3 Bottom, 4 Shoe, 5 Decorate.
        /// </summary>
        FairyGUI.GList equipRadioGroup;
        /// <summary>
        /// Cupboard list. It renders from filterEquips, and its child index is used as the index
        /// into filterEquips when an item is clicked.
        /// </summary>
        FairyGUI.GList equipGList;
        /// <summary>
        /// Shop list. Like equipGList, it renders from filterEquips and maps clicked children back
        /// by index.
        /// </summary>
        FairyGUI.GList shopGlist;
        FairyGUI.GList mRadioPage;
        FairyGUI.GButton btnArrowRight;
        FairyGUI.GButton btnArrowLeft;
        FairyGUI.GGraph scaleContent;

        FairyGUI.GComponent panelRadioParent;
        FairyGUI.GButton btnCupboardRadio;
        FairyGUI.GButton btnShopRadio;
        FairyGUI.GButton btnPortaitRadio;
        FairyGUI.GImage cupboardNewIcon;
        FairyGUI.GImage shopNewIcon;
        FairyGUI.Controller radioShadowCtr;

        /// <summary>
        /// The tab button selected before the current one. SelectPanelBtn clears its selected flag
        /// when another tab is picked.
        /// </summary>
        FairyGUI.GButton lastPanelRadio;

        FairyGUI.GButton btnSave;
        FairyGUI.GButton btnFirstSave;
        FairyGUI.GLoader question;
        FairyGUI.GComponent coinBar;

        FairyGUI.GGroup questionMsg;

        FairyGUI.GLoader btnReset;
        FairyGUI.GButton btnBack;

        FairyGUI.Controller showFirstRadioCtrl;
        FairyGUI.Controller firstTimeCtrl;
        FairyGUI.Controller panelRadioCtrl;
        FairyGUI.Controller parentPanelRadioCtrl;


        FairyGUI.Controller emptyListCtrl;
        /// <summary>
        /// Page 1 means there are pending try-ons that are all owned and not already saved.
        /// OnBtnSaveClick and RestoreEquip only offer a save when it is on page 1.
        /// </summary>
        FairyGUI.Controller saveButtonSate;
        // hello msg
        FairyGUI.GComponent helloMsgbox;
        FairyGUI.Transition hideOnBegin;
        FairyGUI.Transition transitIn;
        FairyGUI.Transition helloMsgIn;
        FairyGUI.GComponent btnGotoShop;

        /// <summary>
        /// Result of the current tab, model type and quality filter. Renderers and click handlers
        /// read it by list index, so it must match what the visible list was last built from.
        /// </summary>
        List<EquipData> filterEquips = new List<EquipData>();
        List<ShopData> filterShopData = new List<ShopData>();
        /// <summary>
        /// Non-suit equip IDs (hair, decorate, top, bottom, shoe) from the last saved outfit.
        /// ExchangePreviewEquip uses them to rebuild a full outfit when the player leaves a suit
        /// for a single piece.
        /// </summary>
        List<int> lastSavedEquips = new List<int>();
        /// <summary>
        /// Holds at most one unsaved try-on per model type. Any entry counts as an unsaved change
        /// in HasMadeChanges.
        /// </summary>
        Dictionary<ModelType, EquipData> equipsOnPreview = new Dictionary<ModelType, EquipData>();

        /// <summary>
        /// Stays None until the first SelectPanelBtn call, and OnRemove resets it to None.
        /// RestoreEquip does nothing while it is None.
        /// </summary>
        PlayerCustomMediator.PanelType lastPanelType = PlayerCustomMediator.PanelType.None;
        PlayerCustomMediator.PanelType currentPanelType = PanelType.Cupboard;
        ModelType currentModelType = ModelType.Suit;
        EquipQuality currentQuality = EquipQuality.EMPTY;

        /// <summary>
        /// Copied from the proxy in OnRegister. It is cleared after the first successful portrait
        /// save in FirstSaveAsync.
        /// </summary>
        bool isFirstTime = false;

        /// <summary>
        /// Passed as the second argument of camera TransitTo calls. It is true only while
        /// OnRegister runs, so the greeting's later tab switch sees false.
        /// </summary>
        bool justEnter = true;

        private PlayerMakeFaceUI playerMakeFaceUI;
        private ModelRotationUI rotationUI;
        /// <summary>
        /// Size of scaleContent captured in OnCreate. ScaleContent compares the current size
        /// against it.
        /// </summary>
        private Vector2 designSize;

        private PageType curPage;

        private Player3DProxy proxy;
        private FairyGUI.GTextInput editorTxt;

        public override string MediatorName => "PlayerCustomMediator";

        /// <summary>
        /// True while the proxy reports at least one free makeup save. A count of 0 or below means
        /// saving costs coins (see AskSave).
        /// </summary>
        private bool HasFreeSaveMakeup => proxy.LeftFreeMakeupCount > 0;

        /// <summary>
        /// Resolves all view children once and wires every handler. The handlers read mediator
        /// fields at click time, so OnRegister only has to reset state.
        /// </summary>
        public override void OnCreate()
        {
            // The proxy supplies equip ownership, shop data, server requests and tracking to
            // almost every method below.
            proxy = Facade.RetrieveProxy("Player3DProxy") as Player3DProxy;
            question = ViewComponent.GetChild("question").asLoader;
            questionMsg = ViewComponent.GetChild("msg_question").asGroup;
            coinBar = ViewComponent.GetChild("coinbar").asCom;


            helloMsgbox = ViewComponent.GetChild("msgbox").asCom;
            hideOnBegin = ViewComponent.GetTransition("hide_on_begin");
            transitIn = ViewComponent.GetTransition("transit_in");
            btnSave = ViewComponent.GetChild("btn_save").asButton;
            saveButtonSate = btnSave.GetController("save_state");
            btnFirstSave = ViewComponent.GetChild("btn_first_save").asButton;
            btnBack = ViewComponent.GetChild("btn_back").asButton;
            btnReset = ViewComponent.GetChild("btn_reset").asLoader;
            parentPanelRadioCtrl = ViewComponent.GetController("panel_radio");

            panel = ViewComponent.GetChild("content").asCom;
            scaleContent = ViewComponent.GetChild("scaleContent").asGraph;
            rotateAreaView = ViewComponent.GetChild("rotate_touch_area").asGraph;
            qualityRaidoGroup = panel.GetChild("quality_radio_group").asList;
            showFirstRadioCtrl = panel.GetController("show_radio");
            firstTimeCtrl = ViewComponent.GetController("first_time");
            equipRadioGroup = panel.GetChild("equip_radio_group").asList;
            equipGList = panel.GetChild("list_equip").asList;
            shopGlist = panel.GetChild("list_shop").asList;
            mRadioPage = ViewComponent.GetChild("list_page").asList;
            panelRadioCtrl = panel.GetController("panel_radio");

            btnArrowRight = panel.asCom.GetChild("arrow_right").asButton;
            btnArrowLeft = panel.asCom.GetChild("arrow_left").asButton;

            panelRadioParent = panel.asCom.GetChild("panel_radio").asCom;
            btnCupboardRadio = panelRadioParent.GetChild("btn_cupboard").asButton;
            btnShopRadio = panelRadioParent.GetChild("btn_shop").asButton;
            btnPortaitRadio = panelRadioParent.GetChild("btn_portait").asButton;
            cupboardNewIcon = panelRadioParent.GetChild("new_cupboard").asImage;
            shopNewIcon = panelRadioParent.GetChild("new_shop").asImage;

            radioShadowCtr = panelRadioParent.GetController("select");

            helloMsgIn = ViewComponent.GetTransition("msg_in");

            emptyListCtrl = this.panel.GetController("empty");

            btnGotoShop = panel.GetChild("btn_goto_shop").asCom;

            // FairyGUI's Set replaces any existing callback, while Add appends one. That matters
            // if the same listener is ever bound again.
            btnCupboardRadio.onClick.Set(OnPanelBtnClick);
            btnPortaitRadio.onClick.Set(OnPanelBtnClick);
            btnShopRadio.onClick.Set(OnPanelBtnClick);
            qualityRaidoGroup.onClickItem.Set(OnQualityItemClick);
            equipRadioGroup.onClickItem.Set(OnModelTypeClick);
            shopGlist.onClickItem.Set(OnShopItemClick);
            btnSave.onClick.Set(OnBtnSaveClick);
            btnFirstSave.onClick.Set(OnBtnFirstSaveClick);
            btnReset.onClick.Set(OnBtnResetClick);
            btnBack.onClick.Set(OnBtnBackClick);
            mRadioPage.onClickItem.Add(OnRadioPageChanged);
            btnGotoShop.onClick.Add(OnGotoShopClick);

            // Lists call these renderers whenever numItems is set. The equip and shop renderers
            // index into filterEquips.
            qualityRaidoGroup.itemRenderer = OnRenderItemQuality;
            equipGList.itemRenderer = OnRenderItemEquip;
            shopGlist.itemRenderer = OnRenderItemShop;

            // The insertion order defines tab indexes 0 Shop, 1 Portrait, 2 Cupboard, matching
            // PanelType.
            panelRadios.Add(btnShopRadio);
            panelRadios.Add(btnPortaitRadio);
            panelRadios.Add(btnCupboardRadio);

            // Touch devices have no hover, so a tap shows the help text. The onTouchBegin handler
            // on the view hides it again on the next touch.
            if (UnityEngine.Application.isMobilePlatform)
            {
                question.onClick.Set(() =>
                {
                    questionMsg.visible = true;
                });
            }
            else
            {
                question.onRollOver.Set(() =>
                {
                    questionMsg.visible = true;
                });
                question.onRollOut.Set(() =>
                {
                    questionMsg.visible = false;
                });
            }


            coinBar.onClick.Set(() =>
            {
                Facade.ShowWindowAsync("PopupCoinDetail.Main");
            });

            // Any press on the view hides the help text. A tap on the question icon still ends
            // with the text visible, because its click fires after the press.
            ViewComponent.onTouchBegin.Set(() => 
            {
                questionMsg.visible = false;
            });

            // The arrows scroll the model-type radio list. The onScroll handler below keeps their
            // visibility in step with the scroll position.
            btnArrowRight.onClick.Set(() =>
            {
                equipRadioGroup.scrollPane.ScrollRight(10f, true);
            });
            btnArrowLeft.onClick.Set(() =>
            {
                equipRadioGroup.scrollPane.ScrollLeft(10f, true);
            });

            equipRadioGroup.scrollPane.onScroll.Set(() =>
            {
                btnArrowRight.visible = !equipRadioGroup.scrollPane.isRightMost;
                // The left arrow hides once the list is within one pixel of its left edge, which
                // also absorbs fractional scroll positions.
                btnArrowLeft.visible = equipRadioGroup.scrollPane.scrollingPosX > 1;
            });

            // The design size is taken before any scaling. ScaleContent later compares the live
            // size against it.
            designSize = new Vector2(scaleContent.width, scaleContent.height);
            proxy.OnFreeMakeupCountChange += (int leftCount) =>
            {
                // Negative counts show as 0, so a count of -1 displays as 0 free saves.
                int count = leftCount < 0 ? 0 : leftCount; 
                FairyGUI.GTextField txt = btnSave.GetChild("free_num").asTextField;
                txt.text = $"（剩余免费{count}次）";
            };

            // The face editor shares the content panel and follows this mediator's OnRegister and
            // OnRemove calls.
            this.playerMakeFaceUI = new PlayerMakeFaceUI();
            this.playerMakeFaceUI.OnCreate(this.panel);

            editorTxt = ViewComponent.GetChild("editorTxt").asTextInput;
            editorTxt.touchable = false;

        }

        /// <summary>
        /// The first argument, when present, is an int entry source that is sent to tracking.
        /// Without arguments, from stays 1 and nothing is tracked.
        /// </summary>
        public override void OnRegister(params object[] args)
        {
            int from = 1;
            if (args.Length != 0)
            {
                from = (int)args[0];
                TrackMallEntrySource(from);
                UniversalEventTrack.TrackAvatarClick(from);
            }

            // Read before the controllers below, because they all branch on it.
            this.isFirstTime = this.proxy.IsFirstTimeEnterUI;
            this.curPage = PageType.Avatar;
            AvatarMgr.Instance.Camera.Visible = true;
            this.justEnter = true;
            // Fire-and-forget: it shows the modal wait and fills the save cost and shop badge
            // after the server replies, while the code below keeps running.
            GetSvrInfo();

            AvatarMgr.Instance.TransitToMakeupStage();
            this.playerMakeFaceUI.OnRegister();

            // OnEquipDone closes the modal wait that ExchangePreviewEquip opens for every model
            // change.
            AvatarMgr.Instance.PlayerModel.OnEquipDone += OnEquipDone;
            this.rotationUI = new ModelRotationUI(this.rotateAreaView);
            // Starts on index 1, the portrait tab, and keeps the parent controller on the same
            // page.
            this.panelRadioCtrl.selectedIndex = 1;
            this.parentPanelRadioCtrl.selectedIndex = this.panelRadioCtrl.selectedIndex;

            // Setting numItems renders the four quality items. The first one is then clicked, so
            // the selection visuals and RefreshItemList run once, and currentQuality is set to
            // EMPTY afterwards.
            qualityRaidoGroup.numItems = 4;
            qualityRaidoGroup.GetChildAt(0).onClick.Call();
            currentQuality = EquipQuality.EMPTY;

            // After 100 ms, runs the onScroll handler so the arrow buttons match the list's
            // initial scroll position.
            DelayRefreshArrow(equipRadioGroup);
            this.ScaleContent();

            DataUser.onCoinChange += OnCoinChange;
            // Draws the current balance immediately, since the subscription only reports later
            // changes.
            OnCoinChange(DataUser.GlobalTotalCoin);

            // First-time players see only the portrait flow and no save button until
            // FirstSaveAsync succeeds.
            showFirstRadioCtrl.selectedIndex = isFirstTime ? 0 : 1;

            // 第一次进入
            firstTimeCtrl.selectedIndex = isFirstTime ? 1 : 0;
            btnSave.visible = isFirstTime ? false : true;
            if (isFirstTime)
            {
                AvatarMgr.Instance.Camera.TransitTo(PlayerCamera.CameraSate.Greet, true);

                PlayGreetAnimation();
                // Records the first visit, so the next OnRegister reads IsFirstTimeEnterUI as
                // false.
                proxy.SaveFirstTimeEnterUI();
            }
            else
            {
                // Returning players land on the shop tab with tracking source 1. The first
                // model-type radio (Suit) is then clicked to fill the list.
                SelectPanelBtn(btnShopRadio);
                TrackPanelShow(1);
                equipRadioGroup.GetChildAt(0).onClick.Call();
            }

            // PlayGreetAnimation is still awaiting at this point, so its later SelectPanelBtn call
            // runs with justEnter false.
            justEnter = false;

            editorTxt.visible = false;

            // With no stored outfit yet, the list is seeded from the config equips when a suit is
            // worn, or from the current equips otherwise, so it never holds a suit. An existing
            // key is loaded instead.
            if (!PlayerPrefs.HasKey(LastSavedNoneSuitKey))
            {
                if (AvatarMgr.Instance.PlayerModel.IsSuitUnitOnDress())
                {
                    UpdateLastSavedNoneSuitEquips(AvatarMgr.Instance.PlayerModel.InitEquipFromConfig());
                }
                else
                {
                    UpdateLastSavedNoneSuitEquips(AvatarMgr.Instance.PlayerModel.CurretnEquip);
                }
            }
            else
            {
                this.InitLastSavedNoneSuitEquips();
            }

            proxy.JustDressUp = false;

            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            appProxy.QuestManager.SetEnterPlayerCustomUI();
        }

        /// <summary>
        /// A successful purchase changes ownership, which RefreshSaveBtnState checks through
        /// IsInCupboard.
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            return new[]
            {
                "EVENT_ON_EQUIP_BUY_SUCCESS",
            };
        }

        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            switch (notification.Name)
            {
                case "EVENT_ON_EQUIP_BUY_SUCCESS":
                    this.RefreshSaveBtnState();
                    break;
            }
        }

        /// <summary>
        /// Resets the tab history, previews and model type, so the next OnRegister starts as if
        /// freshly opened.
        /// </summary>
        public override void OnRemove()
        {
            AvatarMgr.Instance.Camera.Visible = false;
            this.playerMakeFaceUI.OnRemove();

            AvatarMgr.Instance.PlayerModel.OnEquipDone -= OnEquipDone;
            DataUser.onCoinChange -= OnCoinChange;
            AvatarMgr.Instance.PlayerModel.TweenToDefauldRotation();
            this.rotationUI = null;
            this.lastPanelType = PanelType.None;
            this.equipsOnPreview.Clear();
            this.currentModelType = ModelType.Suit;
        }

        private void TrackMallEntrySource(int source)
        {
            var prop = new Dictionary<string, object>();
            prop["mall_entry_source"] = source;
            proxy.Track("mall_show", prop);
        }

        /// <summary>
        /// Keeps the modal wait up across the server request. The shop badge reflects only HairSide
        /// new items.
        /// </summary>
        private async void GetSvrInfo()
        {
            TriggerWaitingLoaing(true);
            await proxy.RequestPlayer3DSummary();

            btnSave.GetChild("num").asTextField.text = proxy.makeupCostCoin.ToString();
            shopNewIcon.visible = proxy.HasNewShopItem(ModelType.HairSide);
            TriggerWaitingLoaing(false);
        }

        /// <summary>
        /// Timeline after the two sounds load: at 1 s the hello animation plays with the jump
        /// sound; at 2 s the hello sound and message play; at 4 s the content slides in, the
        /// portrait tab is selected and the first model-type radio is clicked.
        /// </summary>
        private async void PlayGreetAnimation()
        {
            hideOnBegin.Play();
            await AudioModule.LoadSound("audio/jump.mp3");
            await AudioModule.LoadSound("audio/player_hello.mp3");

            await FSTask.Delay(1000);
            AvatarMgr.Instance.PlayerModel.PlayAnimation("hello");
            AudioModule.PlaySound("audio/jump.mp3");

            await FSTask.Delay(1000);
            AudioModule.PlaySound("audio/player_hello.mp3");
            helloMsgIn.Play();
            await FSTask.Delay(2000);
            transitIn.Play();
            SelectPanelBtn(btnPortaitRadio);
            equipRadioGroup.GetChildAt(0).onClick.Call();

            await FSTask.Delay(1000);
        }

        /// <summary>
        /// Sets each model-type radio's "dot" page to 1 when that type has new items in the source
        /// of the current tab. Portrait shows no dots. Indexes beyond 5 fall back to Suit.
        /// </summary>
        private void RefreshEquipTypeRadio()
        {
            for (int i = 0; i < equipRadioGroup.numChildren; i++)
            {
                ModelType modelType = ModelType.Suit;
                switch (i)
                {
                    case 0:
                        modelType = ModelType.Suit;
                        break;
                    case 1:
                        modelType = ModelType.Hair;
                        break;
                    case 2:
                        modelType = ModelType.Top;
                        break;
                    case 3:
                        modelType = ModelType.Bottom;
                        break;
                    case 4:
                        modelType = ModelType.Shoe;
                        break;
                    case 5:
                        modelType = ModelType.Decorate;
                        break;
                }


                FairyGUI.Controller ctr = equipRadioGroup.GetChildAt(i).asCom.GetController("dot");
                // Because && binds tighter than ||, this reads as (new shop item and Shop tab) or
                // (new cupboard item and Cupboard tab).
                ctr.selectedIndex = proxy.HasNewShopItem(modelType) && currentPanelType == PanelType.Shop || proxy.HasNewCupboardItem(modelType) && currentPanelType == PanelType.Cupboard ? 1 : 0;
            }
        }

        /// <summary>
        /// Rebuilds filterEquips for the current tab, model type and quality, then sets the
        /// matching list's numItems, which redraws it. The portrait tab leaves filterEquips and
        /// both lists untouched.
        /// </summary>
        private void RefreshItemList()
        {
            if (currentPanelType == PanelType.Cupboard)
            {
                filterEquips.Clear();
                foreach (int equipId in proxy.CupboardEquipList)
                {
                    var equipData = EquipData.GetData(equipId);
                    // Keeps owned items of the current type that are not parts of a suit. They
                    // must match the chosen quality, or any quality when EMPTY is chosen.
                    if (equipData.Type == currentModelType && !this.IsBelongToSuit(equipId) && (equipData.Quality == (int)currentQuality || currentQuality == EquipQuality.EMPTY))
                    {
                        filterEquips.Add(equipData);
                    }
                }
                equipGList.numItems = filterEquips.Count;
            }
            else if (currentPanelType != PanelType.Portrait)
            {
                List<int> allEquips = new List<int>();
                foreach (var item in proxy.shopDic)
                {
                    var shopData = item.Value;
                    // The false argument lets shop entries whose equip data is missing come back
                    // as null, and those are skipped.
                    var equipData = EquipData.GetData(shopData.equipId, false);
                    if (equipData != null && equipData.Type == currentModelType && !this.IsBelongToSuit(shopData.equipId) && (equipData.Quality == (int)currentQuality || currentQuality == EquipQuality.EMPTY))
                    {
                        allEquips.Add(shopData.equipId);
                    }
                }

                // 未拥有 > 已拥有 套装在前
                List<int> unownedEquips = new List<int>();
                List<int> ownedEquips = new List<int>();
                foreach (var equipId in allEquips)
                {
                    var equipData = EquipData.GetData(equipId);
                    if (equipData.Type == ModelType.Suit)
                    {
                        if (proxy.IsCombineInCupboard(equipId))
                        {
                            ownedEquips.Add(equipId);
                        }
                        else
                        {
                            unownedEquips.Add(equipId);
                        }
                    }
                    else
                    {
                        if (proxy.CupboardEquipList.Contains(equipId))
                        {
                            ownedEquips.Add(equipId);
                        }
                        else
                        {
                            unownedEquips.Add(equipId);
                        }
                    }
                }

                // Each group is sorted with a comparator on Quality before the unowned items are
                // added ahead of the owned ones.
                unownedEquips.Sort((equip1, equip2) =>
                {
                    var equip1Data = EquipData.GetData(equip1);
                    var equip2Data = EquipData.GetData(equip2);
                    return equip1Data.Quality < equip2Data.Quality ? 0 : 1;
                });

                ownedEquips.Sort((equip1, equip2) =>
                {
                    var equip1Data = EquipData.GetData(equip1);
                    var equip2Data = EquipData.GetData(equip2);
                    return equip1Data.Quality < equip2Data.Quality ? 0 : 1;
                });

                filterEquips.Clear();
                foreach (var equip in unownedEquips)
                {
                    filterEquips.Add(EquipData.GetData(equip));
                }

                foreach (var equip in ownedEquips)
                {
                    filterEquips.Add(EquipData.GetData(equip));
                }

                shopGlist.numItems = filterEquips.Count;
            }

            // Shows the empty state when the filter matched nothing. The portrait tab never shows
            // it.
            emptyListCtrl.selectedIndex = (filterEquips.Count == 0 && currentPanelType != PanelType.Portrait) ? 1 : 0;
        }

        /// <summary>
        /// ParentId 0 marks a top-level item. Otherwise the item belongs to a suit when its parent
        /// is a suit unit; for example, a piece whose parent IsSuitUnit is hidden from both lists
        /// and only reachable through the suit entry.
        /// </summary>
        private bool IsBelongToSuit(int equipId)
        {
            bool belongsToSuit = false;
            // parentId = 0 套装本身
            EquipData equipData = EquipData.GetData(equipId);
            if (equipData.ParentId != 0 && EquipData.GetData(equipData.ParentId).IsSuitUnit)
            {
                belongsToSuit = true;
            }
            return belongsToSuit;
        }

        private void ExchangePreviewEquip(EquipData newEquipRef)
        {
            // An item already worn returns here before the modal wait opens, so no OnEquipDone is
            // needed to close it.
            if (AvatarMgr.Instance.PlayerModel.HasEquipOnDress(newEquipRef.ID))
            {
                return;
            }

            // Closed by OnEquipDone once the model finishes the change started below.
            TriggerWaitingLoaing(true);

            // 去掉套装搭配
            if (newEquipRef.Type == ModelType.Suit)
            {
                // Picking a suit drops all single-piece try-ons, because the suit replaces them.
                equipsOnPreview.Clear();
            }
            else if (AvatarMgr.Instance.PlayerModel.IsSuitUnitOnDress())
            {
                // Leaving a suit for one piece refills every other slot from the last saved
                // non-suit outfit, so the model does not keep suit parts.
                equipsOnPreview.Clear();
                foreach (var id in this.lastSavedEquips)
                {
                    var ed = EquipData.GetData(id);
                    if (ed.Type == ModelType.Hair || ed.Type == ModelType.Decorate || ed.Type == ModelType.Top || ed.Type == ModelType.Bottom || ed.Type == ModelType.Shoe)
                    {
                        equipsOnPreview[ed.Type] = ed;
                    }
                }
            }


            // The slot key is currentModelType (the open radio), not the new item's Type.
            equipsOnPreview[currentModelType] = newEquipRef;


            List<int> equipIdList = new List<int>();
            // Iterates a copy, because entries are removed from equipsOnPreview inside the loop.
            // Already-saved items stop counting as changes but stay in the ID list sent to the
            // model.
            Dictionary<ModelType, EquipData> tmp = new Dictionary<ModelType, EquipData>(equipsOnPreview);
            foreach (var data in tmp.Values)
            {
                if (AvatarMgr.Instance.PlayerModel.IsSavedEquip(data.ID))
                {
                    equipsOnPreview.Remove(data.Type);
                }

                if (data.Type != ModelType.Suit)
                {
                    equipIdList.Add(data.ID);
                }
            }

            // A suit changes by its own ID and type. Pieces change together as a list that
            // excludes any suit entry.
            if (newEquipRef.Type == ModelType.Suit)
            {
                AvatarMgr.Instance.PlayerModel.ChangeEquip(newEquipRef.ID, newEquipRef.Type);
            }
            else
            {
                AvatarMgr.Instance.PlayerModel.ChangeEquip(equipIdList);
            }
            
        }

        /// <summary>
        /// Keeps only hair, decorate, top, bottom and shoe IDs. For example, [101, 205] is stored
        /// as "101_205", and a list with no such IDs stores an empty string.
        /// </summary>
        private void UpdateLastSavedNoneSuitEquips(List<int> equips)
        {
            this.lastSavedEquips.Clear();
            foreach (var id in equips)
            {
                var ed = EquipData.GetData(id);
                if (ed.Type == ModelType.Hair || ed.Type == ModelType.Decorate || ed.Type == ModelType.Top || ed.Type == ModelType.Bottom || ed.Type == ModelType.Shoe)
                {
                    this.lastSavedEquips.Add(id);
                }
            }

            string saveStr = string.Join('_', this.lastSavedEquips);
            // The old key is deleted and the new value written, and Save flushes it to disk right
            // away.
            PlayerPrefs.DeleteKey(LastSavedNoneSuitKey);
            PlayerPrefs.SetString(LastSavedNoneSuitKey, saveStr);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Appends every numeric token in the stored string to lastSavedEquips. Non-numeric tokens
        /// are skipped, so an empty stored string adds nothing.
        /// </summary>
        private void InitLastSavedNoneSuitEquips()
        {
            string saveStr = PlayerPrefs.GetString(LastSavedNoneSuitKey);
            var ids = saveStr.Split('_');
            foreach (var id in ids)
            {
                if (int.TryParse(id, out int equipId))
                {
                    this.lastSavedEquips.Add(equipId);
                }
            }
        }

        /// <summary>
        /// Updates the three save-button controllers and the reset button from the current tab and
        /// equipsOnPreview. Callers run it after any change to previews, tabs or ownership.
        /// </summary>
        private void RefreshSaveBtnState()
        {
            var ctrlMakeFace = btnSave.GetController("is_make_face");
            var hasFreeSave = btnSave.GetController("hasFreeSave");

            ctrlMakeFace.selectedIndex = currentPanelType == PanelType.Portrait ? 1 : 0;

            // Starts true only with pending try-ons, and becomes false if any entry is already
            // saved or not owned. A single unowned shop item therefore turns the save state off.
            bool hasPreviewEquip = equipsOnPreview.Count != 0;
            foreach (var item in equipsOnPreview)
            {
                if (AvatarMgr.Instance.PlayerModel.IsSavedEquip(item.Value.ID) || !proxy.IsInCupboard(item.Value.ID))
                {
                    hasPreviewEquip = false;
                    break;
                }
            }
            saveButtonSate.selectedIndex = hasPreviewEquip ? 1 : 0;
            // Reset appears outside the portrait tab whenever there are unsaved changes, either
            // equip previews or face edits.
            btnReset.visible = currentPanelType != PanelType.Portrait && this.HasMadeChanges();

            // The free-save badge applies only on the portrait tab.
            hasFreeSave.selectedIndex = (currentPanelType == PanelType.Portrait && HasFreeSaveMakeup) ? 1 : 0;
        }

        /// <summary>
        /// Clears the selection on every rendered shop cell and makes its buy button non-touchable.
        /// OnShopItemClick then re-enables it on the clicked cell only.
        /// </summary>
        private void DeSelectShopItems()
        {
            foreach (var item in shopGlist.GetChildren())
            {
                var ctr = item.asCom.GetController("selected");
                ctr.selectedIndex = 0;

                var btnBuy = item.asCom.GetChild("btn_buy").asCom;
                btnBuy.touchable = false;
            }
        }

        /// <summary>
        /// The portrait tab is also tracked as the mall page. A fromWhere of 0 means "no source"
        /// and leaves that field out.
        /// </summary>
        private void TrackPanelShow(int fromWhere = 0)
        {
            string pageName = currentPanelType == PanelType.Cupboard ? "wardrobe_show" : "mall_show";
            var contextType = string.Empty;
            var prop = new Dictionary<string, object>();
            // Maps the current model type to its analytics category label. Any other type sends an
            // empty string.
            switch (currentModelType)
            {
                case ModelType.Suit:
                    contextType = "套装";
                    break;
                case ModelType.Hair:
                    contextType = "头饰";
                    break;
                case ModelType.Top:
                    contextType = "上装";
                    break;
                case ModelType.Bottom:
                    contextType = "下装";
                    break;
                case ModelType.Shoe:
                    contextType = "鞋袜";
                    break;
                case ModelType.Decorate:
                    contextType = "饰品";
                    break;
            }

            prop["context_type"] = contextType;
            if (fromWhere != 0)
            {
                prop["fromWhere"] = fromWhere;
            }

            proxy.Track(pageName, prop);
        }

        private void OnCoinChange(int coinNum)
        {
            coinBar.GetChild("txt").text = coinNum.ToString();
        }

        /// <summary>
        /// Pairs with the modal wait opened in ExchangePreviewEquip and turns the model back to its
        /// default facing.
        /// </summary>
        private void OnEquipDone()
        {
            TriggerWaitingLoaing(false);
            AvatarMgr.Instance.PlayerModel.TweenToDefauldRotation();
        }

        /// <summary>
        /// Expects equipId to be a key of proxy.shopDic. A result of 1 refreshes the list, moving
        /// the bought item into the owned group, and shows the cupboard new badge.
        /// </summary>
        private async void ShowBuyWindow(int equipId)
        {
            var prop = new Dictionary<string, object>();
            prop["clothing_id"] = proxy.shopDic[equipId].productId;
            proxy.Track("mall_buy_click", prop);

            int ret = await Facade.ShowWindowAsync("PopupShopBuy.3DPlayer", new object[] { equipId });
            if (ret == 1)
            {
                RefreshItemList();
                cupboardNewIcon.visible = true;            }
        }

        #region ---------- Render ----------
        /// <summary>
        /// The controller page equals the list index. The item cast to EMPTY is drawn 138 wide and
        /// the others 128.
        /// </summary>
        private void OnRenderItemQuality(int index, FairyGUI.GObject cell)
        {
            EquipQuality quality = (EquipQuality)index;
            cell.width = quality == EquipQuality.EMPTY ? 138 : 128;
            var ctrl = cell.asCom.GetController("button_type");
            ctrl.SetSelectedIndex(index);
        }

        /// <summary>
        /// Draws one cupboard cell from filterEquips[index]. Handlers are bound with Set on each
        /// render, so redrawing a cell replaces them instead of stacking them.
        /// </summary>
        private void OnRenderItemEquip(int index, FairyGUI.GObject cell)
        {
            FairyGUI.GTextField txtName = cell.asCom.GetChild("name").asTextField;
            FairyGUI.GLoader pic = cell.asCom.GetChild("icon").asLoader;
            FairyGUI.Transition flashTransition = cell.asCom.GetTransition("flash");
            FairyGUI.Controller ctrlSelected = cell.asCom.GetController("selected");
            FairyGUI.Controller quality = cell.asCom.GetController("quality");
            FairyGUI.Controller ctrlHasUnEquip = cell.asCom.GetController("has_unequip");
            var btnUnEquip = cell.asCom.GetChild("btn_unequip").asButton;
            var clickArea = cell.asCom.GetChild("click_area").asGraph;
            FairyGUI.Controller gCtrlIsSuit = cell.asCom.GetController("is_suit");

            var item = filterEquips[index];
            ctrlSelected.selectedIndex = AvatarMgr.Instance.PlayerModel.HasEquipOnDress(item.ID) ? 1 : 0;
            // Rendering a new item marks it as viewed, plays the flash and refreshes the radio
            // dots. Only the first render after an item arrives flashes.
            if (this.proxy.IsNewCupboardItem(item.ID))
            {
                this.proxy.ViewCupboardItem(item.ID);
                flashTransition.Play();
                RefreshEquipTypeRadio();
            }
            txtName.text = item.Name;
            gCtrlIsSuit.selectedIndex = item.IsSuitUnit ? 1 : 0;
            // Quality values start at 1, so quality 1 maps to controller page 0.
            quality.selectedIndex = item.Quality - 1;

            // The unequip button appears only on a worn decorate item.
            ctrlHasUnEquip.selectedIndex = item.Type == ModelType.Decorate && ctrlSelected.selectedIndex == 1 ? 1 : 0;

            btnUnEquip.onClick.Set(() =>  
            {
                // Unequip previews the fixed equip ID 1056 in the current slot, then redraws the
                // list and save state.
                ExchangePreviewEquip(EquipData.GetData(1056));
                RefreshItemList();
                RefreshSaveBtnState();
            });

            clickArea.onClick.Set(OnEquipItemClick);

            // The icon folder is the text before the first '_' in Res. For example, Res "hair_012"
            // loads "texture/player3d/hair/hair_012.png".
            string[] typeAndId = item.Res.Split('_');
            string type = typeAndId[0];
            pic.url = $"texture/player3d/{type}/{item.Res}.png";
        }

        /// <summary>
        /// Draws one shop cell. The price and buy buttons both open the buy window for the captured
        /// equipId.
        /// </summary>
        private void OnRenderItemShop(int index, FairyGUI.GObject cell)
        {
            FairyGUI.GTextField txtName = cell.asCom.GetChild("name").asTextField;
            FairyGUI.GLoader pic = cell.asCom.GetChild("icon").asLoader;
            FairyGUI.Controller hasCtrl = cell.asCom.GetController("has");
            var btnPrice = cell.asCom.GetChild("btn_price").asCom;
            var btnBuy = cell.asCom.GetChild("btn_buy").asCom;
            FairyGUI.Controller selectCtrl = cell.asCom.GetController("selected");
            FairyGUI.Controller newCtrl = cell.asCom.GetController("is_new");
            FairyGUI.Controller gCtrlIsSuit = cell.asCom.GetController("is_suit");
            FairyGUI.Controller qualityCtrl = cell.asCom.GetController("quality");

            int equipId = filterEquips[index].ID;
            btnPrice.onClick.Set(() =>
            {
                ShowBuyWindow(equipId);
            });
            btnBuy.onClick.Set(() =>
            {
                ShowBuyWindow(equipId);
            });

            var item = filterEquips[index];
            string coinStr = "";
            hasCtrl.selectedIndex = proxy.IsInCupboard(equipId) ? 1 : 0;
            // Suits show the combined price from the proxy. Single pieces show their shopDic
            // price.
            if (item.Type == ModelType.Suit)
            {
                coinStr = proxy.GetCombinePrice(equipId).ToString();
            }
            else
            {
                coinStr = proxy.shopDic[equipId].price.ToString();
            }
            btnBuy.GetChild("num").asTextField.text = coinStr;
            btnPrice.GetChild("num").asTextField.text = coinStr;

            newCtrl.selectedIndex = proxy.IsShopItemNew(equipId) ? 1 : 0;
            gCtrlIsSuit.selectedIndex = item.IsSuitUnit ? 1 : 0;
            qualityCtrl.selectedIndex = item.Quality - 1;

            selectCtrl.selectedIndex = AvatarMgr.Instance.PlayerModel.HasEquipOnDress(equipId) ? 1 : 0;

            txtName.text = item.Name;

            string[] typeAndId = item.Res.Split('_');
            string type = typeAndId[0];
            pic.url = $"texture/player3d/{type}/{item.Res}.png";
        }
        #endregion

        /// <summary>
        /// The sender is the cell's click area, and its parent is the cell. The cell's child index
        /// is then used as the filterEquips index.
        /// </summary>
        private void OnEquipItemClick(FairyGUI.EventContext context)
        {
            foreach (var child in equipGList.GetChildren())
            {
                var ctr = child.asCom.GetController("selected");
                ctr.selectedIndex = 0;
            }

            var clickArea = context.sender as FairyGUI.GGraph;
            var item = clickArea.parent;
            var ctrl = item.GetController("selected");
            ctrl.selectedIndex = 1;


            int index = equipGList.GetChildIndex(item);
            // RefreshItemList rebuilds filterEquips after the try-on, and the tracking below reads
            // filterEquips at the same index afterwards.
            this.ExchangePreviewEquip(filterEquips[index]);
            this.RefreshItemList();
            RefreshSaveBtnState();

            EquipData curEqupData = filterEquips[index];
            int productId = 0;
            if (proxy.shopDic.ContainsKey(curEqupData.ID))
            {
                productId = proxy.shopDic[curEqupData.ID].productId;
            }
            var prop = new Dictionary<string, object>();
            // The dress-up type is 3 for the cupboard and 2 otherwise. goodsStatus is 2 when owned
            // and 1 when not. clothing_id stays 0 for items with no shop entry.
            prop["dress_up_type"] = currentPanelType == PanelType.Cupboard ? 3 : 2;
            prop["clothing_id"] = productId;
            prop["equip_id"] = curEqupData.ID;
            prop["goodsType"] = (int)curEqupData.Type;
            prop["combine"] = curEqupData.IsSuitUnit;
            prop["goodsStatus"] = proxy.IsInCupboard(curEqupData.ID) ? 2 : 1;
            proxy.Track("avatar_dress_up_goods_tryOn_click", prop);
        }


        private void OnShopItemClick(FairyGUI.EventContext context)
        {
            DeSelectShopItems();

            // For list click events, the clicked cell arrives as context.data.
            FairyGUI.GComponent item = context.data as FairyGUI.GComponent;
            var ctrl = item.GetController("selected");
            ctrl.selectedIndex = 1;

            var btnBuy = item.GetChild("btn_buy").asCom;
            btnBuy.touchable = true;

            int index = shopGlist.GetChildIndex(item);

            var equipData = filterEquips[index];
            this.ExchangePreviewEquip(equipData);

            // The new flag is cleared on the cell right away, and in the proxy by OnShopItemClick,
            // before the radio dots are recomputed.
            var newCtr = item.GetController("is_new");
            newCtr.selectedIndex = 0;

            RefreshSaveBtnState();

            this.proxy.OnShopItemClick(equipData.ID);
            RefreshEquipTypeRadio();
            EquipData curEqupData = filterEquips[index];
            int productId = 0;
            if (proxy.shopDic.ContainsKey(curEqupData.ID))
            {
                productId = proxy.shopDic[curEqupData.ID].productId;
            }
            var prop = new Dictionary<string, object>();
            prop["dress_up_type"] = 1;
            prop["clothing_id"] = productId;
            prop["equip_id"] = curEqupData.ID;
            prop["goodsType"] = (int)curEqupData.Type;
            prop["combine"] = curEqupData.IsSuitUnit;
            prop["goodsStatus"] = proxy.IsInCupboard(curEqupData.ID) ? 2 : 1;
            proxy.Track("avatar_dress_up_goods_tryOn_click", prop);
        }

        /// <summary>
        /// Sets the model type from the radio index and rebuilds the list. Only indexes 0 to 5
        /// change the type.
        /// </summary>
        private void OnModelTypeClick(FairyGUI.EventContext context)
        {
            switch (equipRadioGroup.selectedIndex)
            {
                case 0:
                    currentModelType = ModelType.Suit;
                    break;
                case 1:
                    currentModelType = ModelType.Hair;
                    break;
                case 2:
                    currentModelType = ModelType.Top;
                    break;
                case 3:
                    currentModelType = ModelType.Bottom;
                    break;
                case 4:
                    currentModelType = ModelType.Shoe;
                    break;
                case 5:
                    currentModelType = ModelType.Decorate;
                    break;
            }

            RefreshItemList();
        }

        private void OnQualityItemClick(FairyGUI.EventContext context)
        {
            var item = context.data as FairyGUI.GButton;

            // Every quality item's color page is reset to 0, and the selected item gets its index
            // plus one. For example, selecting item 2 sets page 3.
            for (var i = 0; i < qualityRaidoGroup.numChildren; i++)
            {
                var ctrl = qualityRaidoGroup.GetChildAt(i).asCom.GetController("color");
                ctrl.selectedIndex = 0;
                if (qualityRaidoGroup.selectedIndex == i)
                {
                    ctrl.SetSelectedIndex(qualityRaidoGroup.selectedIndex + 1);
                }
            }

            currentQuality = (EquipQuality)qualityRaidoGroup.selectedIndex;
            RefreshItemList();
        }

        private void OnPanelBtnClick(FairyGUI.EventContext context)
        {
            var btn = context.sender as FairyGUI.GButton;
            SelectPanelBtn(btn);
            // Tracks shop views only after the first tab selection. The source is 2 when coming
            // from the portrait tab and 3 from any other tab.
            if (btn == btnShopRadio && lastPanelType != PanelType.None)
            {
                int fromWhere = lastPanelType == PanelType.Portrait ? 2 : 3;
                TrackPanelShow(fromWhere);
            }
        }

        /// <summary>
        /// Selects a tab: it syncs the three controllers and the button states, and only when the
        /// tab actually changes it resolves pending edits, clears previews, moves the camera and
        /// rebuilds the list.
        /// </summary>
        private void SelectPanelBtn(FairyGUI.GButton btn)
        {
            // Moves the chosen button to child index panelRadios.Count - 1, which is 2.
            panelRadioParent.SetChildIndex(btn, this.panelRadios.Count - 1);
            this.panelRadioCtrl.selectedIndex = this.panelRadios.IndexOf(btn);
            parentPanelRadioCtrl.selectedIndex = panelRadioCtrl.selectedIndex;

            if (lastPanelRadio != null)
            {
                lastPanelRadio.selected = false;
            }
            btn.selected = true;
            radioShadowCtr.selectedIndex = panelRadioCtrl.selectedIndex;

            // The cast relies on the panelRadios order matching PanelType.
            currentPanelType = (PanelType)panelRadioCtrl.selectedIndex;

            if (currentPanelType != lastPanelType)
            {
                // RestoreEquip reads lastPanelType, which still holds the previous tab here
                // because it is updated at the end of this method.
                if (this.HasMadeChanges())
                {
                    this.RestoreEquip(ClickAction.ClickTab);
                }
                // The previews are cleared right after RestoreEquip starts, even while its save
                // dialog is still awaiting an answer.
                this.equipsOnPreview.Clear();
                this.playerMakeFaceUI.ClearPreviewEquip();

                RefreshSaveBtnState();
                RefreshEquipTypeRadio();
                switch (currentPanelType)
                {
                    case PanelType.Cupboard:
                        cupboardNewIcon.visible = false;
                        AvatarMgr.Instance.Camera.TransitTo(PlayerCamera.CameraSate.FullBody, this.justEnter);
                        break;
                    case PanelType.Shop:
                        shopNewIcon.visible = false;
                        AvatarMgr.Instance.Camera.TransitTo(PlayerCamera.CameraSate.FullBody, this.justEnter);
                        break;
                    case PanelType.Portrait:
                        playerMakeFaceUI.RefreshItems();
                        AvatarMgr.Instance.Camera.TransitTo(PlayerCamera.CameraSate.MakeFace, this.justEnter);
                        break;
                }

                RefreshItemList();
            }
            // Cupboard views are tracked on every selection, even when the tab did not change.
            if (currentPanelType == PanelType.Cupboard)
            {
                TrackPanelShow();
            }
            

            lastPanelRadio = btn;
            lastPanelType = currentPanelType;
        }

        /// <summary>
        /// Bound to the empty-list button. Tracking runs before the switch, so pageName follows the
        /// tab that is still current.
        /// </summary>
        private void OnGotoShopClick()
        {
            TrackPanelShow(4);
            SelectPanelBtn(btnShopRadio);
        }

        /// <summary>
        /// Switches between the avatar and photo pages, resolving pending edits when the photo page
        /// opens and clearing equip previews either way.
        /// </summary>
        private void OnRadioPageChanged()
        {
            var fromPage = this.curPage;
            var pageType = mRadioPage.selectedIndex;
            this.curPage = (PageType)pageType;

            var prop = new Dictionary<string, object>();
            // Both values are sent one-based. For example, going from Avatar to Photo sends
            // playType 2 and fromWhere 1.
            prop["playType"] = pageType + 1;
            prop["fromWhere"] = (int)fromPage + 1;
            proxy.Track("avatar_play_click", prop);

            if (this.curPage == PageType.Photo)
            {
                if (this.HasMadeChanges())
                {
                    this.RestoreEquip(ClickAction.ClickTab);
                }
                playerMakeFaceUI.ClearPreviewEquip();
            }
            else
            {
                playerMakeFaceUI.RefreshItems();
            }

            this.equipsOnPreview.Clear();
            RefreshItemList();
            AvatarMgr.Instance.PlayerModel.TweenToDefauldRotation();
            RefreshSaveBtnState();
        }

        // 保存捏脸
        private void OnBtnFirstSaveClick(FairyGUI.EventContext context)
        {
            // Used by the first-time portrait save button. The tap is tracked before the async
            // save starts.
            var prop = new Dictionary<string, object>();
            prop["context_type"] = "保存";
            proxy.Track("pinch_face_click", prop);

            this.FirstSaveAsync();
        }

        // 保存穿戴
        private void OnBtnSaveClick(FairyGUI.EventContext context)
        {
            // Saving needs unsaved changes and the save state on page 1. AskSave is not awaited,
            // so the tracking below fires before the save finishes. The shop tab sends no tracking
            // here.
            if (HasMadeChanges() && saveButtonSate.selectedIndex == 1)
            {
                AskSave(currentPanelType, ClickAction.ClickBtnSave);
                if (currentPanelType == PanelType.Cupboard)
                {
                    var prop = new Dictionary<string, object>();
                    prop["context_type"] = "保存";
                    proxy.Track("wardrobe_click", prop);
                }
                else if (currentPanelType == PanelType.Portrait)
                {
                    var prop = new Dictionary<string, object>();
                    prop["context_type"] = "保存";
                    proxy.Track("pinch_face_click", prop);
                }
            }
        }

        /// <summary>
        /// Counts face edits from PlayerMakeFaceUI as well as equip try-ons.
        /// </summary>
        private bool HasMadeChanges()
        {
            return this.playerMakeFaceUI.HasMadeChanges() || equipsOnPreview.Count > 0;
        }

        private void TriggerWaitingLoaing(bool trigger)
        {
            if (trigger)
            {
                UIModule.ShowModalWait();
            }
            else
            {
                UIModule.CloseModalWait();
            }
        }

        /// <summary>
        /// Saves the portrait. On success it persists the model and, on the first visit, leaves
        /// first-time mode and opens the shop tab with tracking source 2. Every attempt is tracked
        /// with its result.
        /// </summary>
        private async void FirstSaveAsync()
        {
            bool success = await proxy.RequestSaveMakeup();
            if (success)
            {
                AvatarMgr.Instance.PlayerModel.SaveEquip();
                RefreshSaveBtnState();
                playerMakeFaceUI.OnSavePortraitSuccess();

                if (isFirstTime == true)
                {
                    isFirstTime = false;
                    Facade.ShowHint("形象保存成功,开启你的装扮吧");
                    showFirstRadioCtrl.selectedIndex = 1;
                    btnSave.visible = true;
                    firstTimeCtrl.selectedIndex = 0;
                    TrackPanelShow(2);
                    SelectPanelBtn(btnShopRadio);
                }
            }
            else
            {
                Facade.ShowHint("形象保存失败");
            }

            var prop = new Dictionary<string, object>();
            prop["context_type"] = "确认保存";
            prop["save_successfully"] = success ? "Yes" : "No";
            proxy.Track("pinch_face_click", prop);
        }

        /// <summary>
        /// Confirms and performs a save for panelType, then runs onOk when the user accepts or
        /// onCancel when they decline. Outfit saves skip the dialog for ClickBtnSave; portrait
        /// saves use a free confirm, a coin popup, or a low-coin notice that cancels.
        /// </summary>
        private async void AskSave(PanelType panelType, ClickAction action, Action onOk = null, Action onCancel = null)
        {
            string msg = "";
            string okStr = "确定";
            string cancelStr = "再想想";

            int ret = 0;
            if (panelType != PanelType.Portrait)
            {
                okStr = "保存";
                cancelStr = "放弃";
                msg = "是否保存当前搭配？";

                if (action != ClickAction.ClickBtnSave)
                {
                    ret = await UIUtil.MsgBox("MsgBoxStyle4.Common", string.Empty, msg, okStr, cancelStr);
                }
                else
                {
                    ret = 1;

                    var prop = new Dictionary<string, object>();
                    // With action ClickBtnSave here, fromWhere evaluates to 2 for the cupboard and
                    // 1 for the shop.
                    prop["fromWhere"] = action == ClickAction.ClickBack ? 3 : (panelType == PanelType.Cupboard ? 2 : 1);
                    prop["combine"] = AvatarMgr.Instance.PlayerModel.IsSuitUnitOnDress();
                    proxy.Track("avatar_outfit_apply_click", prop);
                }

            }
            else
            {
                if (HasFreeSaveMakeup)
                {
                    msg = "确定要保存吗？";
                    ret = await UIUtil.MsgBox("MsgBoxStyle4.Common", string.Empty, msg, okStr, cancelStr);
                }
                else
                {
                    // When coins are too few, the notice is shown, onCancel runs and the method
                    // returns early, skipping the RefreshItemList at the end.
                    if (DataUser.GlobalTotalCoin < proxy.makeupCostCoin)
                    {
                        await UIUtil.MsgBox("MsgBoxStyle4.Common", string.Empty, "你的金币不够啦~\n多多赚取金币吧", okStr, cancelStr, MsgBoxType.Confirm);
                        onCancel?.Invoke();
                        return;
                    }

                    ret = await Facade.ShowWindowAsync("PopupMsgboxPortrait.3DPlayer");
                }
            }

            // A result of 1 is treated as acceptance from both the message box and the portrait
            // popup.
            if (ret == 1)
            {
                if (panelType != PanelType.Portrait)
                {
                    if (action != ClickAction.ClickBtnSave)
                    {
                        var applyProp = new Dictionary<string, object>();
                        applyProp["fromWhere"] = 3;
                        applyProp["combine"] = AvatarMgr.Instance.PlayerModel.IsSuitUnitOnDress();
                        proxy.Track("avatar_outfit_apply_click", applyProp);
                    }

                    var success = await proxy.RequestWearEquip();
                    if (success)
                    {
                        // The previews are cleared before RefreshSaveBtnState so the button stops
                        // showing pending changes. The non-suit snapshot is stored only when no
                        // suit is worn.
                        this.equipsOnPreview.Clear();
                        RefreshSaveBtnState();
                        AvatarMgr.Instance.PlayerModel.SaveEquip();
                        if (!AvatarMgr.Instance.PlayerModel.IsSuitUnitOnDress())
                        {
                            this.UpdateLastSavedNoneSuitEquips(AvatarMgr.Instance.PlayerModel.CurretnEquip);
                        }
                        Facade.ShowHint("形象保存成功");
                    }
                    else
                    {
                        Facade.ShowHint("形象保存失败");
                        // A failed save reverts the model only when the user was switching tabs.
                        // On back, the callbacks decide what happens.
                        if (action == ClickAction.ClickTab)
                        {
                            AvatarMgr.Instance.PlayerModel.RestoreEquip();
                        }
                    }

                    var prop = new Dictionary<string, object>();
                    prop["context_type"] = "确认保存";
                    prop["save_successfully"] = success ? "Yes" : "No";
                    proxy.Track("wardrobe_click", prop);
                }
                else
                {
                    var success = await proxy.RequestSaveMakeup();
                    if (success)
                    {
                        AvatarMgr.Instance.PlayerModel.SaveEquip();
                        RefreshSaveBtnState();
                        playerMakeFaceUI.OnSavePortraitSuccess();
                        Facade.ShowHint("形象保存成功");
                    }
                    else
                    {
                        Facade.ShowHint("形象保存失败");
                        if (action == ClickAction.ClickTab)
                        {
                            AvatarMgr.Instance.PlayerModel.RestoreEquip();
                        }
                    }

                    var prop = new Dictionary<string, object>();
                    prop["context_type"] = "确认保存";
                    prop["save_successfully"] = success ? "Yes" : "No";
                    proxy.Track("pinch_face_click", prop);
                }
                // onOk runs after the request whether it succeeded or failed.
                onOk?.Invoke();
            }
            else
            {
                onCancel?.Invoke();
            }
            this.RefreshItemList();
        }

        /// <summary>
        /// Asks for confirmation, then drops the try-ons, restores the saved model and redraws the
        /// list and save state.
        /// </summary>
        private async void AskRestore()
        {
            string msg = "确定要还原回已保存的装扮吗？";
            string okStr = "确定";
            string cancelStr = "再想想";
            int ret = await UIUtil.MsgBox("MsgBoxStyle4.Common", string.Empty, msg, okStr, cancelStr);

            if (ret == 1)
            {
                this.equipsOnPreview.Clear();
                AvatarMgr.Instance.PlayerModel.RestoreEquip();
                RefreshItemList();
                RefreshSaveBtnState();
            }
        }

        private void OnBtnResetClick(FairyGUI.EventContext context)
        {
            this.AskRestore();
        }

        /// <summary>
        /// Unsaved changes go through RestoreEquip, which navigates back itself once they are
        /// resolved. Otherwise it navigates back at once.
        /// </summary>
        private void OnBtnBackClick(FairyGUI.EventContext context)
        {
            if (this.HasMadeChanges())
            {
                this.RestoreEquip(ClickAction.ClickBack);
            }
            else
            {
                Facade.NavigateBack();
            }
        }

        /// <summary>
        /// Resolves pending edits on the previous tab (lastPanelType). If the save state allows, it
        /// asks to save; otherwise it reverts the model for tab switches and navigates back for
        /// ClickBack. ClickBtnSave takes neither branch without a save.
        /// </summary>
        private void RestoreEquip(ClickAction action)
        {
            if (this.lastPanelType == PanelType.None)
            {
                return;
            }
            

            if (lastPanelType == PanelType.Cupboard)
            {
                var prop = new Dictionary<string, object>();
                prop["context_type"] = "确认保存弹窗";
                proxy.Track("wardrobe_show", prop);
            }

            // The save offer depends on the save state, not on HasMadeChanges, so pending try-ons
            // of unowned shop items skip the dialog.
            bool needSave = saveButtonSate.selectedIndex == 1;
            if (needSave)
            {
                AskSave(lastPanelType, action,
                () =>
                {
                    if (action == ClickAction.ClickBack)
                    {
                        Facade.NavigateBack();
                    }
                },
                () =>
                {
                    if (action == ClickAction.ClickBack)
                    {
                        Facade.NavigateBack();
                    }
                    else
                    {
                        AvatarMgr.Instance.PlayerModel.RestoreEquip();
                    }
                }
                );
            }
            else
            {
                if (action == ClickAction.ClickBack)
                {
                    Facade.NavigateBack();
                }
                else if (action == ClickAction.ClickTab)
                {
                    AvatarMgr.Instance.PlayerModel.RestoreEquip();
                }
            }
        }

        /// <summary>
        /// Applies only when the screen is narrower than the design ratio; wider screens keep scale
        /// 1.
        /// </summary>
        private void ScaleContent()
        {
            float designRatio = designSize.x / designSize.y;
            float panelRatio = scaleContent.width / scaleContent.height;
            if (panelRatio < designRatio)
            {
                // With a 1920x1080 design and 1440x1080 live content, the scale is 0.75. A view
                // 1440 wide is then widened to 1920, so after scaling it still spans 1440 on
                // screen. The camera view gets the same factor.
                float scale = scaleContent.width / designSize.x;
                ViewComponent.scale = new Vector2(scale, scale);
                ViewComponent.width /= scale;
                ViewComponent.height /= scale;

                AvatarMgr.Instance.Camera.ScaleCameraView(scale);
            }
        }

        /// <summary>
        /// Waits 100 ms, then invokes the list's onScroll callbacks by hand, which runs the
        /// arrow-visibility handler set in OnCreate.
        /// </summary>
        private async void DelayRefreshArrow(FairyGUI.GList list)
        {
            await FSTask.Delay(100);
            list.scrollPane.onScroll.Call();
        }

        /// <summary>
        /// Writes msg to the debug log with a "[Player3D]" prefix.
        /// </summary>
        private void Debug(string msg)
        {
            Log.Debug($"[Player3D] {msg}");
        }
    }
}
