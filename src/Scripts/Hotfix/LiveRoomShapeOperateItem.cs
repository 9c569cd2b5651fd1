/*
 * Provides a shape picker popup with line, arrow, ellipse, triangle and rectangle, and writes the
 * chosen shape into OperateManager.ShapeType. Each pick also sends a tracking event.
 * m_CurShapeType starts as Line and is applied again, and tracked again, on every refresh. While
 * the popup is visible, a touch that begins outside its stored screen area hides it and asks at
 * once for the brush exclude area to be updated.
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
    public class LiveRoomShapeOperateItem : UIBase
    {
        /// 图形类型
        [UIName]
        private Controller shapeType;
        
        /// 直线
        [UIName]
        private GButton lineBtn;
        /// 箭头
        [UIName]
        private GButton arrowBtn;
        /// 圆
        [UIName]
        private GButton circleBtn;
        /// 三角
        [UIName]
        private GButton triangleBtn;
        /// 矩形
        [UIName]
        private GButton rectangleBtn;

        // 当前图形类型
        private LiveRoomGraphShapeType m_CurShapeType;
        
        //具体操作菜单区域
        public Rect ScreenArea { get; private set; }

        /// <summary>
        /// Each button passes its own shape to the same handler. The circle button maps to Ellipse.
        /// </summary>
        public override void OnCreate(GComponent component)
        {
            base.OnCreate(component);
            lineBtn.SetClickCallback(() =>
            {
                ShapeBtnClicked(LiveRoomGraphShapeType.Line);
            });
            arrowBtn.SetClickCallback(() =>
            {
                ShapeBtnClicked(LiveRoomGraphShapeType.Arrow);
            });
            circleBtn.SetClickCallback(() =>
            {
                ShapeBtnClicked(LiveRoomGraphShapeType.Ellipse);
            });
            triangleBtn.SetClickCallback(() =>
            {
                ShapeBtnClicked(LiveRoomGraphShapeType.Triangle);
            });
            rectangleBtn.SetClickCallback(() =>
            {
                ShapeBtnClicked(LiveRoomGraphShapeType.Rectangle);
            });
            
            m_CurShapeType = LiveRoomGraphShapeType.Line;
        }


        /// <summary>
        /// The screen area is measured before the refresh, so the outside-touch test uses the
        /// current bounds.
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
            // The stage-wide touch listener is what closes the popup; it is removed in
            // UnregisterEvent.
            base.RegisterEvent();
            Stage.inst.onTouchBegin.Add(TouchBegin);
        }

        // 需要参与的事件
        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            Stage.inst.onTouchBegin.Remove(TouchBegin);
        }

        // UI 传参
        public override void Refresh(params object[] Datas)
        {
            base.Refresh(Datas);
            RefreshView();
        }

        /// <summary>
        /// Calling the click handler applies the stored shape again and sends a tracking event on
        /// each refresh.
        /// </summary>
        public override void RefreshView()
        {
            base.RefreshView();
            ShapeBtnClicked(m_CurShapeType);
        }

        public void UpdateOperateArea()
        {
            ScreenArea = FGUIUtils.LocalArea2Screen(Component);
        }

        /// <summary>
        /// The enum value is used as the controller page index. A value not handled by the switch
        /// still changes the page, but leaves ShapeType unchanged and sends no tracking event.
        /// </summary>
        void ShapeBtnClicked(LiveRoomGraphShapeType shapeType)
        {
            m_CurShapeType = shapeType;
            this.shapeType.selectedIndex = (int) m_CurShapeType;
            
            string btnName = string.Empty;
            switch (shapeType)
            {
                case LiveRoomGraphShapeType.Line:
                    OperateManager.Instance.ShapeType = ShapeType.Line;
                    btnName = "shape_switch_line";
                    break;
                case LiveRoomGraphShapeType.Arrow:
                    // The arrow button selects ShapeType.Dash.
                    OperateManager.Instance.ShapeType = ShapeType.Dash;
                    btnName = "shape_switch_arrow";
                    break;
                case LiveRoomGraphShapeType.Ellipse:
                    OperateManager.Instance.ShapeType = ShapeType.Ellipse; 
                    btnName = "shape_switch_circle";
                    break;
                case LiveRoomGraphShapeType.Triangle:
                    OperateManager.Instance.ShapeType = ShapeType.Triangle; 
                    btnName = "shape_switch_triangle";
                    break;
                case LiveRoomGraphShapeType.Rectangle:
                    OperateManager.Instance.ShapeType = ShapeType.Rectangle; 
                    btnName = "shape_switch_square";
                    break;
            }
            
            if (!string.IsNullOrEmpty(btnName))
            {
                AppProxy mAppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                Dictionary<string, object> properties = mAppProxy.BuildLiveTrackProperties();
                properties["button_name"] = btnName;
                SensorsDataAPI.Track("use_huabi_xs", properties);
            }
        }

        /// <summary>
        /// Runs only while visible, so the exclude-area notification is sent once per close.
        /// </summary>
        private void Hide()
        {
            if (Visible)
            {
                SetVisible(false);
                VeryFacade.Instance.SendNotificationImmediately("EVT_BRUSH_UPDATE_EXCLUDE_AREA");
            }
        }

        /// <summary>
        /// The touch position's y is flipped to a bottom-up origin before it is tested against
        /// ScreenArea. The popup hides only when the point is outside that area and
        /// GeometryUtil.InputIsValid accepts it.
        /// </summary>
        private void TouchBegin(EventContext cxt)
        {
            if (Visible)
            {
                Vector2 position = cxt.inputEvent.position;
                position.y = Screen.height - position.y;
                if (!ScreenArea.Contains(position) && GeometryUtil.InputIsValid(position))
                {
                    Hide();
                }
            }
        }
    }
}
