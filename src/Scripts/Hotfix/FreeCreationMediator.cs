/*
 * Runs the free-creation window, which has a combobox of creation kinds and two tabs: a list of
 * sample works and a list of the user's own works. OnRegister picks the kind from the passed model
 * or the stored index, then onComboBoxChange and onTabChange ask FreeCreationProxy for list data.
 * The proxy answers through the list-update notifications, and HandleNotification copies those
 * lists into m_other_list_data and m_mine_list_data before resizing the virtual lists. Each item's
 * renderer binds its click handler, which builds a template for the selected kind and sends
 * CMD_ENTER_FREE_CREATION. The own-works list loads more pages when pulled up or wheeled past its
 * bottom, and OnRemove releases image loaders and unsubscribes.
 */
using FairyGUI;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.CPP;
using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Many lookups below turn m_combobox.selectedIndex into a type through getTypeByIndex. They
    /// assume the combobox entries built in OnRegister are in that same order.
    /// </summary>
    [View("FreeCreation.Main", ViewLayer.Window)]
    public class FreeCreationMediator : VeryMediator
    {
        /// <summary>
        /// ListNotificationInterests returns this array. EVT_MATERIAL_GUIDE is both sent by
        /// TryEnterIDEGuide and handled here, so the mediator reacts to its own guide step.
        /// </summary>
        private static readonly string[] notificationInterests = new[]
        {
            "EVENT_FREE_CREATION_OTHER_LIST_UPDATE",
            "EVENT_FREE_CREATION_MINE_LIST_UPDATE",
            "EVT_MATERIAL_GUIDE",
            "EVT_FREECREATION_SHOW_NET_ERROR",
        };

        public override string MediatorName => "FreeCreationBaseMediator";
        /// <summary>
        /// Shared with the enter, render and tracking code, and this instance holds the current
        /// model, index and entered item between calls.
        /// </summary>
        protected FreeCreationProxy _freeCreationProxy;
        protected AppProxy _appProxy;
        /// <summary>
        /// Page 1 is chosen for Cpp in OnRegister. In onTabChange, index 0 requests samples and
        /// index 1 requests own works.
        /// </summary>
        protected Controller m_tab;
        private Controller m_mine_tab;
        private Controller m_type_ctrl;
        private Controller m_universal_ctrl;

        private GComboBox m_combobox;

        protected GList m_other_list;
        protected GList m_mine_list;
        private GButton m_btnCreate;
        private GTextField m_titleText;

        protected GComponent m_qrcode;
        private GLoader m_qrcode_loader;
        /// <summary>
        /// Holds the create button's visibility from the last check, so the "shown" event is
        /// tracked only when it goes from hidden to visible.
        /// </summary>
        private bool m_btnCreateVisible;

        /// <summary>
        /// Set by a pull-up or wheel refresh and cleared after refreshMineList scrolls to the new
        /// rows, when the footer reaches "end", or on tab change. It also stops the wheel handler
        /// from starting a second refresh.
        /// </summary>
        bool _isPullUpRelease = false;
        /// <summary>
        /// Rendered list items are collected here by ClearListItem so that CleanupCachedComponents
        /// can detach their image downloads once the lists are emptied.
        /// </summary>
        private List<GComponent> _cachedToCleanup = new List<GComponent>();

        private GComponent _footer;
        private Controller _footerController;

        /// <summary>
        /// Filled only from proxy notifications and read by the virtual list renderers by index.
        /// </summary>
        List<FreeCreationOtherListItem> m_other_list_data = new List<FreeCreationOtherListItem>();
        List<FreeCreationMineListItem> m_mine_list_data = new List<FreeCreationMineListItem>();

        /// <summary>
        /// Only wires controls and handlers, and sends no requests. Data is first requested in
        /// OnRegister.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            _freeCreationProxy = Facade.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            var bgLoader = ViewComponent.GetChild("bgLoader");
            if (bgLoader != null)
            {
                // Low-memory devices get a smaller background texture.
                if (DeviceInfo.LowMemoryDevice)
                    bgLoader.asLoader.url = "texture/background/8_low.png";
                else
                    bgLoader.asLoader.url = "texture/background/8.png";
            }

            var btnBack = ViewComponent.GetChild("btnNavBack").asButton;
            // Resetting CurFreeCreationIndex after navigating back makes the next open start at
            // combobox entry 0, unless a passed model selects another entry.
            btnBack.onClick.Add(() =>
            {
                HotLog.LogTrack(MediatorName, "click btnBack");
                VeryFacade.Instance.NavigateBack();
                _freeCreationProxy.CurFreeCreationIndex = 0;
            });

            m_btnCreate = ViewComponent.GetChild("create_item").asButton;
            m_btnCreate.onClick.Add(onCreateMineItemClick);
            ViewComponent.GetChild("create_item_mine").asButton.onClick.Add(onCreateMineItemClick);

            m_combobox = ViewComponent.GetChild("combobox").asComboBox;
            m_combobox.onChanged.Add(onComboBoxChange);

            // Opening the own-works tab clears its red dot. onComboBoxChange turns the dot on
            // again for a kind with new works.
            ViewComponent.GetChild("mine_tab").asButton.onClick.Add(delegate
            {
                ViewComponent.GetChildByPath("mine_tab.red").visible = false;
            });

            m_tab = ViewComponent.GetController("tab");
            m_tab.onChanged.Add(onTabChange);

            m_mine_tab = ViewComponent.GetController("mine_tab");
            m_type_ctrl = ViewComponent.GetController("type");
            m_universal_ctrl = ViewComponent.GetController("universal");

            m_other_list = ViewComponent.GetChild("other_list").asList;
            // These are virtual lists, so items are recycled. Each renderer must reset every state
            // it sets, and it uses onClick.Set so a reused item keeps no old handler.
            m_other_list.SetVirtual();
            m_other_list.itemRenderer = renderOtherListItem;

            m_mine_list = ViewComponent.GetChild("mine_list").asList;
            m_mine_list.SetVirtual();
            m_mine_list.itemRenderer = renderMineListItem;
            // Scrolling the own-works list closes the QR popup, which is positioned next to a
            // share button that would otherwise drift away from it.
            m_mine_list.scrollPane.onScroll.Add(() =>
            {
                GRoot.inst.HidePopup(m_qrcode);
            });

            // Default wheel scrolling is turned off, and OnMouseWheel steps one row at a time and
            // can start a page load at the bottom.
            m_mine_list.rootContainer.onMouseWheel.Add(OnMouseWheel);
            m_mine_list.scrollPane.mouseWheelEnabled = false;

            m_qrcode = ViewComponent.GetChild("qrcode").asCom;
            m_qrcode_loader = m_qrcode.GetChild("qrcode").asLoader;
            // Showing and then at once hiding the popup leaves the QR component closed at the
            // start. After that, only PopupQRCode shows it.
            GRoot.inst.ShowPopup(m_qrcode);
            GRoot.inst.HidePopup(m_qrcode);

            m_titleText = ViewComponent.GetChild("title").asTextField;

            // The footer's "state" controller has the pages "loading" and "end". OnPullUpToRefresh
            // reads it to decide whether another page exists.
            _footer = m_mine_list.scrollPane.footer;
            m_mine_list.scrollPane.onPullUpRelease.Add(OnPullUpToRefresh);
            _footerController = _footer.GetController("state");
        }

        /// <summary>
        /// 派发得参数计算
        /// </summary>
        public override async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);

            // Retrieved here rather than in OnCreate, and needed below for the combobox items.
            _homepageProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;

            // Resets the per-visit state before any request: the footer shows loading, the create
            // button counts as not yet shown, and the type and universal controllers go back to
            // their defaults.
            _footerController.SetSelectedPage("loading");
            m_btnCreateVisible = false;
            m_type_ctrl.SetSelectedPage("none");
            m_universal_ctrl.SetSelectedPage("no");

            _appProxy.SetLearningUnit(null);

            m_titleText.text = "自由创作";
            // An optional HomepageCreationModel in args[0] fixes the creation kind. When
            // UseUniversal is off it is dropped, and the window falls back to the combobox and the
            // stored index.
            if (args != null && args[0] is HomepageCreationModel model)
            {
                _freeCreationProxy.CurCreationModel = model;
            }

            if (!GlobalDefine.UseUniversal)
            {
                _freeCreationProxy.CurCreationModel = null;
            }

            // With a fixed model the combobox is hidden, the title becomes the model's secondName,
            // and the two hardware kinds also switch the type controller to "hardware".
            m_combobox.visible = _freeCreationProxy.CurCreationModel == null;
            if (_freeCreationProxy.CurCreationModel != null)
            {
                m_universal_ctrl.SetSelectedPage("yes");
                if (_freeCreationProxy.CurCreationModel.type == HomepageCreationModel.Type.ScratchHardware ||
                    _freeCreationProxy.CurCreationModel.type == HomepageCreationModel.Type.PythonHardware)
                {
                    m_type_ctrl.SetSelectedPage("hardware");
                }
                m_titleText.text = _freeCreationProxy.CurCreationModel.secondName;
            }

            // 跳转完成事件
            UniversalInitialization.OnNavigateCompleted += OnNavigationComplete;

            _appProxy.Status = AppStatus.FreeCreationView;

            try
            {
                HomepageCreationModel[] creationModels = _homepageProxy.model.GetList<HomepageCreationModel>();
                m_combobox.items = creationModels.Select(i => i.name).ToArray();
                int idx = -1;
                if (_freeCreationProxy.CurCreationModel != null)
                {
                    // Array.IndexOf finds the model's place in the homepage list, using the type's
                    // Equals. If it is not found, idx stays -1 and the stored CurFreeCreationIndex
                    // is kept.
                    idx = Array.IndexOf(creationModels, _freeCreationProxy.CurCreationModel);
                    // Changing the tab index here can raise onTabChange through the controller
                    // before the combobox index is set. The direct onComboBoxChange call below
                    // then makes the request for the final selection.
                    m_tab.selectedIndex = _freeCreationProxy.CurCreationModel.type == HomepageCreationModel.Type.Cpp ? 1 : 0;
                }
                else
                {
                    m_tab.selectedIndex = 0;
                }

                if (idx != -1)
                {
                    _freeCreationProxy.CurFreeCreationIndex = idx;
                }

                m_combobox.selectedIndex = _freeCreationProxy.CurFreeCreationIndex;
                m_combobox.UpdateDropdownList();
                // Called directly so that the first list request, the dropdown styling and the red
                // dot are applied for the starting selection.
                onComboBoxChange();
            }
            catch (Exception ex)
            {
                Debug.LogError(MediatorName + " OnRegister " + ex);
            }
        }

        /// <summary>
        /// 派发得销毁代码
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            // Order matters here. Items are gathered from both lists before numItems goes to 0,
            // and only then are their loaders detached.
            _freeCreationProxy.ClearFreeCreation();
            ClearListItem(m_mine_list);
            ClearListItem(m_other_list);
            CleanupCachedComponents();

            UniversalInitialization.OnNavigateCompleted -= OnNavigationComplete;
            base.OnRemove();
        }

        protected void ClearListItem(GList list)
        {
            // Only the currently rendered children are collected. The Contains check stops one
            // component from being added twice when a list is cleared more than once.
            for (int i = 0; i < list.numChildren; i++)
            {
                var child = list.GetChildAt(i);
                if (!_cachedToCleanup.Contains(child.asCom))
                {
                    _cachedToCleanup.Add(child.asCom);
                }
            }
            list.numItems = 0;
        }

        private void CleanupCachedComponents()
        {
            foreach (var com in _cachedToCleanup)
            {
                if (com == null)
                {
                    continue;
                }

                // Clearing the callback first means a download that finishes later cannot change
                // the status controller of a released item. Setting an empty url then drops the
                // image.
                var icon = com.GetChildByPath("bg.icon");
                if (icon is CustomGLoader loader)
                {
                    loader.DownloadCallback = null;
                    loader.url = string.Empty;
                }
            }
            _cachedToCleanup.Clear();
        }

        //新版模板用这个动态加载
        //旧版模板用DialogBase ShowComplete
        private void OnNavigationComplete(GComponent view)
        {
            // Runs after each navigation completes, and may start the shop or IDE guide for the
            // guide material.
            TryEnterIDEGuide();
        }

        //判断将要进入的模板是否为：需求一的IDE引导中，和项目名（MaterialID对应端游物品的项目名）对应的素材
        //如果是则直接通知肉身宝宝启动IDE引导，后续流程在MortonIDEDataProvider的方法中继续
        //因为需求关系，需要在素材已有情况下进入此方法
        //已有情况的检测逻辑须与FreeCreation中的写法保持一致
        private void TryEnterIDEGuide()
        {
            var ideProxy = Scripts.Application.ScratchIDEProxy.DataManagerInstance();
            string material = ideProxy.IDEData.GuideMaterialId;
            var itemData = ideProxy.Materials.GetProductByMaterialId(material);
            // When no model is set, isScratch is false, so the shop popup branch cannot run. The
            // second branch does not check the kind.
            var isScratch = _freeCreationProxy.CurCreationModel != null && _freeCreationProxy.CurCreationModel.type == HomepageCreationModel.Type.Scratch;
            // Shop popup case: the guide material exists but is not owned, step0 is not complete,
            // the coin total is at least 1, and the kind is Scratch. The popup gets step0 and the
            // product data.
            if (itemData != null && !itemData.isHad && !Scripts.Application.ScratchIDEProxy.DataManagerInstance().IDEData.IsStepCompleted(IDEGUI.Data.DataIDE.IDEGuideStep.step0)
                && IDEGUI.Data.DataUser.GlobalTotalCoin >= 1 && isScratch)
            {
                //积分充足且没买过，弹窗提示前往商店
                Facade.ShowWindowAsync("PopupShopGuide.Morton", new object[]{
                    IDEGUI.Data.DataIDE.IDEGuideStep.step0,
                    itemData
                }, true);
            }
            else if (itemData != null && itemData.isHad && !Scripts.Application.ScratchIDEProxy.DataManagerInstance().IDEData.IsStepCompleted(IDEGUI.Data.DataIDE.IDEGuideStep.step1))
            {
                //买过没引导，检查引导,ide流程会自动推进一些流程，直接检查1后置流程，至于0是否正确触发了，交给用户自行检查
                //毕竟买过了才会走到这里，就不提示前往IDE去完成0中的素材摆放了
                SendNotification("EVT_MATERIAL_GUIDE", new object[] { IDEGUI.Data.DataIDE.IDEGuideStep.step1 });
            }
        }

        private HomepageCreationModel.Type getTypeByIndex(int index)
        {
            // Maps the combobox index to a kind. Any index outside 0..4, such as -1 when nothing
            // is selected, falls back to Scratch.
            switch (index)
            {
                case 0:
                    return HomepageCreationModel.Type.Scratch;
                case 1:
                    return HomepageCreationModel.Type.ScratchHardware;
                case 2:
                    return HomepageCreationModel.Type.Python;
                case 3:
                    return HomepageCreationModel.Type.PythonHardware;
                case 4:
                    return HomepageCreationModel.Type.Cpp;
                default:
                    return HomepageCreationModel.Type.Scratch;
            }
        }

        private string getTypeName(int type)
        {
            // Returns a display label for the type codes 1, 11 and 2, and an empty string for any
            // other code.
            switch (type)
            {
                case 1:
                    return "图形化编程";
                case 11:
                    return "硬件编程";
                case 2:
                    return "Python硬件编程";
            }
            return string.Empty;
        }

        protected virtual async void onTabChange()
        {
            // Switching tabs or kinds cancels a pending pull-up scroll, releases the footer and
            // returns the own-works list to the top.
            _isPullUpRelease = false;

            m_mine_list.scrollPane.LockFooter(0);
            m_mine_list.scrollPane.ScrollTop();

            HomepageCreationModel.Type creationType = getTypeByIndex(m_combobox.selectedIndex);
            // With a fixed model, a combobox kind that differs from the model's type makes no
            // request.
            if (_freeCreationProxy.CurCreationModel != null && _freeCreationProxy.CurCreationModel.type != creationType)
                return;

            Debug.LogFormat("onTabChange m_tab.selectedIndex {0} m_combobox.selectedIndex {1}", m_tab.selectedIndex, m_combobox.selectedIndex);
            // Index 1 (ScratchHardware) without the hardware template, and Cpp, have no samples,
            // so the own-works list is requested whatever tab is chosen. onComboBoxChange shows
            // the "noExample" page for the same cases.
            if ((m_combobox.selectedIndex == 1 && !_freeCreationProxy.OpenHardwareTemplate) || creationType == HomepageCreationModel.Type.Cpp)
            {
                _freeCreationProxy.RequestFreeCreationMineList(creationType);
            }
            else if (m_tab.selectedIndex == 0)
            {
                if (creationType == HomepageCreationModel.Type.PythonHardware)
                {
                    // For PythonHardware the course groups for id 19 must be loaded before the
                    // samples arrive. The update handler and the renderer filter samples by those
                    // groups.
                    await _freeCreationProxy.RequestCourseGroups(_appProxy.UserId, 19);
                }
                _freeCreationProxy.RequestFreeCreationOtherList(creationType);
            }
            else if (m_tab.selectedIndex == 1)
            {
                _freeCreationProxy.RequestFreeCreationMineList(creationType);
            }
        }

        private void onComboBoxChange()
        {
            Debug.LogFormat("onComboBoxChange m_tab.selectedIndex {0} m_combobox.selectedIndex {1}", m_tab.selectedIndex, m_combobox.selectedIndex);
            onTabChange();

            // Restyles the dropdown rows. Only the selected row shows its confirm mark and a
            // highlight title colour, and every dot is hidden.
            var list = m_combobox.dropdown.GetChild("list") as GList;

            for (int i = 0; i < list.numChildren; i++)
            {
                var com = list.GetChildAt(i).asCom;
                com.GetChild("confirm").visible = i == m_combobox.selectedIndex;
                com.GetChild("dot").visible = false;
                if (i == m_combobox.selectedIndex)
                    com.GetChild("title").asTextField.color = new Color(0.3137255f, 0.5764706f, 1, 1);
                else
                    com.GetChild("title").asTextField.color = Color.black;
            }
            JsonData json = new JsonData();
            // Stores the selection so that reopening the window without a model returns to the
            // same kind.
            _freeCreationProxy.CurFreeCreationIndex = m_combobox.selectedIndex;
            HomepageCreationModel.Type type = getTypeByIndex(m_combobox.selectedIndex);
            int subjectId = _freeCreationProxy.CreationTypeToSubjectId(type);
            json["subjectId"] = subjectId;
            _appProxy.TrackSensorsEvent("u3d_creatSys_selectSubject_click", json);

            // The red dot reflects the proxy's new-work flag for this kind, and it is never shown
            // for Cpp.
            ViewComponent.GetChildByPath("mine_tab.red").visible = _freeCreationProxy.GetFreeCreationMineRedTips(type) && type != HomepageCreationModel.Type.Cpp;
            if ((type == HomepageCreationModel.Type.ScratchHardware && !_freeCreationProxy.OpenHardwareTemplate) || type == HomepageCreationModel.Type.Cpp)
            {
                ViewComponent.GetController("noExample").selectedIndex = 1;
            }
            else
            {
                ViewComponent.GetController("noExample").selectedIndex = 0;
            }
        }

        private void onCreateMineItemClick()
        {
            HotLog.LogTrack(MediatorName, "onCreateMineItemClick");
            // A null item means a new project, so each template starts without a project url and,
            // where a name is set, with the default name.
            _enterMineFreeCreation(null);

            JsonData json = new JsonData();
            HomepageCreationModel.Type type = getTypeByIndex(m_combobox.selectedIndex);
            int subjectId = _freeCreationProxy.CreationTypeToSubjectId(type);
            json["subjectId"] = subjectId;
            _appProxy.TrackSensorsEvent("u3d_creatSys_create_click", json);
            UniversalEventTrack.TrackCodingMajorCreationCreateButtonClicked(_freeCreationProxy.CurCreationModel);
        }

        string GetDefaultProjectName()
        {
            var nickName = _appProxy.UserInfo?.childNickname;
            // Uses the child's nickname as the name prefix. A missing UserInfo or an empty
            // nickname gives the fixed fallback name.
            return string.IsNullOrEmpty(nickName) ? "小创客的作品" : $"{nickName}的作品";
        }

        private async void _enterMineFreeCreation(FreeCreationMineListItem _item)
        {
            HotLog.LogTrack(MediatorName, "enterMineFreeCreation");
            // The kind comes from the combobox, not from the item. Recording the entered item in
            // the proxy lets renderMineListItem mark it as new on return, and the other entry is
            // cleared so only one is current.
            _freeCreationProxy.CurFreeCreationType = getTypeByIndex(m_combobox.selectedIndex);
            _freeCreationProxy.CurEnterMineFreeCreation = _item;
            _freeCreationProxy.CurEnterOtherFreeCreation = null;
            // Only the five mapped kinds build a template. Any other type sends nothing.
            switch (_freeCreationProxy.CurFreeCreationType)
            {
                case HomepageCreationModel.Type.Scratch:
                    var scratch = new Scratch2DMortonQuestionTemplate(null);
                    if (_item != null)
                    {
                        scratch._sb3Url = _item.Url;
                    }
                    VeryFacade.Instance.SendNotification("CMD_ENTER_FREE_CREATION", scratch);
                    break;
                case HomepageCreationModel.Type.ScratchHardware:
                    var scraHard = new HardwareScratchMortonQuestionTemplate(null);
                    if (_item != null)
                    {
                        scraHard._sb3Url = _item.Url;
                    }
                    Facade.SendNotification("CMD_ENTER_FREE_CREATION", scraHard);
                    break;
                case HomepageCreationModel.Type.Python:
                    var pySkult = new PythonSkulptQuestionTemplate(null);
                    var codeInfo = pySkult.CodeCommonInfo;
                    codeInfo.isFreeCreation = true;
                    codeInfo.defaultOpenFile = "code.py";
                    // Python opens code.py by default. An existing work loads its url and name,
                    // while a new one gets an empty url and the default name.
                    codeInfo.projectUrl = _item == null ? string.Empty : _item.Url;
                    codeInfo.courseName = _item == null ? GetDefaultProjectName() : _item.Name;
                    Facade.SendNotification("CMD_ENTER_FREE_CREATION", pySkult);
                    break;
                case HomepageCreationModel.Type.PythonHardware:
                    // A new PythonHardware work first asks the user to pick a hardware item. If
                    // there is no fixed model, a built-in PythonHardware model is passed to the
                    // popup.
                    if (_item == null)
                    {
                        var model = _freeCreationProxy.CurCreationModel ?? new HomepageCreationModel() { name = "Python硬件创作", desc = "用代码探索科技的奥秘", type = HomepageCreationModel.Type.PythonHardware };
                        var ret = await Facade.ShowWindowAsync("PopupSelectHardware.Main", new object[] { model }, true);
                        // The popup result is an index into the local hardware config. A negative
                        // result means nothing was chosen.
                        if (ret > -1)
                        {
                            // 获取对应的本地配置下标对应对应的硬件
                            var cfg = await _freeCreationProxy.GetHardwareConfig();
                            // The entry at the chosen index supplies the "icon" used as cover and
                            // the "project" used as the starter project. If the index is out of
                            // range, nothing opens.
                            if (cfg != null && cfg.Count > ret)
                            {
                                var temp = new RabbitRobotPythonTemplate(null);
                                temp.StartInfo.isLocal = true;
                                temp.StartInfo.freeCreationCover = (string)cfg[ret]["icon"];
                                temp.StartInfo.isFreeCreation = true;
                                _appProxy.IsFreeCreation = true;
                                var nickNameStr = _appProxy.UserInfo?.childNickname;
                                temp.StartInfo.courseName = string.IsNullOrEmpty(nickNameStr) ? "小创客的作品" : string.Format("{0}的作品", nickNameStr);
                                temp.StartInfo.projectUrl = (string)cfg[ret]["project"];
                                if (_item != null)
                                {
                                    temp.StartInfo.projectUrl = _item.Url;
                                    temp.StartInfo.courseName = _item.Name;
                                }
                                Facade.SendNotification("CMD_ENTER_FREE_CREATION", temp);
                            }
                        }
                    }
                    else
                    {
                        // An existing PythonHardware work opens with its own cover, url and name,
                        // and IsFreeCreation is set on the app proxy.
                        var temp = new RabbitRobotPythonTemplate(null);
                        temp.StartInfo.freeCreationCover = _item.Cover;
                        temp.StartInfo.isFreeCreation = true;
                        _appProxy.IsFreeCreation = true;
                        temp.StartInfo.projectUrl = _item.Url;
                        temp.StartInfo.courseName = _item.Name;
                        Facade.SendNotification("CMD_ENTER_FREE_CREATION", temp);
                    }
                    break;
                case HomepageCreationModel.Type.Cpp:
                    // Cpp opens the OJ variant of the C++ template, with the same url and name
                    // rules as Python.
                    var oj = new CPPQuestionOJTemplate(null, PythonSoftIdeType.OJ);
                    var info = oj.CodeCommonInfo;
                    info.isFreeCreation = true;
                    info.projectUrl = _item == null ? string.Empty : _item.Url;
                    info.courseName = _item == null ? GetDefaultProjectName() : _item.Name;
                    Facade.SendNotification("CMD_ENTER_FREE_CREATION", oj);
                    break;
            }
        }

        private async void _enterOtherFreeCreation(FreeCreationOtherListItem _item)
        {
            // The item is dereferenced here for the log, so callers must pass a list entry. Four
            // kinds are handled, and Cpp has no sample case.
            HotLog.LogTrack(MediatorName, "enterOtherFreeCreation " + _item.Name + " " + _item.Url);
            _freeCreationProxy.CurFreeCreationType = getTypeByIndex(m_combobox.selectedIndex);
            _freeCreationProxy.CurEnterMineFreeCreation = null;
            _freeCreationProxy.CurEnterOtherFreeCreation = _item;
            switch (_freeCreationProxy.CurFreeCreationType)
            {
                case HomepageCreationModel.Type.Scratch:
                    var scratch = new Scratch2DMortonQuestionTemplate(null);
                    if (_item != null)
                    {
                        scratch._sb3Url = _item.Url;
                        // Opening a sample also passes its cover as the default cover, which is
                        // not done for own works in the Scratch cases.
                        scratch.defaultCoverUrl = _item.Cover;
                    }
                    VeryFacade.Instance.SendNotification("CMD_ENTER_FREE_CREATION", scratch);
                    break;
                case HomepageCreationModel.Type.ScratchHardware:
                    var scraHard = new HardwareScratchMortonQuestionTemplate(null);
                    if (_item != null)
                    {
                        scraHard._sb3Url = _item.Url;
                        scraHard.defaultCoverUrl = _item.Cover;
                    }
                    Facade.SendNotification("CMD_ENTER_FREE_CREATION", scraHard);
                    break;
                case HomepageCreationModel.Type.PythonHardware:
                    var temp = new RabbitRobotPythonTemplate(null);
                    temp.StartInfo.isFreeCreation = true;
                    _appProxy.IsFreeCreation = true;
                    temp.StartInfo.projectUrl = _item.Url;
                    temp.StartInfo.freeCreationCover = _item.Cover;
                    temp.StartInfo.courseName = _item.Name;
                    Facade.SendNotification("CMD_ENTER_FREE_CREATION", temp);
                    break;
                case HomepageCreationModel.Type.Python:
                    var pySkult = new PythonSkulptQuestionTemplate(null);
                    var codeInfo = pySkult.CodeCommonInfo;
                    codeInfo.isFreeCreation = true;
                    codeInfo.defaultOpenFile = "code.py";
                    codeInfo.projectUrl = _item.Url;
                    codeInfo.freeCreationCover = _item.Cover;
                    codeInfo.courseName = _item.Name;
                    Facade.SendNotification("CMD_ENTER_FREE_CREATION", pySkult);
                    break;
            }
        }

        private void refreshOtherList()
        {
            // Setting numItems on a virtual list makes it re-render visible rows through
            // renderOtherListItem.
            m_other_list.numItems = m_other_list_data.Count;
        }

        /// <summary>
        /// Sets the item's "status" controller: page 1 means the image is ready and page 0 means it
        /// is loading. It must run before the loader's url is changed, because it compares against
        /// the old url.
        /// </summary>
        private void SetLoadingStatus(GComponent owner, GLoader loader, string url)
        {
            CustomGLoader custom = loader as CustomGLoader;
            var statusCtrl = owner.GetController("status");
            if (custom == null)
            {
                statusCtrl.selectedIndex = 1;
                return;
            }

            if ((loader.url == url && custom.DownloadCallback == null) ||
                url.StartsWith("ui://"))
            {
                statusCtrl.selectedIndex = 1;
            }
            else
            {
                statusCtrl.selectedIndex = 0;
                // The callback removes itself once it fires, then shows page 1 on success or stays
                // on page 0 on failure.
                custom.DownloadCallback = (ret, tex) =>
                {
                    custom.DownloadCallback = null;
                    statusCtrl.selectedIndex = ret ? 1 : 0;
                };
            }
        }

        protected virtual void renderOtherListItem(int index, GObject item)
        {
            // Indices outside the data are ignored, which guards against the list rendering before
            // its data is replaced.
            if (index < 0 || index >= m_other_list_data.Count)
                return;
            var item_com = item.asCom;
            var statusCtrl = item_com.GetController("status");
            if (statusCtrl != null)
            {
                // A recycled item may still show page 1 from an earlier cover, so it is reset
                // before the new image is set.
                statusCtrl.selectedIndex = 0;
            }

            FreeCreationOtherListItem _item_data = m_other_list_data[index];
            var txt_title = item_com.GetChild("title").asTextField;
            var icon_loader = item_com.GetChildByPath("bg.icon").asLoader;

            if (GlobalDefine.UseUniversal)
            {
                SetLoadingStatus(item_com, icon_loader, _item_data.Cover);
            }
            txt_title.text = _item_data.Name;
            icon_loader.url = _item_data.Cover;

            HomepageCreationModel.Type type = getTypeByIndex(m_combobox.selectedIndex);
            int subjectId = _freeCreationProxy.CreationTypeToSubjectId(type);

            // Set replaces the handler left on a recycled item. The sample opens only when the
            // dialog returns 1 (OK), but the click is tracked either way.
            item.onClick.Set(async () =>
            {
                var ret = await UIModule.MsgBox("提示", "是否进入这份作品?", MsgBoxType.OkCancel);
                if (ret == 1) _enterOtherFreeCreation(_item_data);
                JsonData json = new JsonData();
                json["subjectId"] = subjectId;
                json["sampleId"] = _item_data.Id;
                _appProxy.TrackSensorsEvent("u3d_creatSys_sample_click", json);
                UniversalEventTrack.TrackCodingMajorCreationTemplateClicked(_freeCreationProxy.CurCreationModel, _item_data.Id);
            });

            // Visibility is reset for recycled items. PythonHardware samples are then hidden
            // unless the user has the course group under id 19.
            item.visible = true;

            if (type == HomepageCreationModel.Type.PythonHardware)
            {
                item.visible = _freeCreationProxy.HaveCourseGroup(19, _item_data.CourseGroup);
            }
        }

        private void refreshMineList()
        {
            // Releases a footer held open by a pull-up before the list resizes.
            m_mine_list.scrollPane.LockFooter(0);
            m_mine_list.numItems = m_mine_list_data.Count;
            if (m_mine_list_data.Count == 0)
            {
                // Page 1 of mine_tab is the empty state when no own works exist.
                m_mine_tab.selectedIndex = 1;
            }
            else
            {
                m_mine_tab.selectedIndex = 0;
            }

            // After a pull-up load, the list scrolls with animation to the bottom so the new rows
            // come into view.
            if (_isPullUpRelease)
            {
                m_mine_list.scrollPane.ScrollBottom(ani: true);
                _isPullUpRelease = false;
            }

            HomepageCreationModel.Type subjectId = getTypeByIndex(m_combobox.selectedIndex);
            var count = m_mine_list_data.Count;
            // For Cpp one entry is not counted before comparing with the server total. For
            // example, with a total of 12 and 13 Cpp entries, count is 12 and the footer shows
            // "end".
            if (subjectId == HomepageCreationModel.Type.Cpp)
            {
                count--;
            }
            if (_freeCreationProxy.GetWorksTotalCount(subjectId) == count)
            {
                _footerController.SetSelectedPage("end");
            }
        }

        protected virtual void renderMineListItem(int index, GObject item)
        {
            if (index < 0 || index >= m_mine_list_data.Count)
                return;
            HomepageCreationModel.Type creationType = getTypeByIndex(m_combobox.selectedIndex);
            int subjectId = _freeCreationProxy.CreationTypeToSubjectId(creationType);

            GComponent item_com = item.asCom;
            FreeCreationMineListItem _item_data = m_mine_list_data[index];
            GTextField txt_title = item_com.GetChild("title").asTextField;
            GLoader icon_loader = item_com.GetChildByPath("bg.icon").asLoader;
            GTextField txt_date = item_com.GetChild("date").asTextField;
            txt_title.text = _item_data.Name;
            txt_date.text = _item_data.Date;

            // A first entry with Id 0 is drawn as the "create" card, and clicking it starts a new
            // work like the create button does.
            if (index == 0 && _item_data.Id == 0)
            {
                item_com.GetController("empty").selectedIndex = 1;
                item_com.GetChild("click").onClick.Set(onCreateMineItemClick);
            }
            else
            {
                item_com.GetController("empty").selectedIndex = 0;
                // Hardware works whose cover path contains "hardware/" show a board icon and board
                // tips instead of a cover. The cover url is cleared and status is set to page 1
                // because no download happens.
                if (IsHardware() && _item_data.Cover.Contains("hardware/"))
                {
                    var board = item_com.GetChildByPath("bg.board").asCom;
                    string boardType = GetBoardType(_item_data.Cover);
                    board.GetChild("icon").asLoader.url = Scripts.Application.HardwareManager.Instance.GetBoardIcon(boardType);
                    board.GetController("boardType").SetSelectedPage(Scripts.Application.HardwareManager.Instance.GetBoardTips(boardType));
                    icon_loader.url = null;
                    item_com.GetChild("bg").asCom.GetController("pythonHard").SetSelectedPage("true");
                    var statusCtrl2 = item_com.GetController("status");
                    if (statusCtrl2 != null)
                    {
                        statusCtrl2.selectedIndex = 1;
                    }
                }
                else
                {
                    if (GlobalDefine.UseUniversal)
                    {
                        SetLoadingStatus(item_com, icon_loader, _item_data.Cover);
                    }
                    icon_loader.url = _item_data.Cover;
                    item_com.GetChild("bg").asCom.GetController("pythonHard").SetSelectedPage("false");
                }
                item_com.GetChild("click").onClick.Set(async () =>
                {
                    HotLog.LogTrack(MediatorName, "click mine list item " + _item_data.Name);
                    // Re-fetches the entry from the proxy by kind and index instead of using the
                    // captured _item_data.
                    _enterMineFreeCreation(_freeCreationProxy.GetFreeCreationMineItem(creationType, index));
                    JsonData json = new JsonData();
                    json["subjectId"] = subjectId;
                    json["homeworkID"] = _item_data.Id;
                    _appProxy.TrackSensorsEvent("u3d_creatSys_homeworkCrad_click", json);
                    UniversalEventTrack.TrackCodingMajorCreationMyworkClicked(_freeCreationProxy.CurCreationModel, _item_data.Id);
                });
                item_com.GetChild("del").asButton.onClick.Set(() =>
                {
                    delMineItemAsync(_item_data);
                });

                // C++，硬件，3D作品都无分享功能
                var share = item_com.GetChild("share").asButton;
                // Share is hidden for subject ids 11, 2 and 3. Audit mode below hides it for every
                // kind.
                if (subjectId == 11 || subjectId == 2 || subjectId == 3)
                {
                    share.visible = false;
                }
                else
                {
                    share.visible = true;
                    var data = _freeCreationProxy.GetFreeCreationMineItem(creationType, index);
                    share.onClick.Set(() =>
                    {
                        Debug.LogFormat("二维码={0}", data.MpUrl);

                        string finalUrl = data.MpUrl;
                        const string uArc = "from=u3d-qrcode";
                        const string andSplit = "&";
                        const string querySplit = "?";
                        // Adds the source parameter unless it is already present, using "&" when a
                        // query exists and "?" otherwise. For example, "a/b?id=5" becomes
                        // "a/b?id=5&from=u3d-qrcode" and "a/b" becomes "a/b?from=u3d-qrcode".
                        if (!data.MpUrl.Contains(uArc))
                        {
                            if (data.MpUrl.Contains(querySplit))
                                finalUrl = string.Format("{0}{1}{2}", finalUrl, andSplit, uArc);
                            else
                                finalUrl = string.Format("{0}{1}{2}", finalUrl, querySplit, uArc);
                        }

                        var tex = QRCodeTool.QRCode.Encode(finalUrl, 176);
                        // One NTexture is created on first use and reloaded with each later QR
                        // image, so the loader keeps a single texture.
                        if (m_qrcode_loader.texture == null)
                            m_qrcode_loader.texture = new NTexture(tex);
                        else
                            m_qrcode_loader.texture.Reload(tex, null);
                        PopupQRCode(share);

                        JsonData json = new JsonData();
                        json["subjectId"] = subjectId;
                        json["homeworkID"] = data.Id;
                        _appProxy.TrackSensorsEvent("u3d_creatSys_share_click", json);

                        UniversalEventTrack.TrackCodingMajorCreationShareButtonClicked(_freeCreationProxy.CurCreationModel);
                    });
                }

                if (AppModule.IsAudit)
                {
                    share.visible = false;
                }

                // Marks the item as new when the kind has the new-work flag and this item's Id
                // matches the last entered own work. Clearing the flag right after means the mark
                // shows only until the next render.
                item_com.GetController("new").SetSelectedPage(
                    _freeCreationProxy.GetFreeCreationMineRedTips(creationType)
                    && _freeCreationProxy.CurEnterMineFreeCreation?.Id == _item_data.Id ? "true" : "false");

                if (item_com.GetController("new").selectedPage == "true")
                {
                    _freeCreationProxy.SetFreeCreationMineRedTips(getTypeByIndex(m_combobox.selectedIndex), false);
                }
            }
        }

        private async Task delMineItemAsync(FreeCreationMineListItem info)
        {
            // The delete click is tracked before the confirm dialog, so cancelled deletes are
            // counted too.
            Debug.LogFormat("del homeworkId:{0}", info.Id);

            JsonData json = new JsonData();
            HomepageCreationModel.Type creationType = getTypeByIndex(m_combobox.selectedIndex);
            int subjectId = _freeCreationProxy.CreationTypeToSubjectId(creationType);
            json["subjectId"] = subjectId;
            json["homeworkID"] = info.Id;

            _appProxy.TrackSensorsEvent("u3d_creatSys_delete_click", json);
            UniversalEventTrack.TrackCodingMajorCreationDeleteButtonClicked(_freeCreationProxy.CurCreationModel);

            var ret = await UIModule.MsgBox(string.Empty, "确认删除这份作品吗?", MsgBoxType.OkCancel);
            // Only OK (1) sends the delete request, passing true as the third argument. The popup
            // outcome is tracked for both answers.
            if (ret == 1)
            {
                _freeCreationProxy.RequestUpdateFreeCreationMineItem(creationType, info, true);
            }

            var freeCreationProxy = VeryFacade.Instance.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
            UniversalEventTrack.TrackCreationDeletePopup(freeCreationProxy.CurCreationModel, ret == 1, info.Id);
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
            switch (notification.Name)
            {
                case "EVENT_FREE_CREATION_OTHER_LIST_UPDATE":
                    // Results are read for the kind that is selected now, not for the kind that
                    // was requested.
                    var type = getTypeByIndex(m_combobox.selectedIndex);
                    var subjectId = _freeCreationProxy.CreationTypeToSubjectId(type);
                    var otherList = _freeCreationProxy.GetFreeCreationOtherList(type);
                    if (type == HomepageCreationModel.Type.PythonHardware)
                    {
                        // PythonHardware samples are kept only if the user has the course group
                        // under id 19 and the sample's Category is 2.
                        m_other_list_data = otherList.Where(x => _freeCreationProxy.HaveCourseGroup(19, x.CourseGroup) && x.Category == 2).ToList();
                    }
                    else
                    {
                        m_other_list_data = otherList;
                    }
                    refreshOtherList();
                    // Runs after the list update, so a create button that has just become visible
                    // is tracked once.
                    CheckCreateButtonVisible();
                    UniversalEventTrack.TrackCodingMajorCreationPageShow(_freeCreationProxy.CurCreationModel, true, 0);
                    break;
                case "EVENT_FREE_CREATION_MINE_LIST_UPDATE":
                    // Replaces the own-works data with the proxy's list for the current kind.
                    // refreshMineList then resizes the list and updates the footer.
                    m_mine_list_data = _freeCreationProxy.GetFreeCreationMineList(getTypeByIndex(m_combobox.selectedIndex));
                    type = getTypeByIndex(m_combobox.selectedIndex);
                    refreshMineList();
                    UniversalEventTrack.TrackCodingMajorCreationPageShow(_freeCreationProxy.CurCreationModel, false, m_mine_list_data.Count);
                    break;
                case "EVT_MATERIAL_GUIDE":
                    //通知素材准备完成，调用引导面板前往背包
                    //需求1商店素材引导中，买完道具后，通知IDE引导面板前往背包安装道具
                    if (notification.Body != null)
                    {
                        // The body is expected to be an object[] whose first element is an
                        // IDEGuideStep. Other steps, or a step1 that is already complete, do
                        // nothing.
                        object[] tun = (object[])notification.Body;
                        if (tun != null && tun.Length > 0)
                        {
                            var step = (IDEGUI.Data.DataIDE.IDEGuideStep)tun[0];
                            if (step == IDEGUI.Data.DataIDE.IDEGuideStep.step1 && !Scripts.Application.ScratchIDEProxy.DataManagerInstance().IDEData.IsStepCompleted(step))
                            {
                                //引导1，获取点击按钮位置
                                var globalPos = m_btnCreate.LocalToGlobal(new Vector2(m_btnCreate.width / 2, m_btnCreate.height / 2));
                                // Converts the create button's centre into screen-relative
                                // coordinates for the guide popup. For example, a centre at (960,
                                // 540) on a 1920x1080 screen gives (0.5, 0.5).
                                var uv = new Vector2(globalPos.x / UnityEngine.Screen.width, globalPos.y / UnityEngine.Screen.height);
                                Facade.ShowWindowAsync("PopupShopGuide.Morton", new object[]{
                                    IDEGUI.Data.DataIDE.IDEGuideStep.step1,
                                    uv
                                }, false);
                            }
                        }
                    }
                    break;
            }
        }

        private void CheckCreateButtonVisible()
        {
            // Tracks only the change from hidden to visible, then stores the current state for the
            // next check.
            if (m_btnCreate.visible && !m_btnCreateVisible)
            {
                UniversalEventTrack.TrackCodingMajorCreationCreateButtonShow(_freeCreationProxy.CurCreationModel);
            }
            m_btnCreateVisible = m_btnCreate.visible;
        }

        private bool IsHardware()
        {
            // True for both hardware kinds of the current combobox selection, and
            // renderMineListItem uses it to choose board icons.
            HomepageCreationModel.Type type = getTypeByIndex(m_combobox.selectedIndex);
            return type == HomepageCreationModel.Type.PythonHardware || type == HomepageCreationModel.Type.ScratchHardware;
        }

        // 根据字符串确定版本号
        private string GetBoardType(string info)
        {
            // 熊猫Pi初阶版
            if (info.Contains("controlBoardOneS") || info.Contains("AlphaPiOneS"))
            {
                // The checks are ordered from specific to general, because several keys contain
                // others. For example, "AlphaPiOneS" also contains "AlphaPiOne", and
                // "controlBoardMinipro" also contains "controlBoardMini". Moving a general check
                // earlier would return the wrong board.
                return "controlBoardOneS";
            }
            // 熊猫Pi高阶版
            else if (info.Contains("controlBoardAlphaPiOne") || info.Contains("AlphaPiOne"))
            {
                return "controlBoardAlphaPiOne";
            }

            // 熊猫Pi Zero Plus 硬件
            else if (info.Contains("controlBoardAlphaPiZeroS") || info.Contains("AlphaPiZeroS"))
            {
                return "controlBoardAlphaPiZeroS";
            }
            // 熊猫Pi圆点
            else if (info.Contains("controlBoardZeroPlus") || info.Contains("AlphaPiZeroPlus"))
            {
                return "controlBoardZeroPlus";
            }
            // 微控板
            else if (info.Contains("MINIL"))
            {
                return "MINIL";
            }
            // 熊猫Pi 熊猫派P版
            else if (info.Contains("controlBoardMinipro") || info.Contains("DravilixMiniP"))
            {
                return "controlBoardMinipro";
            }
            // 熊猫Pi 熊猫Mini
            else if (info.Contains("controlBoardMini") || info.Contains("AlphaPiMini"))
            {
                return "controlBoardMini";
            }
            // 熊猫派 熊猫精灵版
            else if (info.Contains("controlBoardGenie") || info.Contains("DravilixGenie"))
            {
                return "controlBoardGenie";
            }
            // 熊猫派 熊猫派Zero
            else if (info.Contains("controlBoard") || info.Contains("AlphaPiZero"))
            {
                // This is the most general key, so it must stay after every other controlBoard
                // variant.
                return "controlBoard";
            }
            // 狗子
            else if (info.Contains("DravilixDog") || info.Contains("aidog"))
            {
                return "aidog";
            }
            // 莫顿人工智能Air版（主控板为微控板L）
            else if (info.ToLower().Contains("liteair"))
            {
                // The last two checks lower-case the text so they match whatever its case. A text
                // that matches no key gives "none".
                return "liteAir";
            }
            // 莫顿hetao系列Ai编程套装
            else if (info.ToLower().Contains("dravilix_ai") || info.ToLower().Contains("hetaoai"))
            {
                return "DRAVILIX_AI";
            }
            else
                return "none";
        }

        private async void OnPullUpToRefresh()
        {
            _isPullUpRelease = true;
            // Holding the footer at its full height keeps the loading footer visible during the
            // one-second wait before the next page is requested.
            m_mine_list.scrollPane.LockFooter(_footer.sourceHeight);
            await FSTask.Delay(1000);
            // When the footer already shows "end", no request is made, and the footer and flag are
            // reset.
            if (_footerController.selectedPage == "end")
            {
                m_mine_list.scrollPane.LockFooter(0);
                _isPullUpRelease = false;
                return;
            }
            HomepageCreationModel.Type type = getTypeByIndex(m_combobox.selectedIndex);
            _freeCreationProxy.RequestFreeCreationMineList(type);
        }

        private float _nextWheelTime;
        private HomepageProxy _homepageProxy;

        private void OnMouseWheel(EventContext context)
        {
            // Wheel steps are throttled to one per scroll tween time, so each notch moves one row.
            if (Time.time < _nextWheelTime)
                return;
            _nextWheelTime = Time.time + ScrollPane.TWEEN_TIME_GO;

            InputEvent evt = context.inputEvent;
            // Only the sign of the delta is used: a negative value scrolls up one row, and any
            // other value scrolls down.
            float delta = evt.mouseWheelDelta / Stage.devicePixelRatio;
            if (delta < 0)
            {
                m_mine_list.scrollPane.ScrollUp(1, true);
                return;
            }

            ScrollPane sp = m_mine_list.scrollPane;
            sp.ScrollDown(1, true);
            // A page load starts only when the list is at the bottom with no scroll animation
            // running (target and current position within 0.001) and no load is pending.
            if (sp.isBottomMost && Mathf.Abs(sp.posY - sp.scrollingPosY) < 0.001f && !_isPullUpRelease)
            {
                OnPullUpToRefresh();
            }
        }

        protected virtual void PopupQRCode(GObject target)
        {
            GRoot.inst.ShowPopup(this.m_qrcode);
            Vector2 pos = target.LocalToGlobal(Vector2.zero);
            // The share button's global position is divided by the UI scale factor to get root
            // coordinates. For example, (300, 600) with a factor of 1.5 gives (200, 400).
            m_qrcode.SetXY(pos.x / UIContentScaler.scaleFactor, (pos.y) / UIContentScaler.scaleFactor);
        }

    }
}
