/*
 * Wraps a pooled FairyGUI component that draws a highlight around a target object, with a
 * background that reaches past the root by a gap and four arrow pieces, one of which is chosen to
 * fit inside a constraint rectangle. FromPool fetches a component from the pool, reuses the PBMark
 * stored in its data field or creates one, and resets the gap, background placement and
 * constraint. One of the Mark methods then attaches and sizes the root and picks an arrow, Show
 * plays the show transition, and Hide or HideImmediately detach the root and return it to the
 * pool. The arrow choice reads _fullScreen, which only FromPool assigns, so instances are expected
 * to come from FromPool.
 */
using FairyGUI;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class PBMark
    {
        public enum Style
        {
            Green,
            Blue
        }

        public enum ArrowPos
        {
            Left,
            Right,
            Top,
            Bottom
        }

        /// <summary>
        /// Coordinate space in which the arrow rectangles and the constraint are compared; assigned
        /// only by FromPool.
        /// </summary>
        private GComponent _fullScreen;

        private GComponent _root;
        private Controller _styleCtrl;
        private Controller _arrowCtrl;
        private Transition _showTransition;
        private Transition _hideTransition;
        private GObjectPool _pool;
        /// <summary>
        /// Arrow pieces looked up by child name; each is null when the package item lacks that
        /// child.
        /// </summary>
        private GComponent _rightBg;
        private GComponent  _leftBg;
        private GComponent  _topBg;
        private GComponent  _bottomBg;
        private GObject _bg;
        private GObject _target;
        /// <summary>
        /// Area the chosen arrow must stay within, in _fullScreen's local space once SetConstraint
        /// has run; FromPool resets it to the GRoot size at the origin without converting it.
        /// </summary>
        private Rect _constraint;
        /// <summary>
        /// Gap taken from the package layout as the bg child's offset negated, e.g. bg at (-8, -6)
        /// gives (8, 6).
        /// </summary>
        private Vector2 _originGap;
        private Vector2 _originPivot;


        public GObject  target
        { 
            get { return _target; } 
        }

        public GObject bg
        {
            get 
            { 
                return _bg; 
            } 
        }

        public GComponent root
        {
            get { return _root; }
        }

        /// <summary>
        /// Gap currently applied to bg; reset to _originGap by FromPool and updated by SetGap.
        /// </summary>
        public Vector2  Gap
        { 
            get; 
            private set; 
        }

        public ArrowPos ArrPos
        {
            get; 
            private set; 
        }

        public GComponent  LeftArrow
        { 
            get { return _leftBg; } 
        }

        public GComponent RightArrow
        { 
            get { return _rightBg; }
        }

        public GComponent TopArrow
        { 
            get { return _topBg; }
        }

        public GComponent BottomArrow
        { 
            get { return _bottomBg; }
        }

        public PBMark(GObjectPool pool, GComponent component)
        {
            _root = component;
            _root.touchable = false;
            _pool = pool;
            _styleCtrl = _root.GetController("style");
            _arrowCtrl = _root.GetController("arrow");
            _showTransition = _root.GetTransition("show");
            _hideTransition = _root.GetTransition("hide");
            _rightBg = _root.GetChild("rightBg") != null?(_root.GetChild("rightBg").asCom):null;
            _leftBg = _root.GetChild("leftBg") != null ?(_root.GetChild("leftBg").asCom):null;
            _topBg = _root.GetChild("topBg") != null ?(_root.GetChild("topBg").asCom):null;
            _bottomBg = _root.GetChild("bottomBg") != null ?(_root.GetChild("bottomBg").asCom):null;
            _bg = _root.GetChild("bg");
            // Read while bg still holds its layout position, so these capture the package's own
            // offset and pivot; FromPool restores from them on every reuse.
            _originGap = -bg.xy;
            _originPivot = bg.pivot;
            Gap = _originGap;
            SetStyle(Style.Green);
        }

        public static PBMark FromPool(GObjectPool pool, GComponent fullScreen)
        {
            return FromPool(pool, UIPackage.GetItemURL("Morton", "PBMark"), fullScreen);
        }

        public static PBMark FromLabelPool(GObjectPool pool, GComponent fullScreen)
        { 
            return FromPool(pool, UIPackage.GetItemURL("Morton", "PBMarkText"), fullScreen);
        }
    
        public static PBMark FromPool(GObjectPool pool, string url, GComponent fullScreen)
        {
            GComponent gComponent = pool.GetObject(url).asCom;
            PBMark obj = null;
            // A fresh component has no data, so its PBMark is built once and cached there; later
            // fetches of the same pooled component reuse it.
            if (gComponent.data == null)
            {
                obj = new PBMark(pool, gComponent);
                gComponent.data = obj;
            }
            else
            {
                obj = gComponent.data as PBMark;
            }
        
            // A reused mark may carry the previous caller's screen, constraint, gap and bg pivot
            // (SetGap and PlayResizeAnimation change bg), so all of them are reset here.
            obj._fullScreen = fullScreen;
            obj._constraint = new Rect(Vector2.zero, GRoot.inst.size);
            obj.bg.xy = - obj._originGap;
            obj.bg.pivot = obj._originPivot;
            obj.Gap = obj._originGap;
            return obj;
        }

        /// <summary>
        /// Shrinks rect from the left and top by the bg overhang when that overhang would push it
        /// below zero. Example: bg.x = -8, rect.x = 3, width 100: 3 - 8 &lt; 0, so x becomes 11 and
        /// dx = 8, giving x 11 and width 92. With no overhang, or no underflow, rect comes back
        /// unchanged.
        /// </summary>
        public Rect AdjustMin(Rect rect)
        {
            if (_bg.x < 0)
            {
                var x = rect.x;
                if (rect.x + _bg.x < 0)
                {
                    x = rect.x - _bg.x;
                }

                var dx = x - rect.x;
                rect.x += dx;
                rect.width -= dx;
            }

            if (_bg.y < 0)
            {
                var y = rect.y;
                if (rect.y + _bg.y < 0)
                {
                    y = rect.y - _bg.y;
                }

                var dy = y - rect.y;
                rect.y += dy;
                rect.height -= dy;
            }

            return rect;
        }

        /// <summary>
        /// Negative components fall back to the layout gap. Example: root 100x40, gap (8, 6), left
        /// true, right false: bg goes to (-8, -6) with size (108, 52). With left false, bg starts
        /// at the root's left edge but still extends up by gap.y.
        /// </summary>
        public void SetGap(Vector2 gap, bool left = true, bool right = true)
        {
            gap.x = gap.x >= 0 ? gap.x : _originGap.x;
            gap.y = gap.y >= 0 ? gap.y : _originGap.y;
            _bg.xy = left ? -gap : new Vector2(0, -gap.y);
            _bg.size = _root.size + new Vector2((left ? gap.x : 0) + (right ? gap.x : 0), gap.y * 2);
            Gap = gap;
        }

        /// <summary>
        /// Places the mark over a region of a text field without relations or an arrow update; xy
        /// is in the coordinate space of the text field's display parent.
        /// </summary>
        public void MarkText(GTextField textField, Vector2 xy, Vector2 size, bool left, bool right)
        {
            _target = textField;
            _root.width = size.x;
            _root.height = size.y;
            _root.xy = xy;
            // Gives the show transition the full bg extent: the current Gap on each enabled side
            // for width, and twice Gap.y added to the height.
            _showTransition.SetValue("maxWidth", size.x + (left ? Gap.x : 0) + (right ? Gap.x : 0), size.y + Gap.y * 2);
            // Index 0 puts the mark behind the text.
            textField.displayObject.parent.AddChildAt(_root.displayObject, 0);
        }

        public void Mark(GObject target)
        {
            _target = target;
            // A target with no GObject parent is handled only when it sits inside a RichTextField;
            // otherwise nothing is attached, though the arrow is still updated.
            if (target.parent == null)
            {
                if (target.displayObject.parent is RichTextField)
                {
                    // Anchor in richtext
                    _root.relations.ClearAll();
                    _root.size = new Vector2(target.width, target.height);
                    // A component target hosts the mark as its own child at its origin; any other
                    // object gets the mark beside it in the rich text's display list at its
                    // position.
                    if (target is GComponent)
                    {
                        _root.xy = Vector2.zero;
                        target.asCom.AddChild(_root);
                    }
                    else
                    {
                        _root.xy = target.position;
                        target.displayObject.parent.AddChild(_root.displayObject);
                    }
                }
            }
            else
            {
                // Anchor in container
                _root.relations.ClearAll();
                _root.xy = target.xy;
                _root.size = target.size;
                // With pivotAsAnchor the target's xy is its pivot point, so this offset converts
                // it back to the top-left corner the root uses. Example: width 100, pivotX 0.5, x
                // 200 gives root x 150.
                if (target.pivotAsAnchor)
                {
                    _root.x -= target.width * target.pivotX;
                    _root.y -= target.height * target.pivotY;
                }

                target.parent.AddChild(_root);

                // These relations keep the root matching the target's size and centred on it when
                // the target later changes.
                _root.AddRelation(target, RelationType.Size);
                _root.AddRelation(target, RelationType.Middle_Middle);
                _root.AddRelation(target, RelationType.Center_Center);
            }

            UpdateArrow();
        }

        /// <summary>
        /// Places the mark at xy and size inside parent and keeps it centred on anchor, or on
        /// parent when anchor is null; unlike Mark(GObject), it does not follow the anchor's size.
        /// </summary>
        public void Mark(GComponent parent, Vector2 xy, Vector2 size, GObject anchor = null)
        {
            _target = parent;
            _root.relations.ClearAll();
            _root.xy = xy;
            _root.size = size;

            parent.AddChild(_root);
            anchor = anchor != null ? anchor : parent;
            _root.AddRelation(anchor, RelationType.Middle_Middle);
            _root.AddRelation(anchor, RelationType.Center_Center);
            UpdateArrow();
        }

        /// <summary>
        /// Stops a running hide first so a mark that is being hidden can be shown again.
        /// </summary>
        public void Show(bool resizeAnimation = false)
        {
            if (_hideTransition.playing)
            {
                _hideTransition.Stop();
            }
            _showTransition.Play();
        }

        /// <summary>
        /// Collapses bg along the arrow's axis and tweens it back to its current size over 0.25
        /// seconds; nothing happens without bg. The pivot goes on the right edge for Right, the
        /// bottom edge for Bottom and the top-left otherwise, and it stays changed until FromPool
        /// restores it.
        /// </summary>
        public void PlayResizeAnimation()
        {
            if (_bg != null)
            {
                var originSize = _bg.size;
                switch (ArrPos)
                {
                    case ArrowPos.Left:
                    case ArrowPos.Right:
                        _bg.pivot = ArrPos == ArrowPos.Right ? 
                            new Vector2(1, 0)
                            :
                            Vector2.zero;
                        _bg.size = new Vector2(0, originSize.y);
                        _bg.TweenResize(originSize, 0.25f);
                        break;
                    
                    case ArrowPos.Top:
                    case ArrowPos.Bottom:
                        _bg.pivot = ArrPos == ArrowPos.Top ? 
                            new Vector2(0, 0)
                            :
                            new Vector2(0, 1);
                        _bg.size = new Vector2(originSize.x, 0);
                        _bg.TweenResize(originSize, 0.25f);
                        break;
                }
            }
        }

        /// <summary>
        /// The callback runs after the hide transition, while the root is still attached. Then the
        /// root is detached both as a GObject and as a display object, because MarkText and
        /// rich-text marks are attached only at display level, and it is returned to the pool.
        /// </summary>
        public void Hide(System.Action<PBMark> completed)
        {
            if (_showTransition.playing)
            {
                _showTransition.Stop();
            }
            _hideTransition.Play(() =>
            {
                completed?.Invoke(this);
                _root.RemoveFromParent();
                _root.displayObject.RemoveFromParent();
                _pool?.ReturnObject(_root);
                _target = null;
            });
        }

        /// <summary>
        /// Same cleanup as Hide's completion, without a transition or a callback.
        /// </summary>
        public void HideImmediately()
        {
            _showTransition.Stop();
            _hideTransition.Stop();
            _root.RemoveFromParent();
            _root.displayObject.RemoveFromParent();
            _pool?.ReturnObject(_root);
            _target = null;
        }

        /// <summary>
        /// Applies one style page to the root and to each arrow piece's own style controller,
        /// skipping absent pieces.
        /// </summary>
        public void SetStyle(Style style)
        {
            _styleCtrl.SetSelectedPage(style == Style.Blue ? "blue" : "green");
            _leftBg?.GetController("style").SetSelectedPage(style == Style.Blue ? "blue" : "green");
            _rightBg?.GetController("style").SetSelectedPage(style == Style.Blue ? "blue" : "green");
            _topBg?.GetController("style").SetSelectedPage(style == Style.Blue ? "blue" : "green");
            _bottomBg?.GetController("style").SetSelectedPage(style == Style.Blue ? "blue" : "green");
        }

        public void SetArrowPos(ArrowPos arrowPos)
        {
            ArrPos = arrowPos;
            switch (arrowPos)
            {
                case ArrowPos.Left:
                    _arrowCtrl.SetSelectedPage("left");
                    break;
                
                case ArrowPos.Top:
                    _arrowCtrl.SetSelectedPage("top");
                    break;
                
                case ArrowPos.Bottom:
                    _arrowCtrl.SetSelectedPage("bottom");
                    break;
                
                // Right is the fallback for any value not listed above.
                default:
                    _arrowCtrl.SetSelectedPage("right");
                    break;
            }
        }

        public void SetConstraint(Rect constraint)
        {
            // constraint is given in global coordinates and is converted into _fullScreen's space
            // before the arrow is chosen again.
            _constraint = _fullScreen.GlobalToLocal(constraint);
            UpdateArrow();
        }

        /// <summary>
        /// Tries the sides in the order right, left, top, bottom, and takes the first whose piece,
        /// measured in _fullScreen space, does not pass the constraint. Example: with xMax 1920, a
        /// right piece at x 1850 with width 100 ends at 1950, so left is tried next.
        /// </summary>
        private void UpdateArrow()
        {
            // Without a right piece the arrow is left as it is; when the right piece exists, the
            // left and top pieces are read without null checks.
            if (_rightBg == null)
            {
                return;
            }

            var rightRect = _rightBg.LocalToGlobal(new Rect(Vector2.zero, _rightBg.size));
            rightRect = _fullScreen.GlobalToLocal(rightRect);
            if (rightRect.x > _constraint.xMax || rightRect.x + rightRect.width > _constraint.xMax)
            {
                var leftRect = _leftBg.LocalToGlobal(new Rect(Vector2.zero, _leftBg.size));
                leftRect = _fullScreen.GlobalToLocal(leftRect);
                // The left piece fails when it starts or ends left of xMin, and top fails when it
                // is above yMin, leaving bottom as the last choice.
                if (leftRect.x < _constraint.xMin || leftRect.x + leftRect.width < _constraint.xMin)
                {
                    var topRect = _topBg.LocalToGlobal(new Rect(Vector2.zero, _topBg.size));
                    topRect = _fullScreen.GlobalToLocal(topRect);
                    if (topRect.y < _constraint.yMin || topRect.y + topRect.height < _constraint.yMin)
                    {
                        SetArrowPos(ArrowPos.Bottom);
                    }
                    else
                    {
                        SetArrowPos(ArrowPos.Top);
                    }
                }
                else
                {
                    SetArrowPos(ArrowPos.Left);
                }
            }
            else
            {
                SetArrowPos(ArrowPos.Right);
            }
        }
    }
}
