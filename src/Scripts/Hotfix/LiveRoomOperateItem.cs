/*
 * Provides the drawing tool menu of line, shape, eraser and undo, and sets OperateManager's type,
 * brush and shape settings for the chosen tool. Each button click sends a tracking event and then
 * calls SwitchOperate. SwitchOperate resets the shared brush color and sizes, applies the settings
 * for the tool and tells the UI through the EVT_BRUSH_UPDATE_OPERATE notification. m_OperateId
 * holds the current tool, which starts as Point and is applied again on each refresh. Undo briefly
 * switches to the Undo type, undoes on DrawCanvas and switches back to the previous tool.
 */
using System.Collections.Generic;
using FairyGUI;
using Scripts.Brush;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 课堂操作菜单
    /// </summary>
    public class LiveRoomOperateItem : UIBase
    {
        ///操作类型
        [UIName]
        Controller operateType;
        ///线条
        [UIName]
        GButton lineBtn;
        ///形状
        [UIName]
        GButton shapeBtn;
        //橡皮擦
        [UIName]
        GButton eraserBtn;
        //撤销
        [UIName]
        GButton undoBtn;

        //操作类型
        private LiveRoomOperateId m_OperateId;

        //具体操作菜单区域
        public Rect ScreenArea { get; private set; }

        /// <summary>
        /// Button callbacks are wired once here; the [UIName] fields must already be bound by the
        /// base OnCreate.
        /// </summary>
        public override void OnCreate(GComponent component)
        {
            base.OnCreate(component);
            lineBtn.SetClickCallback(LineBtnClicked);
            shapeBtn.SetClickCallback(ShapeBtnClicked);
            eraserBtn.SetClickCallback(EraserBtnClicked);
            undoBtn.SetClickCallback(UndoBtnClicked);
            m_OperateId = LiveRoomOperateId.Point;
        }


        /// <summary>
        /// The screen area is measured before the refresh, so ScreenArea is current whenever the
        /// menu is entered.
        /// </summary>
        public override void OnEnter(params object[] Datas)
        {
            base.OnEnter(Datas);
            UpdateOperateArea();
            Refresh();
        }

        public override void OnExit()
        {
            
            base.OnExit();
        }

        // 需要参与的事件
        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            OperateManager mgr = OperateManager.Instance;
            // Subscribed in RegisterEvent and unsubscribed in UnregisterEvent; the two must stay
            // paired, or OperateManager keeps a reference to this menu.
            mgr.OnExecuteOperateAction += RefreshUndoBtn;
        }

        // 需要参与的事件
        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            OperateManager mgr = OperateManager.Instance;
            mgr.OnExecuteOperateAction -= RefreshUndoBtn;
        }

        // UI 传参
        public override void Refresh(params object[] Datas)
        {
            base.Refresh(Datas);
            RefreshView();
        }

        /// <summary>
        /// Applies the current tool again with updateUI false, so OperateManager matches
        /// m_OperateId after every refresh.
        /// </summary>
        public override void RefreshView()
        {
            base.RefreshView();
            RefreshUndoBtn();
            
            //读默认的
            SwitchOperate(m_OperateId, false);

        }

        /// <summary>
        /// Stores the menu's screen rectangle; call again after the menu moves or resizes.
        /// </summary>
        public void UpdateOperateArea()
        {
            ScreenArea = FGUIUtils.LocalArea2Screen(Component);
        }

        /// <summary>
        /// Each tool button sends the same tracking event, with a different button_name, before it
        /// switches tools.
        /// </summary>
        void LineBtnClicked()
        {
            
            AppProxy mAppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            Dictionary<string, object> properties = mAppProxy.BuildLiveTrackProperties();
            properties["button_name"] = "brush_button";
            SensorsDataAPI.Track("use_huabi_xs", properties);
            
            SwitchOperate(LiveRoomOperateId.Line);
        }

        void ShapeBtnClicked()
        {
            AppProxy mAppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            Dictionary<string, object> properties = mAppProxy.BuildLiveTrackProperties();
            properties["button_name"] = "shape_button";
            SensorsDataAPI.Track("use_huabi_xs", properties);
            
            SwitchOperate(LiveRoomOperateId.Shape);
        }

        void EraserBtnClicked()
        {
            AppProxy mAppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            Dictionary<string, object> properties = mAppProxy.BuildLiveTrackProperties();
            properties["button_name"] = "xiangpi_button";
            SensorsDataAPI.Track("use_huabi_xs", properties);
            
            SwitchOperate(LiveRoomOperateId.Eraser);
        }

        /// <summary>
        /// Keeps the current tool, runs the undo under the Undo type, and then restores the tool
        /// with isRevert true. For example, undoing while on Shape keeps the chosen ShapeType
        /// instead of resetting it to Line.
        /// </summary>
        void UndoBtnClicked()
        {
            AppProxy mAppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            Dictionary<string, object> properties = mAppProxy.BuildLiveTrackProperties();
            properties["button_name"] = "undo_button";
            SensorsDataAPI.Track("use_huabi_xs", properties);
            
            LiveRoomOperateId lastOperateId = m_OperateId;
            SwitchOperate(LiveRoomOperateId.Undo);
            DrawCanvas.Instance.Undo();
            SwitchOperate(lastOperateId, false,true);
        }

        // 切换操作
        public void SwitchOperate(LiveRoomOperateId liveRoomOperateId, bool updateUI = true,bool isRevert = false)
        {
            // Any current selection on the canvas is cancelled before the tool changes.
            DrawCanvas.Instance.CancelSelect(true);
            m_OperateId = liveRoomOperateId;
            // The enum value is used as the controller page index, so the order of
            // LiveRoomOperateId must match the controller's pages.
            operateType.selectedIndex = (int)m_OperateId;
            //线条相关默认配置
            OperateManager.Instance.BrushColor = StringUtil.HtmlStrToColor("#995FFF");//画笔颜色
            //线条默认粗4个
            OperateManager.Instance.BrushSize = 4;
            // Color and both sizes are reset on every switch, including the restore after undo.
            OperateManager.Instance.EraseSize = 16;
            switch (liveRoomOperateId)
            {
                case LiveRoomOperateId.Point:
                    OperateManager.Instance.OperateType = OperateType.Point;
                    break;
                case LiveRoomOperateId.Line:
                    OperateManager.Instance.OperateType = OperateType.Shape;
                    //画笔图形使用素描点笔刷
                    
                    if (!isRevert)
                    {
                        // When restoring after undo, the Line tool keeps whatever BrushType is
                        // current.
                        OperateManager.Instance.BrushType = BrushType.Pencil;
                    }
                    OperateManager.Instance.ShapeType = ShapeType.Curve;
                    break;
                case LiveRoomOperateId.Shape:
                    OperateManager.Instance.OperateType = OperateType.Shape;
                    //形状使用素描点笔刷
                    OperateManager.Instance.BrushType = BrushType.Pencil; 
                    // On a normal switch the Shape tool starts from a straight line; on restore it
                    // keeps the shape the shape menu chose.
                    if (!isRevert)
                    {
                        // T_Line = 2, T_Dash = 3, T_Triangle = 4, T_Rectangle = 6, T_Ellipse = 7 
                        OperateManager.Instance.ShapeType = ShapeType.Line; 
                    }
                    
                    break;
                case LiveRoomOperateId.Text:
                    OperateManager.Instance.OperateType = OperateType.Shape;
                    OperateManager.Instance.BrushType=BrushType.Pencil;
                    OperateManager.Instance.ShapeType = ShapeType.Text;
                    break;
                // The eraser draws curves with the double-retainer brush type instead of a pencil.
                case LiveRoomOperateId.Eraser:
                    OperateManager.Instance.OperateType = OperateType.Shape;
                    // 双笔擦
                    OperateManager.Instance.BrushType = BrushType.DoubleRetainer; 
                    OperateManager.Instance.ShapeType = ShapeType.Curve;
                    break;
                case LiveRoomOperateId.Select:
                    OperateManager.Instance.OperateType = OperateType.Select;
                    break;
                case LiveRoomOperateId.Undo:
                    OperateManager.Instance.OperateType = OperateType.Undo;
                    break;
                case LiveRoomOperateId.Delete:
                    OperateManager.Instance.OperateType = OperateType.Delete;
                    break;
            }


            // 更新 UI
            VeryFacade.Instance.SendNotification("EVT_BRUSH_UPDATE_OPERATE", new object[] { liveRoomOperateId, updateUI });
        }

        /// <summary>
        /// Called on each OperateManager operate action and on each RefreshView.
        /// </summary>
        private void RefreshUndoBtn()
        {
        }
    }
}
