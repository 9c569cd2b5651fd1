/*
 * Drives the hardware-choice popup: it lists hardware entries fetched as JSON from
 * FreeCreationProxy, lets the user select one and reports the selection through the window result.
 * OnCreate wires the list, the arrow buttons and the close button once. OnRegister loads the
 * config, fills the list and keeps the create button disabled until an item is selected. The arrow
 * buttons page the list horizontally, and their enabled state follows whether the first and last
 * items are in view, rechecked after every scroll.
 */
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupSelectHardware.Main")]
    public class PopupSelectHardwareMediator : VeryMediator
    {
        static readonly string[] notificationInterests = new string[]
        {
        };

        public override string MediatorName { get { return "PopupSelectHardwareMediator"; } }

        private PopupWindow Window { get { return ViewComponent as PopupWindow; } }
        private GList _hardwareList;
        private GButton _leftButton;
        private GButton _rightButton;
        private GButton _createButton;

        FreeCreationProxy _freeCreationProxy;
        /// <summary>
        /// Null until the await in OnRegister returns; the item renderer and the arrow checks index
        /// into it by list position.
        /// </summary>
        JsonData _hardwareCfg = null;
        HomepageCreationModel _creationModel;

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, nameof(OnCreate));
            _hardwareList = Window.contentPane.GetChild("hardwareList") as GList;
            _createButton = Window.contentPane.GetChild("btnCreate").asButton;
            _leftButton = Window.contentPane.GetChild("btnLeft").asButton;
            _leftButton.onClick.Add(OnClickBtnLeft);
            _rightButton = Window.contentPane.GetChild("btnRight").asButton;
            _rightButton.onClick.Add(OnClickBtnRight);
            Window.LinkButtonResult("btnClose");
        }

        /// <summary>
        /// The popup shows with arrows hidden and create disabled while the config loads.
        /// </summary>
        public override async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, nameof(OnRegister));
            _freeCreationProxy = Facade.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
            // Only a HomepageCreationModel in the first argument turns on the choose-show and
            // choose-click tracking.
            if (args != null && args[0] is HomepageCreationModel model)
            {
                _creationModel = model;
                UniversalEventTrack.TrackCodingMajorCreationChooseShow(_creationModel);
            }
            _leftButton.visible = _rightButton.visible = false;
            _createButton.enabled = false;
            _hardwareCfg = await _freeCreationProxy.GetHardwareConfig();
            if (_hardwareCfg != null)
            {
                _hardwareList.itemRenderer = RenderHardwareItem;
                _hardwareList.onClickItem.Add(OnClickHardwareItem);
                _hardwareList.numItems = _hardwareCfg.Count;
                // Two or fewer entries get a wider gap, no touch scrolling and no arrows.
                _hardwareList.columnGap = _hardwareCfg.Count <= 2 ? 80 : 40;
                _hardwareList.scrollPane.touchEffect = _hardwareCfg.Count > 2;
                _hardwareList.scrollPane.onScroll.Add(OnScroll);
                _leftButton.visible = _hardwareCfg.Count > 2;
                _rightButton.visible = _hardwareCfg.Count > 2;
                _hardwareList.SelectNone();
                // The arrow state is first computed after a short awaited delay, once the items
                // have been added to the list.
                await FSTask.Delay(10);
                UpdateArrowButtonClickStatus();
            }
            // Set even when the config failed to load; create then stays disabled because no item
            // can be clicked, so the index used below is a real selection whenever this runs.
            _createButton.onClick.Set(() =>
            {
                Window.Hide();
                if (_creationModel != null)
                {
                    var hardware = _hardwareCfg[_hardwareList.selectedIndex];
                    UniversalEventTrack.TrackCodingMajorCreationChooseClick(_creationModel, (string)hardware["name"]);
                }
            });
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, nameof(OnRemove));
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        //处理消息
        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.{1}()", MediatorName, nameof(HandleNotification));
        }

        /// <summary>
        /// The title is set at once and the icon when its texture finishes loading; a load that
        /// yields no texture leaves the icon empty.
        /// </summary>
        private async void RenderHardwareItem(int index, GObject itemObj)
        {
            var oneHardware = _hardwareCfg[index];
            var itemCom = itemObj.asButton;
            itemCom.title = (string)oneHardware["name"];
            var loader = AssetLoader.StartLoad((string)oneHardware["icon"]);
            var texture = await loader.WaitForCompletion() as Texture2D;
            if (texture != null)
            {
                var nTexture = new NTexture(texture);
                itemCom.GetChild("icon").asLoader.texture = nTexture;
            }
        }

        private void OnClickHardwareItem(EventContext context)
        {
            // The chosen index becomes the popup's result value, and create is enabled only for a
            // real selection.
            Window.result = _hardwareList.selectedIndex;
            HotLog.LogTrack(MediatorName, nameof(OnClickHardwareItem), _hardwareList.selectedIndex.ToString());
            _createButton.enabled = _hardwareList.selectedIndex >= 0;
        }

        private void OnClickBtnLeft()
        {
            // Scrolls 12 steps left with animation, then rechecks the arrows; OnScroll rechecks
            // again as the list moves.
            _hardwareList.scrollPane.ScrollLeft(12, true);
            UpdateArrowButtonClickStatus();
        }

        private void OnClickBtnRight()
        {
            _hardwareList.scrollPane.ScrollRight(12, true);
            UpdateArrowButtonClickStatus();
        }

        private void UpdateArrowButtonClickStatus()
        {
            // Each arrow is disabled once the item at its end is visible; the last item is found
            // by the config count.
            GObject leftend = _hardwareList.GetChildAt(0);
            GObject rightend = _hardwareList.GetChildAt(_hardwareCfg.Count - 1);
            _leftButton.enabled = !_hardwareList.IsChildInView(leftend);
            _rightButton.enabled = !_hardwareList.IsChildInView(rightend);
        }

        private void OnScroll()
        {
            UpdateArrowButtonClickStatus();
        }
    }
}
