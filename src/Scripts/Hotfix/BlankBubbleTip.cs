/*
 * Shows one tip bubble, loaded from a UI package and added under the root, next to a target point
 * or rectangle in root coordinates, with an arrow image pointing at the target. Show builds and
 * places the bubble, and UpdatePosition moves a bubble already on stage. Placement picks a side,
 * keeps the bubble a margin away from the root edges, and flips to the opposite side when the
 * chosen side has no room. The arrow's rotation records the side used, so later updates can read
 * it back. When bound to an input box, the bubble closes once the box text changes, and a
 * per-frame Update moves it vertically to follow the box; Dispose ends all of this and fires
 * OnClickClose.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using Dravilix.Morton3D.Player.Config;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 空白气泡提示组件
    /// 用于在指定位置显示带三角形指示器的消息提示
    /// </summary>
    public class BlankBubbleTip
    {
        /// <summary>
        /// 气泡位置枚举
        /// </summary>
        public enum BubblePosition
        {
            /// <summary>
            /// The bubble sits above the target and the arrow sits on the bubble's bottom edge,
            /// rotated 180; each member names the side of the target the bubble is on.
            /// </summary>
            Top,
            Bottom,
            Left,
            Right
        }
        
        /// <summary>
        /// The one live bubble. It is null before the first Show and after Dispose, and Visible,
        /// the updates and Update all check it first.
        /// </summary>
        private GComponent _bubbleInstance;
        
        /// <summary>
        /// Zero, so contentWidth and contentHeight in the placement code equal the bubble's own
        /// size.
        /// </summary>
        private const int BubblePadding = 0; // 内边距
        /// <summary>
        /// Gap between the target and the near edge of the bubble; half of it (integer 5) centres
        /// the arrow on the target.
        /// </summary>
        private const int ArrowSize = 10; // 指示器大小
        /// <summary>
        /// Minimum distance from the root edges, used by both the clamps and the flip tests.
        /// </summary>
        private const int Margin = 20; // 安全边距
        /// <summary>
        /// Text of the bound box taken in SetInputBox; it is never refreshed, so OnInputChanged
        /// always compares against this first value.
        /// </summary>
        private string _inputBoxText;
        /// <summary>
        /// Fired once by Dispose, then cleared. Show also runs Dispose when it replaces an on-stage
        /// bubble, so showing again consumes this callback.
        /// </summary>
        public Action OnClickClose;
        private GTextInput _inputBox;
        /// <summary>
        /// Exposes the bound GTextInput through its base type GTextField; Update and the Handle
        /// methods read it.
        /// </summary>
        public GTextField inputBox => _inputBox;
        
        /// <summary>
        /// 气泡提示框
        /// </summary>
        public bool Visible
        {
            // Reports false when no bubble exists.
            get => _bubbleInstance != null && _bubbleInstance.visible;
            set
            {
                // Setting this before Show or after Dispose does nothing.
                if (_bubbleInstance != null)
                    _bubbleInstance.visible = value;
            }
        }
        
        /// <summary>
        /// 问题反馈数据
        /// </summary>
        public QuestionFeedback feedbackCfg { get; set; } = null;
        /// <summary>
        /// 气泡位置的偏移
        /// </summary>
        private int BubblePositionOffset = 0;
        /// <summary>
        /// Root-space y of the input box at the last Update. The value -1 means "not sampled yet".
        /// Every placement resets it, so Update takes a fresh baseline instead of applying a shift
        /// measured from before the move.
        /// </summary>
        private float _inputRootYOfLastUpdate = -1f;

        /// <summary>
        /// bubblePositionOffset is added to ArrowSize as extra distance between the target and the
        /// bubble, on whichever side is chosen.
        /// </summary>
        public BlankBubbleTip(int bubblePositionOffset)
        {
            // Subscribes right away, but Update does nothing until both a bubble and an input box
            // exist.
            AppModule.onUpdate += Update;
            BubblePositionOffset = bubblePositionOffset;
        }
        
        /// <summary>
        /// 显示气泡提示（使用具体坐标）
        /// </summary>
        /// <param name="tipTxt">提示文本</param>
        /// <param name="targetPosition">目标坐标（Stage坐标）</param>
        /// <param name="position">气泡位置</param>
        /// <param name="rootWidth">根容器宽度（可选，默认使用GRoot宽度）</param>
        /// <param name="rootHeight">根容器高度（可选，默认使用GRoot高度）</param>
        public void Show(string tipTxt, Vector2 targetPosition, BubblePosition position, 
                        float rootWidth = 0, float rootHeight = 0)
        {
            // Replacing an on-stage bubble goes through Dispose, which also unbinds the input box,
            // fires OnClickClose and unsubscribes Update. SetInputBox must therefore be called
            // after Show for text-change closing and position following to work.
            if (_bubbleInstance != null && _bubbleInstance.parent != null)
            {
                Dispose();
            }
            
            _bubbleInstance = UIPackage.CreateObject("Morton", "BlankTip").asCom;
            // Remove-then-add restores the subscription that Dispose may have dropped, without
            // adding a second copy when it is still there.
            AppModule.onUpdate -= Update;
            AppModule.onUpdate += Update;
            
            GRoot root = GRoot.inst;
            if (root == null) return;
            
            // The text is set before placement, because placement reads the bubble's width and
            // height.
            GTextField txtField = _bubbleInstance.GetChildByPath("body.txt").asTextField;
            txtField.text = tipTxt;
            
            // 使用传入的根容器尺寸或默认为GRoot尺寸
            float actualRootWidth = rootWidth != 0 ? rootWidth : root.width;
            float actualRootHeight = rootHeight != 0 ? rootHeight : root.height;
            
            BubblePosition actualPosition;
            // May return a different side than requested. Everything after this uses
            // actualPosition.
            Vector2 adjustedPosition = CalculateBubblePosition(targetPosition, position, _bubbleInstance, actualRootWidth, actualRootHeight, out actualPosition);
            
            _bubbleInstance.SetXY(adjustedPosition.x, adjustedPosition.y);
            // Makes the next Update re-baseline against the box's new root position.
            _inputRootYOfLastUpdate = -1f;
            
            // The arrow is placed after SetXY because SetupArrow subtracts the bubble's final x
            // and y to get arrow coordinates inside the bubble.
            GImage arrow = _bubbleInstance.GetChild("arrow").asImage;
            SetupArrow(arrow, actualPosition, targetPosition, _bubbleInstance);
            
            root.AddChild(_bubbleInstance);
            // The close button runs Hide, which runs Dispose.
            _bubbleInstance.GetChildByPath("body.btnClose").asButton.onClick.Add(Hide);
        }
        
        /// <summary>
        /// 显示气泡提示（使用矩形区域，指示器会智能定位）
        /// </summary>
        /// <param name="tipTxt">提示文本</param>
        /// <param name="targetRect">目标矩形区域（Stage坐标）</param>
        /// <param name="position">气泡期望位置（实际位置可能会调整）</param>
        /// <param name="rootWidth">根容器宽度（可选，默认使用GRoot宽度）</param>
        /// <param name="rootHeight">根容器高度（可选，默认使用GRoot高度）</param>
        public void Show(string tipTxt, Rect targetRect, BubblePosition position, 
                        float rootWidth = 0, float rootHeight = 0)
        {
            if (_bubbleInstance != null && _bubbleInstance.parent != null)
            {
                Dispose();
            }
            
            _bubbleInstance = UIPackage.CreateObject("Morton", "BlankTip").asCom;
            
            GRoot root = GRoot.inst;
            if (root == null) return;
            
            GTextField txtField = _bubbleInstance.GetChildByPath("body.txt").asTextField;
            txtField.text = tipTxt;
            
            // 使用传入的根容器尺寸或默认为GRoot尺寸
            float actualRootWidth = rootWidth != 0 ? rootWidth : root.width;
            float actualRootHeight = rootHeight != 0 ? rootHeight : root.height;
            
            BubblePosition actualPosition;
            // Same single-subscription step as in the point overload.
            AppModule.onUpdate -= Update;
            AppModule.onUpdate += Update;
            // The rectangle overload chooses the target point on the rectangle edge that faces the
            // chosen side, and recomputes that point after a flip.
            Vector2 adjustedPosition = CalculateBubblePosition(targetRect, position, _bubbleInstance, actualRootWidth, actualRootHeight, out actualPosition);
            
            _bubbleInstance.SetXY(adjustedPosition.x, adjustedPosition.y);
            _inputRootYOfLastUpdate = -1f;
            
            // 根据实际位置计算目标中心点
            Vector2 targetPosition = CalculateTargetPositionFromRect(targetRect, actualPosition);
            
            GImage arrow = _bubbleInstance.GetChild("arrow").asImage;
            SetupArrow(arrow, actualPosition, targetPosition, _bubbleInstance);
            
            root.AddChild(_bubbleInstance);
            _bubbleInstance.GetChildByPath("body.btnClose").asButton.onClick.Add(Hide);
        }
        
        /// <summary>
        /// 根据气泡位置计算目标矩形区域的目标点
        /// </summary>
        /// <param name="targetRect">目标矩形</param>
        /// <param name="position">气泡位置</param>
        /// <returns>目标点坐标</returns>
        private static Vector2 CalculateTargetPositionFromRect(Rect targetRect, BubblePosition position)
        {
            // Maps a side to the centre of the rectangle edge facing the bubble. Top uses yMin
            // because y grows downward here.
            switch (position)
            {
                case BubblePosition.Top:
                    return new Vector2(targetRect.center.x, targetRect.yMin);
                case BubblePosition.Bottom:
                    return new Vector2(targetRect.center.x, targetRect.yMax);
                case BubblePosition.Left:
                    return new Vector2(targetRect.xMin, targetRect.center.y);
                case BubblePosition.Right:
                    return new Vector2(targetRect.xMax, targetRect.center.y);
                // Reached only for values outside the four enum members.
                default:
                    return targetRect.center;
            }
        }
        
        /// <summary>
        /// 更新气泡的目标位置
        /// </summary>
        /// <param name="newTargetPosition">新的目标坐标</param>
        /// <param name="rootWidth">根容器宽度（可选，默认使用GRoot宽度）</param>
        /// <param name="rootHeight">根容器高度（可选，默认使用GRoot高度）</param>
        public void UpdatePosition(Vector2 newTargetPosition, float rootWidth = 0, float rootHeight = 0)
        {
            // Works only on a bubble that is currently on stage.
            if (_bubbleInstance == null || _bubbleInstance.parent == null) return;
            
            // The side is read back from the arrow, so a bubble that was flipped earlier keeps the
            // flipped side as its preference. It may still flip again below.
            BubblePosition currentPosition = GetCurrentBubblePosition();
            
            GRoot root = GRoot.inst;
            if (root == null) return;
            
            // 使用传入的根容器尺寸或默认为GRoot尺寸
            float actualRootWidth = rootWidth != 0 ? rootWidth : root.width;
            float actualRootHeight = rootHeight != 0 ? rootHeight : root.height;
            
            BubblePosition actualPosition;
            Vector2 adjustedPosition = CalculateBubblePosition(newTargetPosition, currentPosition, _bubbleInstance, actualRootWidth, actualRootHeight, out actualPosition);
            
            _bubbleInstance.SetXY(adjustedPosition.x, adjustedPosition.y);
            _inputRootYOfLastUpdate = -1f;
            
            // 更新指示器位置
            GImage arrow = _bubbleInstance.GetChild("arrow").asImage;
            // The point overload aims the arrow straight at the given point.
            SetupArrow(arrow, actualPosition, newTargetPosition, _bubbleInstance);
        }
        
        /// <summary>
        /// 更新气泡的目标位置（使用矩形区域）
        /// </summary>
        /// <param name="newTargetRect">新的目标矩形</param>
        /// <param name="rootWidth">根容器宽度（可选，默认使用GRoot宽度）</param>
        /// <param name="rootHeight">根容器高度（可选，默认使用GRoot高度）</param>
        public void UpdatePosition(Rect newTargetRect, float rootWidth = 0, float rootHeight = 0)
        {
            // Same preconditions as the point overload. The side is taken from the arrow before
            // any new placement.
            if (_bubbleInstance == null || _bubbleInstance.parent == null) return;
            
            GRoot root = GRoot.inst;
            if (root == null) return;
            
            // 获取当前气泡位置设置
            BubblePosition currentPosition = GetCurrentBubblePosition();
            
            // 使用传入的根容器尺寸或默认为GRoot尺寸
            float actualRootWidth = rootWidth != 0 ? rootWidth : root.width;
            float actualRootHeight = rootHeight != 0 ? rootHeight : root.height;
            
            BubblePosition actualPosition;
            Vector2 adjustedPosition = CalculateBubblePosition(newTargetRect, currentPosition, _bubbleInstance, actualRootWidth, actualRootHeight, out actualPosition);
            
            _bubbleInstance.SetXY(adjustedPosition.x, adjustedPosition.y);
            _inputRootYOfLastUpdate = -1f;
            
            // 根据实际位置计算目标中心点
            Vector2 targetPosition = CalculateTargetPositionFromRect(newTargetRect, actualPosition);
            
            // 更新指示器位置
            GImage arrow = _bubbleInstance.GetChild("arrow").asImage;
            SetupArrow(arrow, actualPosition, targetPosition, _bubbleInstance);
        }
        
        /// <summary>
        /// 设置指示器位置和方向
        /// </summary>
        /// <param name="arrow">指示器对象</param>
        /// <param name="position">气泡位置</param>
        /// <param name="targetPosition">目标坐标</param>
        /// <param name="bubble">气泡对象</param>
        private void SetupArrow(GImage arrow, BubblePosition position, Vector2 targetPosition, GComponent bubble)
        {
            Vector2 bubblePos = new Vector2(bubble.x, bubble.y);
            Vector2 bubbleSize = new Vector2(bubble.width, bubble.height);
            
            // Coordinates are local to the bubble. For Top with target.x 300 and bubble.x 220, the
            // arrow x is 300-220-5 = 75. After a horizontal clamp the arrow keeps following the
            // target, so it slides along the edge instead of staying centred.
            switch (position)
            {
                case BubblePosition.Top:
                    // 指示器在气泡底部，指向下方（目标点）
                    arrow.SetXY(targetPosition.x - bubble.x - ArrowSize / 2, bubbleSize.y + ArrowSize / 2);
                    // These rotation values are what GetCurrentBubblePosition reads back, so the
                    // two methods must stay in step.
                    arrow.rotation = 180;
                    break;
                    
                case BubblePosition.Bottom:
                    // 指示器在气泡顶部，指向上方（目标点）
                    arrow.SetXY(targetPosition.x - bubble.x - ArrowSize / 2, -ArrowSize / 2);
                    arrow.rotation = 0;
                    break;
                    
                case BubblePosition.Left:
                    // 指示器在气泡右侧，指向左方（目标点）
                    arrow.SetXY(bubbleSize.x + ArrowSize / 2, targetPosition.y - bubble.y - ArrowSize / 2);
                    arrow.rotation = 90;
                    break;
                    
                case BubblePosition.Right:
                    // 指示器在气泡左侧，指向右方（目标点）
                    arrow.SetXY(-ArrowSize / 2, targetPosition.y - bubble.y - ArrowSize / 2);
                    arrow.rotation = -90;
                    break;
            }
        }
        
        /// <summary>
        /// 获取当前气泡位置设置
        /// </summary>
        private BubblePosition GetCurrentBubblePosition()
        {
            // With no bubble, or with a rotation that matches none of the four values within 1
            // degree, the result is Top.
            if (_bubbleInstance == null) return BubblePosition.Top;
            
            GImage arrow = _bubbleInstance.GetChild("arrow").asImage;
            float rotation = arrow.rotation;
            
            // The 1-degree tolerance absorbs small float differences in the stored rotation.
            if (Mathf.Abs(rotation - 180) < 1) return BubblePosition.Top;
            if (Mathf.Abs(rotation - 0) < 1) return BubblePosition.Bottom;
            if (Mathf.Abs(rotation - 90) < 1) return BubblePosition.Left;
            if (Mathf.Abs(rotation - (-90)) < 1) return BubblePosition.Right;
            
            return BubblePosition.Top;
        }
        
        /// <summary>
        /// 计算最终的气泡位置
        /// </summary>
        /// <param name="targetPosition">目标坐标</param>
        /// <param name="position">期望位置</param>
        /// <param name="content">气泡内容</param>
        /// <param name="rootWidth">根容器宽度</param>
        /// <param name="rootHeight">根容器高度</param>
        /// <param name="actualPosition">实际使用的气泡位置（可能会因边界限制而改变）</param>
        private Vector2 CalculateBubblePosition(Vector2 targetPosition, BubblePosition position, GComponent content, 
                                              float rootWidth, float rootHeight, out BubblePosition actualPosition)
        {
            // The side changes only in a flip branch below.
            actualPosition = position;
            float contentWidth = content.width + BubblePadding * 2;
            float contentHeight = content.height + BubblePadding * 2;
            
            Vector2 result = Vector2.zero;
            
            // Example, Top: target (400,300), bubble 200x80, offset 0. Then x = 400-100 = 300 and
            // y = 300-80-10 = 210.
            switch (position)
            {
                case BubblePosition.Top:
                    // 气泡在目标上方
                    result.x = targetPosition.x - contentWidth / 2;
                    result.y = targetPosition.y - contentHeight - ArrowSize - BubblePositionOffset;
                    
                    // 水平边界限制
                    if (result.x < Margin) result.x = Margin;
                    if (result.x + contentWidth > rootWidth - Margin) 
                        result.x = rootWidth - Margin - contentWidth;
                    
                    // 垂直边界限制 - 如果顶部空间不够，切换到下方
                    if (result.y < Margin)
                    {
                        result.y = targetPosition.y + ArrowSize + BubblePositionOffset;
                        actualPosition = BubblePosition.Bottom;
                    }
                    break;
                    
                case BubblePosition.Bottom:
                    // 气泡在目标下方
                    result.x = targetPosition.x - contentWidth / 2;
                    result.y = targetPosition.y + ArrowSize + BubblePositionOffset;
                    
                    // 水平边界限制
                    if (result.x < Margin) result.x = Margin;
                    if (result.x + contentWidth > rootWidth - Margin)
                        result.x = rootWidth - Margin - contentWidth;
                    
                    // 垂直边界限制 - 如果底部空间不够，切换到上方
                    if (result.y + contentHeight > rootHeight - Margin)
                    {
                        result.y = targetPosition.y - contentHeight - ArrowSize - BubblePositionOffset;
                        actualPosition = BubblePosition.Top;
                    }
                    break;
                    
                case BubblePosition.Left:
                    // 气泡在目标左侧
                    result.x = targetPosition.x - contentWidth - ArrowSize - BubblePositionOffset;
                    result.y = targetPosition.y - contentHeight / 2;
                    
                    // 水平边界限制 - 如果左侧空间不够，切换到右侧
                    if (result.x < Margin)
                    {
                        result.x = targetPosition.x + ArrowSize + BubblePositionOffset;
                        actualPosition = BubblePosition.Right;
                    }
                    
                    // 垂直边界限制
                    if (result.y < Margin) result.y = Margin;
                    if (result.y + contentHeight > rootHeight - Margin)
                        result.y = rootHeight - Margin - contentHeight;
                    break;
                    
                case BubblePosition.Right:
                    // 气泡在目标右侧
                    result.x = targetPosition.x + ArrowSize + BubblePositionOffset;
                    result.y = targetPosition.y - contentHeight / 2;
                    
                    // 水平边界限制 - 如果右侧空间不够，切换到左侧
                    if (result.x + contentWidth > rootWidth - Margin)
                    {
                        result.x = targetPosition.x - contentWidth - ArrowSize - BubblePositionOffset;
                        actualPosition = BubblePosition.Left;
                    }
                    
                    // 垂直边界限制
                    if (result.y < Margin) result.y = Margin;
                    if (result.y + contentHeight > rootHeight - Margin)
                        result.y = rootHeight - Margin - contentHeight;
                    break;
            }
            
            return result;
        }
        
        /// <summary>
        /// 计算最终的气泡位置（使用矩形区域）
        /// </summary>
        /// <param name="targetRect">目标矩形</param>
        /// <param name="position">期望位置</param>
        /// <param name="content">气泡内容</param>
        /// <param name="rootWidth">根容器宽度</param>
        /// <param name="rootHeight">根容器高度</param>
        /// <param name="actualPosition">实际使用的气泡位置（可能会因边界限制而改变）</param>
        private Vector2 CalculateBubblePosition(Rect targetRect, BubblePosition position, GComponent content, 
                                              float rootWidth, float rootHeight, out BubblePosition actualPosition)
        {
            // Same rules as the point overload, except that the target point depends on the side.
            // Each flip branch therefore recomputes the point from the opposite rectangle edge and
            // redoes the cross-axis clamp.
            actualPosition = position;
            float contentWidth = content.width + BubblePadding * 2;
            float contentHeight = content.height + BubblePadding * 2;
            
            // 根据期望位置计算目标点
            Vector2 targetPosition = CalculateTargetPositionFromRect(targetRect, position);
            
            Vector2 result = Vector2.zero;
            
            switch (position)
            {
                case BubblePosition.Top:
                    // 气泡在目标上方
                    result.x = targetPosition.x - contentWidth / 2;
                    result.y = targetPosition.y - contentHeight - ArrowSize - BubblePositionOffset;
                    
                    // 水平边界限制
                    if (result.x < Margin) result.x = Margin;
                    if (result.x + contentWidth > rootWidth - Margin) 
                        result.x = rootWidth - Margin - contentWidth;
                    
                    // 垂直边界限制 - 如果顶部空间不够，切换到下方
                    if (result.y < Margin)
                    {
                        // Example: rect (100,30,80,40) and bubble 200x80. Top gives y = 30-90 =
                        // -60, so the bubble flips. The new target is (140,70), giving y = 80 and
                        // x = 40.
                        actualPosition = BubblePosition.Bottom;
                        // 重新计算目标点（底部）
                        Vector2 newTargetPosition = CalculateTargetPositionFromRect(targetRect, actualPosition);
                        result.x = newTargetPosition.x - contentWidth / 2;
                        result.y = newTargetPosition.y + ArrowSize + BubblePositionOffset;
                        
                        // 再次进行水平边界限制
                        if (result.x < Margin) result.x = Margin;
                        if (result.x + contentWidth > rootWidth - Margin) 
                            result.x = rootWidth - Margin - contentWidth;
                    }
                    break;
                    
                case BubblePosition.Bottom:
                    // 气泡在目标下方
                    result.x = targetPosition.x - contentWidth / 2;
                    result.y = targetPosition.y + ArrowSize + BubblePositionOffset;
                    
                    // 水平边界限制
                    if (result.x < Margin) result.x = Margin;
                    if (result.x + contentWidth > rootWidth - Margin)
                        result.x = rootWidth - Margin - contentWidth;
                    
                    // 垂直边界限制 - 如果底部空间不够，切换到上方
                    if (result.y + contentHeight > rootHeight - Margin)
                    {
                        actualPosition = BubblePosition.Top;
                        // 重新计算目标点（顶部）
                        Vector2 newTargetPosition = CalculateTargetPositionFromRect(targetRect, actualPosition);
                        result.x = newTargetPosition.x - contentWidth / 2;
                        result.y = newTargetPosition.y - contentHeight - ArrowSize - BubblePositionOffset;
                        
                        // 再次进行水平边界限制
                        if (result.x < Margin) result.x = Margin;
                        if (result.x + contentWidth > rootWidth - Margin)
                            result.x = rootWidth - Margin - contentWidth;
                    }
                    break;
                    
                case BubblePosition.Left:
                    // 气泡在目标左侧
                    result.x = targetPosition.x - contentWidth - ArrowSize - BubblePositionOffset;
                    result.y = targetPosition.y - contentHeight / 2;
                    
                    // 水平边界限制 - 如果左侧空间不够，切换到右侧
                    if (result.x < Margin)
                    {
                        actualPosition = BubblePosition.Right;
                        // 重新计算目标点（右侧）
                        Vector2 newTargetPosition = CalculateTargetPositionFromRect(targetRect, actualPosition);
                        result.x = newTargetPosition.x + ArrowSize + BubblePositionOffset;
                        result.y = newTargetPosition.y - contentHeight / 2;
                        
                        // 再次进行垂直边界限制
                        if (result.y < Margin) result.y = Margin;
                        if (result.y + contentHeight > rootHeight - Margin)
                            result.y = rootHeight - Margin - contentHeight;
                    }
                    
                    // 垂直边界限制
                    if (result.y < Margin) result.y = Margin;
                    if (result.y + contentHeight > rootHeight - Margin)
                        result.y = rootHeight - Margin - contentHeight;
                    break;
                    
                case BubblePosition.Right:
                    // 气泡在目标右侧
                    result.x = targetPosition.x + ArrowSize + BubblePositionOffset;
                    result.y = targetPosition.y - contentHeight / 2;
                    
                    // 水平边界限制 - 如果右侧空间不够，切换到左侧
                    if (result.x + contentWidth > rootWidth - Margin)
                    {
                        actualPosition = BubblePosition.Left;
                        // 重新计算目标点（左侧）
                        Vector2 newTargetPosition = CalculateTargetPositionFromRect(targetRect, actualPosition);
                        result.x = newTargetPosition.x - contentWidth - ArrowSize - BubblePositionOffset;
                        result.y = newTargetPosition.y - contentHeight / 2;
                        
                        // 再次进行垂直边界限制
                        if (result.y < Margin) result.y = Margin;
                        if (result.y + contentHeight > rootHeight - Margin)
                            result.y = rootHeight - Margin - contentHeight;
                    }
                    
                    // 垂直边界限制
                    if (result.y < Margin) result.y = Margin;
                    if (result.y + contentHeight > rootHeight - Margin)
                        result.y = rootHeight - Margin - contentHeight;
                    break;
            }
            
            return result;
        }
        
        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // The bubble is detached and disposed only when it has a parent.
            if (_bubbleInstance != null && _bubbleInstance.parent != null)
            {
                _bubbleInstance.parent.RemoveChild(_bubbleInstance);
                _bubbleInstance.Dispose();
                _bubbleInstance = null;
            }
            
            // Unbinding stops later edits to the old box from calling Hide.
            _inputBox?.onChanged?.Remove(OnInputChanged);
            _inputBox = null;
            // The callback is copied and cleared before it is invoked, so a callback that calls
            // Dispose or Show again cannot fire it a second time.
            var clickClose = OnClickClose;
            OnClickClose = null;
            clickClose?.Invoke();
            // This also drops the constructor's subscription. The next Show adds it back.
            AppModule.onUpdate -= Update;
        }

        /// <summary>
        /// Binds the box that the bubble follows and that closes it on edit. Passing null only
        /// clears the reference.
        /// </summary>
        public void SetInputBox(GTextInput input)
        {
            _inputBox = input;
            if (input != null)
            {
                input.onChanged.Add(OnInputChanged);
                _inputBoxText = input.text;
            }
        }

        private void OnInputChanged()
        {
            // Closes as soon as the text differs from the baseline. A change event that leaves the
            // text equal keeps the bubble open.
            if (_inputBoxText == _inputBox.text)
            {
            }
            else
            {
                Hide();
            }
        }
        
        /// <summary>
        /// Every close path, including the close button, ends in Dispose.
        /// </summary>
        private void Hide()
        {
            Dispose();
        }

        /// <summary>
        /// 处理通过了UI的bringToView接口调整的UI的时间，需要同步调整BlankTip
        /// </summary>
        /// <param name="args"></param>
        public void HandleBringInputBoxToView(Dictionary<string, object> args)
        {
            // Both keys are required. "rootHeight" must hold a boxed float, because unboxing any
            // other numeric type throws InvalidCastException.
            if (args == null || !args.ContainsKey("inputBox") || !args.ContainsKey("rootHeight"))
                return;
            var targetInputBox = args["inputBox"] as GTextInput;
            var rootheight = (float) args["rootHeight"];
            // Acts only when the event names the box bound here, compared by reference.
            if (targetInputBox != null && inputBox == targetInputBox)
            {
                var targetInputBoxParent = targetInputBox.parent;
                // The target is the box's parent container, first in the grandparent's coordinates
                // and then transformed to root space. The height from args replaces GRoot's height
                // in the clamps and flip tests.
                var localRect = new Rect(targetInputBoxParent.x, targetInputBoxParent.y,
                    targetInputBoxParent.width, targetInputBoxParent.height);
                var targetRect = targetInputBoxParent.parent.TransformRect(localRect, GRoot.inst);
                UpdatePosition(targetRect, GRoot.inst.width, rootheight);
            }
        }

        /// <summary>
        /// 处理自定义键盘被关闭的情况的函数
        /// </summary>
        public void HandleDiyKeyboardClosed()
        {
            if (inputBox != null)
            {
                var targetInputBoxParent = inputBox.parent;
                var localRect = new Rect(targetInputBoxParent.x, targetInputBoxParent.y,
                    targetInputBoxParent.width, targetInputBoxParent.height);
                var targetRect = targetInputBoxParent.parent.TransformRect(localRect, GRoot.inst);
                // Places the bubble again against the full GRoot height, undoing the reduced
                // height passed by HandleBringInputBoxToView.
                UpdatePosition(targetRect, GRoot.inst.width, GRoot.inst.height);
            }
        }

        /// <summary>
        /// Only y is followed. The root-space y of the box's top-left corner is compared with the
        /// baseline each frame.
        /// </summary>
        public void Update()
        {
            // 伪输入框的位置发生变化
            if (inputBox != null && _bubbleInstance != null)
            {
                var parent = inputBox.parent;
                var newPos = parent.LocalToRoot(new Vector2(inputBox.x, inputBox.y), GRoot.inst);
                // The first frame after a placement records the baseline without moving the
                // bubble.
                if (_inputRootYOfLastUpdate == -1)
                {
                    _inputRootYOfLastUpdate = newPos.y;
                }
                // 输入框在屏幕上的绝对坐标产生了变化，需要更新气泡的位置
                if (Mathf.Abs(newPos.y - _inputRootYOfLastUpdate) > 1)
                {
                    _bubbleInstance.SetXY(_bubbleInstance.x, 
                        _bubbleInstance.y + (newPos.y - _inputRootYOfLastUpdate));
                    _inputRootYOfLastUpdate = newPos.y;
                }
            }
        }
    }
}
