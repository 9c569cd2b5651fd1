/*
 * Drives a popup where the user picks a control board and toggles the extension modules that go
 * with it, then hands the chosen module names to ExtensionManager. OnRegister snapshots
 * ExtensionManager.ExtensionList and marks each item's added flag from the modules already added.
 * Slots 0 to 4 of that list are read as boards, sensors, actuators, devices and common modules.
 * UpdateBoardData keeps the sensor, actuator and device items whose preExtension matches the
 * selected board and counts their added flags. UpdateExtensions maps the selected title tab to one
 * of those groups and fills the content list. Board, title and item clicks rerun these steps, and
 * OK collects every added name.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Scripts.Application;
using Scripts.Hotfix.Hardware;
using ScratchIDE.Proxy;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix {
    [ViewAttribute("PopupHardwardExtensions.Hardware")]
    public class PopupHardwareExtensionsMediator: VeryMediator {
        public override string MediatorName => "PopupHardwareExtensionsMediator";
        /// <summary>
        /// Any of these three notifications closes the popup through HandleNotification.
        /// </summary>
        private static readonly string[] notificationInterests = {
            FairyGUIEvent.EVENT_LEAVE_QUESTION,
            HintIDEEvent.EVT_IDE_SHOW_MSG_BOX,
            HintIDEEvent.ESCAPEKEYDOWN,
        };

        /// <summary>
        /// Per-category snapshots made with AvailableCopy, in ExtensionList order, by UpdateData;
        /// the first four are also held in the _control* fields.
        /// </summary>
        private List<HardwareExtension> _extensions = new List<HardwareExtension>();
        /// <summary>
        /// Common modules shown under the last title tab, rebuilt by UpdateBoardData from
        /// ExtensionList[4]; only the two special-cased AI items depend on the selected board.
        /// </summary>
        private List<ExtensionItem> _commonExtensions = new List<ExtensionItem>();
        /// <summary>
        /// Index into _controlBoards.items; -1 means no board, so GetSelectedBoardName returns null
        /// and only the common group can be shown.
        /// </summary>
        private int _selectedBoardIndex = -1;
        /// <summary>
        /// The group UpdateExtensions picked last; RenderHardwareItem indexes into it, so it must
        /// be set before _contentList.numItems is.
        /// </summary>
        private List<ExtensionItem> _curExtensions = null;
        private List<ExtensionItem> _sensorsExtensions = new List<ExtensionItem>();
        private List<ExtensionItem> _actuatorExtensions = new List<ExtensionItem>();
        private List<ExtensionItem> _deviceExtensions = new List<ExtensionItem>();
        /// <summary>
        /// Added counts shown in the title labels: [0] sensors, [1] actuators, [2] devices, [3]
        /// common modules, all written by UpdateBoardData.
        /// </summary>
        private int[] _extensionsNum = new int[4];
        /// <summary>
        /// True when OnRegister's first argument is the string "cancel"; set back to false before
        /// OnRegister returns.
        /// </summary>
        private bool _canceld = false;
        /// <summary>
        /// Title tab index recorded at the end of OnRegister and after each title click.
        /// </summary>
        private int _lastClickedTopTabIndex = -1;
        /// <summary>
        /// Set in OnRegister before the board view is picked, from the current hardware status.
        /// </summary>
        private bool _hasConnected = false;
        /// <summary>
        /// Taken from a bool second argument of OnRegister, else false; while true the board cannot
        /// be switched and the aidogai and aiLiteAir common items may be offered.
        /// </summary>
        private bool _lockExtension = false;

        private GComponent _mainView;
        private GList _tabList;
        private GList _contentList;
        private GList _titleList;
        private AppProxy _appProxy;
        /// <summary>
        /// _controlBoards to _controlDevices alias slots 0 to 3 of _extensions, and keep their
        /// earlier values if ExtensionList has fewer entries.
        /// </summary>
        private HardwareExtension _controlBoards;
        private HardwareExtension _controlSensors;
        private HardwareExtension _controlActuators;
        private HardwareExtension _controlDevices;
        /// <summary>
        /// Hardware run mode read on each OnRegister; the common-modules tab and list are used only
        /// when it is 0.
        /// </summary>
        private int _runMode;
        /// <summary>
        /// Page 0 shows the selectable board list, page 1 the single fixed board header in
        /// _boardTitle.
        /// </summary>
        private Controller _boardCountController;
        /// <summary>
        /// Page 0 when there is at least one title tab, page 1 when there is none.
        /// </summary>
        private Controller _extensionController;
        private GComponent _boardTitle;

        /// <summary>
        /// Caches the proxy and view children and wires renderers and click handlers once;
        /// OnRegister, which refills the lists, relies on these references.
        /// </summary>
        public override void OnCreate() {
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            _mainView = (ViewComponent as PopupWindow).contentPane;
            GButton closeBtn = _mainView.GetChild("btnClose").asButton;
            closeBtn.onClick.Set(() => {
                Hide();
            });
            _tabList = _mainView.GetChild("tabList").asList;
            _tabList.itemRenderer = RenderTabItem;
            _tabList.onClickItem.Set(OnClickBoardItem);
            _contentList = _mainView.GetChild("contentList").asList;
            _contentList.itemRenderer = RenderHardwareItem;
            _contentList.onClickItem.Set(OnClickContentItem);
            _titleList = _mainView.GetChild("titleList").asList;
            _titleList.itemRenderer = RenderTitleItem;
            _titleList.onClickItem.Set(OnClickTitleItem);
            // With foldInvisibleItems on, a title item hidden by RenderTitleItem takes no space,
            // so hiding the common tab leaves no gap.
            _titleList.foldInvisibleItems = true;
            
            GButton btnOK = _mainView.GetChild("btnOk").asButton;
            btnOK.onClick.Set(OnClickBtnOK);
            _boardCountController = _mainView.GetController("boardCount");
            _boardTitle = _mainView.GetChild("boardTitle").asCom;
            _extensionController = _mainView.GetController("extension");
        }

        /// <summary>
        /// Order matters: UpdateData must fill _controlBoards and _selectedBoardIndex before the
        /// board view, and UpdateBoardData builds the group lists before UpdateExtensions picks one.
        /// </summary>
        public override async void OnRegister(object[] args) {
            HotLog.Debug($"{MediatorName}.OnRegister()");
            base.OnRegister(args);
            _canceld = false;
            // A first argument of "cancel" sets _canceld, and a bool second argument locks the
            // board choice.
            if (args != null && args.Length > 0 && args[0] is string) {
                string param = (string) args[0];
                if (param == "cancel") {
                    _canceld = true;
                }
            }
            if (args != null && args.Length > 1 && args[1] is bool) {
                _lockExtension = (bool) args[1];
            }
            else {
                _lockExtension = false;
            }
            _runMode = ScratchIDEProxy.GetHardwareRunMode();
            _selectedBoardIndex = -1;
            // Rows left from the previous opening are dropped before UpdateData replaces
            // _controlBoards and the groups.
            _tabList.numItems = 0;
            _contentList.numItems = 0;
            UpdateData();
            _hasConnected = HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected;
            // A locked or connected board cannot change, so page 1 shows only that board's header;
            // otherwise the whole board list is shown with the first added board highlighted.
            if (_lockExtension || _hasConnected) {
                _boardCountController.SetSelectedIndex(1);
                RenderBoardTitle();
            }
            else {
                _boardCountController.SetSelectedIndex(0);
                if (_controlBoards != null) {
                    _tabList.numItems = _controlBoards.items.Count;
                    if (_selectedBoardIndex > -1)
                        _tabList.selectedIndex = _selectedBoardIndex;
                }
            }
            UpdateBoardData();
            // Opens title tab 0: sensors if the board has any, else the next nonempty group, else
            // common modules.
            UpdateExtensions(false, 0);
            _lastClickedTopTabIndex = _titleList.selectedIndex;
            _canceld = false;
        }

        /// <summary>
        /// Title tabs run sensors, actuators, devices (each only if its group is nonempty), then
        /// common modules last. itemIndex counts the groups passed so far, so an index past all
        /// present groups falls through to common. Example: 3 sensors, no actuators and 2 devices
        /// give index 0 sensors, 1 devices, 2 common.
        /// </summary>
        private void RenderTitleItem(int index, GObject item) {
            GTextField title = item.asCom.GetChild("title").asTextField;
            int itemIndex = 0;

            // sensors
            if (_sensorsExtensions.Count > 0) {
                itemIndex += 1;
                if (index < itemIndex) {
                    // Labels show the added count over the group size, for example 1/3.
                    title.text = string.Format("传感器 {0}/{1}", _extensionsNum[0], _sensorsExtensions.Count);
                    return;
                }
            }
            // actuator
            if (_actuatorExtensions.Count > 0) {
                itemIndex += 1;
                if (index < itemIndex) {
                    title.text = string.Format("执行器 {0}/{1}", _extensionsNum[1], _actuatorExtensions.Count);
                    return;
                }
            }
            // device
            if (_deviceExtensions.Count > 0) {
                itemIndex += 1;
                if (index < itemIndex) {
                    title.text = string.Format("扩展 {0}/{1}", _extensionsNum[2], _deviceExtensions.Count);
                    return;
                }
            }
            // common
            title.text = string.Format("功能模块 {0}/{1}", _extensionsNum[3], _commonExtensions.Count);
            // The common tab is hidden outside run mode 0, where UpdateBoardData also leaves it
            // out of numItems.
            item.visible = _runMode == 0;
        }

        /// <summary>
        /// Each tab row keeps its board ExtensionItem in data, which OnClickBtnOK reads back for
        /// the board name; an exception is only logged, so the other rows still render.
        /// </summary>
        private void RenderTabItem(int index, GObject item) {
            try {
                GButton btn = item.asButton;
                var config = _controlBoards.items[index];
                item.data = config;
                item.asCom.GetChild("name").asTextField.text = config.displayName;
                item.asCom.GetChild("description").asTextField.text = config.description;
                item.asCom.GetChild("boardIcon").asCom.GetChild("icon").asLoader.url = HardwareManager.Instance.GetBoardIcon(config.name);
                item.asCom.GetChild("boardIcon").asCom.GetController("boardType").SetSelectedPage(HardwareManager.Instance.GetBoardTips(config.name));
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("{0} RenderTabItem exception {1}", MediatorName, e.ToString());
            }
        }

        /// <summary>
        /// Fills the fixed board header used when the board is locked or connected.
        /// </summary>
        private void RenderBoardTitle() {
            ExtensionItem curExtensionItem = null;
            if (_selectedBoardIndex > -1 && _selectedBoardIndex < _controlBoards.items.Count) {
                curExtensionItem = _controlBoards.items[_selectedBoardIndex];
            }
            else {
                Debug.LogFormat("devtest--- wtf lock board but not has added, {0} set to 0 for default", _selectedBoardIndex);
                // 如果对应主控板没有选中，选定第一个主控板
                if (_selectedBoardIndex == -1)
                {
                    // With no board picked, the first board in ExtensionList[0] whose module is
                    // added is appended to _controlBoards.items and selected; if none is added,
                    // index 0 is used.
                    _selectedBoardIndex = 0;
                    foreach (var item in ExtensionManager.ExtensionList[0].items)
                    {
                        if (ExtensionManager.IsModuleAdded(item.name))
                        {
                            _controlBoards.items.Add(item);
                            _selectedBoardIndex = _controlBoards.items.Count - 1;
                            break;
                        }
                    }
                }

                curExtensionItem = _controlBoards.items[_selectedBoardIndex];
            }
                   
            _boardTitle.GetChild("boardName").asTextField.text = curExtensionItem.displayName;
            _boardTitle.GetChild("boardDescription").asTextField.text = curExtensionItem.description;
            _boardTitle.GetChild("boardIcon").asCom.GetChild("icon").asLoader.url = HardwareManager.Instance.GetBoardIcon(curExtensionItem.name);
            _boardTitle.GetChild("boardIcon").asCom.GetController("boardType").SetSelectedPage(HardwareManager.Instance.GetBoardTips(curExtensionItem.name));
        }

        /// <summary>
        /// Rebuilds the snapshot from ExtensionManager, recomputes added flags, and selects the
        /// first added board in _controlBoards. _selectedBoardIndex stays as it was (-1 after
        /// OnRegister) when no board is added. The last loop reads _controlBoards, so ExtensionList
        /// needs at least one entry.
        /// </summary>
        private void UpdateData() {
            _extensions.Clear();
            foreach (var extension in ExtensionManager.ExtensionList) {
                _extensions.Add(extension.AvailableCopy());
            }
            if (_extensions.Count > 0)
                _controlBoards = _extensions[0];
            if (_extensions.Count > 1)
                _controlSensors = _extensions[1];
            if (_extensions.Count > 2)
                _controlActuators = _extensions[2];
            if (_extensions.Count > 3)
                _controlDevices = _extensions[3];
            
            // Added flags on the ExtensionManager items are recomputed from the currently added
            // modules each time the popup opens.
            foreach (var extension in ExtensionManager.ExtensionList) {
                foreach (var item in extension.items)
                {
                    item.added = ExtensionManager.IsModuleAdded(item.name);
                }
            }

            int tIndex = -1;
            foreach (var item in _controlBoards.items)
            {
                tIndex++;
                if (ExtensionManager.IsModuleAdded(item.name))
                {
                    _selectedBoardIndex = tIndex;
                    break;
                }
            }
        }
        

        /// <summary>
        /// Rebuilds the three board-dependent groups and all four counts, then sets how many title
        /// tabs exist. numTitleItems counts one tab for common modules in run mode 0 plus one per
        /// nonempty group; for example, run mode 0 with sensors and devices gives 3. With no
        /// selected board the three groups stay empty and their counts are 0.
        /// </summary>
        private void UpdateBoardData() {
            // update titles
            int numTitleItems = 0;
            // count extensions
            int checkedCount = 0;
            // Common modules are counted over all of ExtensionList[4], regardless of the filtering
            // applied further down.
            foreach (var item in ExtensionManager.ExtensionList[4].items)
            {
                if (item.added)
                    checkedCount += 1;
            }
            _extensionsNum[3] = checkedCount;

            if (_runMode == 0)
                numTitleItems += 1;
            
            string name = GetSelectedBoardName();
            _sensorsExtensions.Clear();
            _actuatorExtensions.Clear();
            _deviceExtensions.Clear();

            if (name == null) {
                _extensionsNum[0] = _extensionsNum[1] = _extensionsNum[2] = 0;
            }
            else {
                // An item belongs to the board when its preExtension equals the board's name.
                foreach (var item in _controlSensors.items) {
                    if (item.preExtension == name)
                        _sensorsExtensions.Add(item);
                }
                if (_sensorsExtensions.Count > 0)
                    numTitleItems += 1;

                foreach (var item in _controlActuators.items) {
                    if (item.preExtension == name)
                        _actuatorExtensions.Add(item);
                }
                if (_actuatorExtensions.Count > 0)
                    numTitleItems += 1;

                foreach (var item in _controlDevices.items) {
                    if (item.preExtension == name)
                        _deviceExtensions.Add(item);
                }
                if (_deviceExtensions.Count > 0)
                    numTitleItems += 1;

                checkedCount = 0;
                foreach (var item in _sensorsExtensions) {
                    if (item.added)
                        checkedCount += 1;
                }
                _extensionsNum[0] = checkedCount;
                checkedCount = 0;
                foreach (var item in _actuatorExtensions) {
                    if (item.added)
                        checkedCount += 1;
                }
                _extensionsNum[1] = checkedCount;
                checkedCount = 0;
                foreach (var item in _deviceExtensions) {
                    if (item.added)
                        checkedCount += 1;
                }
                _extensionsNum[2] = checkedCount;
            }

            // update commons
            _commonExtensions.Clear();
            // Items other than aidogai and aiLiteAir are listed only when IDEProxy.CouldPhoneRun
            // is unset or returns false. The two AI items are listed only when the board is locked
            // and the selected board name matches the matching BOARD_INFO.BoardName.
            foreach (var item in ExtensionManager.ExtensionList[4].items) {
                if (item.name != "aidogai" && item.name != "aiLiteAir")
                {
                    if (!(IDEProxy.CouldPhoneRun?.Invoke() ?? false))
                    {
                        _commonExtensions.Add(item);
                    }
                }
                else
                {
                    if (item.name == "aidogai" && _lockExtension && GetSelectedBoardName() == DravilixDog.BOARD_INFO.BoardName)
                    {
                        _commonExtensions.Add(item);
                    }

                    if (item.name == "aiLiteAir" && _lockExtension &&
                        GetSelectedBoardName() == DravilixLiteAir.BOARD_INFO.BoardName)
                    {
                        _commonExtensions.Add(item);
                    }
                }
            }

            // Setting numItems re-renders the title labels, so their counts refresh after every
            // toggle.
            _titleList.numItems = numTitleItems;
            _extensionController.SetSelectedIndex(numTitleItems > 0 ? 0 : 1);
        }

        /// <summary>
        /// Switching is refused, with the list selection put back, when the board is locked or
        /// connected. Clicking the already selected board deselects it, leaving no board, so only
        /// common modules can show. After a switch the groups are rebuilt and title tab 0 is
        /// opened.
        /// </summary>
        private void OnClickBoardItem(EventContext evt) {
            if (_lockExtension) {
                Facade.ShowHint("已锁定主控板，无法切换", false);
                _tabList.selectedIndex = _selectedBoardIndex;
            }
            else if (_hasConnected) {
                Facade.ShowHint("已连接主控板，无法切换", false);
                _tabList.selectedIndex = _selectedBoardIndex;
            }
            else {
                HotLog.Debug($"{MediatorName} OnClickBoardItem {_tabList.selectedIndex}");
                if(_tabList.selectedIndex == _selectedBoardIndex)
                {
                    _tabList.selectedIndex=-1;
                    _selectedBoardIndex=-1;
                }
                else
                {
                    _selectedBoardIndex = _tabList.selectedIndex;
                }
                UpdateBoardData();
                UpdateExtensions(false, 0);
            }
        }

        /// <summary>
        /// Calls UpdateExtensions with changeSelect -1, so the tab just clicked stays selected and
        /// only the content list is refilled.
        /// </summary>
        private void OnClickTitleItem() {
            HotLog.Debug($"{MediatorName} OnClickTitleItem {_titleList.selectedIndex}");
            UpdateExtensions(true);
            _lastClickedTopTabIndex = _titleList.selectedIndex;
        }

        /// <summary>
        /// evt.data is the clicked row button, whose data RenderHardwareItem set to its
        /// ExtensionItem. The button's toggled state becomes the item's added flag, and
        /// UpdateBoardData refreshes the counts without rebuilding the content list.
        /// </summary>
        private void OnClickContentItem(EventContext evt) {
            HotLog.Debug($"{MediatorName} OnClickContentItem {_contentList.selectedIndex}");
            // for item button click
            GButton btn = evt.data as GButton;        
            ExtensionItem item = btn.data as ExtensionItem;
            item.added = btn.selected;
            UpdateBoardData();
        }

        /// <summary>
        /// Returns null when no board is selected; callers use that to skip the board-specific
        /// groups.
        /// </summary>
        private string GetSelectedBoardName() {
            string name = null;
            if (_selectedBoardIndex >= 0) {
                name = _controlBoards.items[_selectedBoardIndex].name;
            }
            return name;
        }

        /// <summary>
        /// Picks the group for the selected title tab, in the same order as RenderTitleItem, and
        /// fills the content list. With no board, tab 0 is forced, which maps to common modules
        /// because the board groups are empty. changeSelect &gt;= 0 moves the selection, and -1
        /// keeps it. Outside run mode 0, an index past the board groups yields null, which is
        /// logged and leaves the list empty.
        /// </summary>
        private void UpdateExtensions(bool click = false, int changeSelect = -1) {
            _contentList.numItems = 0;
            string name = GetSelectedBoardName();
            if(string.IsNullOrEmpty(name))
            {
                _titleList.selectedIndex = 0;
            }
            else
            {
                if (changeSelect >= 0) {
                    _titleList.selectedIndex = changeSelect;
                }
            }
            int titleIndex = _titleList.selectedIndex;

            List<ExtensionItem> items = null;
            int itemIndex = 0;
            // sensors
            if (_sensorsExtensions.Count > 0) {
                itemIndex += 1;
                // The first group whose running position exceeds titleIndex is chosen, so a
                // selection of -1 also picks the first present group.
                if (titleIndex < itemIndex) {
                    items = _sensorsExtensions;
                }
            }
            // actuator
            if (items == null && _actuatorExtensions.Count > 0) {
                itemIndex += 1;
                if (titleIndex < itemIndex) {
                    items = _actuatorExtensions;
                }
            }
            // device
            if (items == null && _deviceExtensions.Count > 0) {
                itemIndex += 1;
                if (titleIndex < itemIndex) {
                    items = _deviceExtensions;
                }
            }
            // common
            if (items == null && _runMode == 0)
                items = _commonExtensions;

            _curExtensions = items;
            if (items == null) {
                UnityEngine.Debug.LogWarningFormat("{0}: UpdateExtensions items = null, title index = {1}", MediatorName, titleIndex);
            } else
                _contentList.numItems = items.Count;
        }

        /// <summary>
        /// Sets text, data and toggle state at once, then loads the image asynchronously. For
        /// example, image "a.png" is requested as texture/hardware/images/a.png through
        /// GetExtentionImage. A null texture is thrown and logged by the catch, so the row keeps
        /// its text without an icon.
        /// </summary>
        private async void RenderHardwareItem(int index, GObject item) {
            // 耗时操作
            try {
                var data = _curExtensions[index];
                item.asCom.GetChild("name").asTextField.text = data.displayName;
                item.asCom.GetChild("description").asTextField.text = data.description;   
                item.data = data;   
                item.asButton.selected = data.added;
                string imageUrl = string.Format("images/{0}", data.image);
                Texture2D texture2D = await GetExtentionImage(imageUrl);
                if(texture2D == null)
                {
                    throw new Exception($"{imageUrl} texture is null");
                }

                NTexture texture = new NTexture(texture2D);
                NTexture tabIcon = item.asCom.GetChild("icon").asLoader.texture = texture;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("RenderTabItem exception {0}", e.ToString());
            }
        }

        public override void OnRemove() {
            HotLog.Debug($"{MediatorName}.OnRegister()");
            base.OnRemove();
        }
        
        private void Hide() {
            ((Window)ViewComponent).Hide();
        }
  
        /// <summary>
        /// Awaits the asset loader and returns null when the loaded asset is not a Texture2D.
        /// </summary>
        private async FSTask<Texture2D> GetExtentionImage(string url)
        {
            var loader = VeryFS.Framework.Runtime.AssetLoader.StartLoad($"texture/hardware/{url}");
            object mat = await loader.WaitForCompletion();
            Texture2D texture = mat as Texture2D;
            return texture;
        }

        /// <summary>
        /// Builds the list of module names to keep: the board, its added sensors, actuators and
        /// devices, and every added common module. It passes them to
        /// ExtensionManager.RefreshModulesAndCheck with a flag telling whether a board is selected,
        /// then closes.
        /// </summary>
        private void OnClickBtnOK() {
            List<string> names = new List<string>();
            if(_lockExtension || _hasConnected)
            {
                names.Add(GetSelectedBoardName());
            }
            else
            {
                // In selectable mode the board name comes from the row at _tabList.selectedIndex,
                // through the ExtensionItem stored in its data; with no selection, no board name
                // is added.
                for (int i = 0; i < _tabList.numItems; i++)
                {
                    ExtensionItem extItem = _tabList.GetChildAt(i).data as ExtensionItem;
                    if (_tabList.selectedIndex == i)
                    {
                        names.Add(extItem.name);
                    }
                }
            }

            var board = GetSelectedBoardName();
            if (!string.IsNullOrEmpty(board))
            {
                // These loops scan the full category snapshots, not the filtered group lists, and
                // match by preExtension and the added flag.
                foreach (var item in _controlSensors.items) {
                    if (item.preExtension == board && item.added) {
                        names.Add(item.name);
                    }
                }
                foreach (var item in _controlActuators.items) {
                    if (item.preExtension == board && item.added) {
                        names.Add(item.name);
                    }
                }
                foreach (var item in _controlDevices.items) {
                    if (item.preExtension == board && item.added) {
                        names.Add(item.name);
                    }
                }
            }

            // Every added common module is included, even one that UpdateBoardData left out of the
            // displayed list.
            foreach (var item in ExtensionManager.ExtensionList[4].items) {
                if (item.added) {
                    names.Add(item.name);
                }
            }

            ExtensionManager.RefreshModulesAndCheck(names, !string.IsNullOrEmpty(board));
            Hide();
        }

        public override string[] ListNotificationInterests() {
            return notificationInterests;
        }

        /// <summary>
        /// Each subscribed notification closes the popup.
        /// </summary>
        public override void HandleNotification(INotification notification) {
            HotLog.Trace($"{MediatorName}.HandleNotification() {notification.Name}");
            switch (notification.Name) {
                case FairyGUIEvent.EVENT_LEAVE_QUESTION:
                case HintIDEEvent.EVT_IDE_SHOW_MSG_BOX:
                case HintIDEEvent.ESCAPEKEYDOWN:
                    Hide();
                    break;
                default:
                    break;
            }
        }
	}
}
