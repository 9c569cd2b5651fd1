/*
 * Base view for a find-the-error question, built inside a parent component. The constructor adds a
 * zero-size "sizer" graph and a "scaler" component to the parent. The scaler holds a "root" that
 * takes clicks and roll events, and root holds a full-size "roller" rect and the ErrorDetector
 * pointer driven by QuestionErrorDetector. Zooming changes the scaler's scale and resizes the
 * sizer to the scaled size. A click makes the detector run DoDetect, reports the count, ids and
 * indices through OnResult, and fires OnComplete whenever all hot areas are then Found or
 * Corrected.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class QuestionFindError
    {
        public const string TAG = "[QuestionFindError]";

        /// <summary>
        /// The pointer follows the mouse on roll-over only on non-mobile platforms.
        /// </summary>
        public readonly static bool EnableRollOverPointer = !UnityEngine.Application.isMobilePlatform;


        /// <summary>
        /// Builds a new array on every read.
        /// </summary>
        public QuestionHotArea[] hotAreas {get => _areas.ToArray();}

        public class InitConfig
        {
            public InitConfig()
            {

            }
        }

        public Action<int, List<string>, List<int>> OnResult;
        public Action OnComplete;

        protected GComponent _parent;
        protected GComponent _scaler;
        protected GComponent _root;
        protected GGraph _sizer;
        protected QuestionErrorDetector _errorDetector;
        protected GComponent _guideHand;

        protected List<QuestionHotArea> _areas = new List<QuestionHotArea>();
        
        protected QuestionHotArea _currentGuideTarget;
        public QuestionFindError(GComponent parent)
        {
            _parent = parent;

            _sizer = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
            _sizer.name = "sizer";
            _sizer.SetSize(0, 0);
            parent.AddChild(_sizer);

            _scaler = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            _scaler.name = "scaler";
            parent.AddChild(_scaler);
            // The scaler takes the parent's size at construction. SetSize can change it later.
            _scaler.size = parent.size; // Set the size to target size
            _root = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            _root.name = "root";
            // Uses the cursor named "transparent" when roll-over pointing is enabled, and the
            // default cursor otherwise.
            _root.cursor = EnableRollOverPointer ? "transparent" : default;
            _root.onRollOver.Add(OnRollOver);
            _root.onRollOut.Add(OnRollOut);

            _root.onClick.Add(OnClickQuestion);

            var roller = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
            roller.name = "roller";
            // Drawn with a line width of 0 and a clear fill. The Size relation keeps it the same
            // size as root.
            roller.DrawRect(_root.width, _root.height, 0, Color.red, Color.clear);
            roller.AddRelation(_root, RelationType.Size);
            _root.AddChild(roller);
            
            var pointer = UIPackage.CreateObject("FindError", "ErrorDetector").asCom;
            pointer.pivot = new Vector2(.5f, .5f);
            pointer.pivotAsAnchor = true;
            _root.AddChild(pointer);
            // The detector receives the scaler's width as it is at construction time.
            _errorDetector = new QuestionErrorDetector(pointer, _scaler.width);
            _scaler.AddChild(_root);
            // Root follows the scaler's size from now on.
            _root.AddRelation(_scaler, RelationType.Size);
            _root.size = _scaler.size;

        }

        public virtual void Init(InitConfig initConfig)
        {
            _errorDetector.Init();

            if (_parent.scrollPane != null)
            {
                _parent.scrollPane.onScroll.Add(HandleParentScroll);
            }
        }

        public virtual void UnInit()
        {
            if (_parent.scrollPane != null)
            {
                _parent.scrollPane.onScroll.Remove(HandleParentScroll);
            }

            _errorDetector.UnInit();

            if(_guideHand != null)
            {
                _guideHand.Dispose();
                _guideHand = null;
            }
            _currentGuideTarget = null;
        }

        public virtual void ZoomIn()
        {
            var scale_x = _scaler.scale.x;
            scale_x += .1f;
            // Steps of 0.1 are clamped to the range 0.5 to 1.5, and the x scale is applied to both
            // axes. For example, 1.45 plus 0.1 gives 1.55, which is clamped to 1.5.
            scale_x = Mathf.Clamp(scale_x, .5f, 1.5f);
            _scaler.scale = Vector2.one * scale_x;
            UpdateLayout();
        }

        public virtual void ZoomOut()
        {
            var scale_x = _scaler.scale.x;
            scale_x -= .1f;
            scale_x = Mathf.Clamp(scale_x, .5f, 1.5f);
            _scaler.scale = Vector2.one * scale_x;
            UpdateLayout();
        }

        public virtual void ZoomReset()
        {
            _scaler.scale = Vector2.one;
            UpdateLayout();
        }

        protected virtual void UpdateLayout()
        {
            if (_sizer != null)
            {
                // The sizer matches the scaled size. For example, an 800x600 scaler at scale 1.2
                // gives 960x720.
                _sizer.width = _scaler.width * _scaler.scale.x;
                _sizer.height = _scaler.height * _scaler.scale.y;
            }
        }

        public virtual void ShowRemainingErrors()
        {
            foreach (var e in _areas)
            {
                // Only areas still in the None state are marked as remaining. Found and Corrected
                // areas are left unchanged.
                if (e.state == QuestionHotArea.State.None)
                {
                    e.SetRemaining();
                }
            }
        }

        public virtual void FocusToFirstUnfoundError(bool animate = true)
        {
            if (_parent == null || _parent.scrollPane == null)
            {
                HotLog.Debug($"{TAG} No scrollpane found to scroll.");
                return;
            }

            // Scrolls to the first None area in list order.
            QuestionHotArea target = null;
            foreach (var e in _areas)
            {
                if (e.state == QuestionHotArea.State.None)
                {
                    target = e;
                    break;
                }
            }

            if (target != null && target.gObject != null)
            {
                _parent.scrollPane.ScrollToView(target.gObject, animate);
            }
            else
            {
                HotLog.Debug($"{TAG} No unfound error remaining.");
            }
        }

        public QuestionHotArea FindHotArea(string id)
        {
            foreach (var e in _areas)
            {
                if (e.id == id)
                {
                    return e;
                }
            }

            return null;
        }

        public virtual void ShowGuideHand()
        {
            QuestionHotArea target = null;
            foreach (var e in _areas)
            {
                if (e.state == QuestionHotArea.State.None)
                {
                    target = e;
                    break;
                }
            }

            if(target != null)
            {
                _currentGuideTarget = target;
                // The guide hand is created once and reused. HideGuideHand only detaches it, and
                // UnInit disposes it.
                if (_guideHand == null)
                {
                    _guideHand = UIPackage.CreateObject("FindError", "guideHand").asCom;
                    _guideHand.touchable = false;
                }

                if (target.gObject.parent != null)
                {
                    target.gObject.parent.AddChild(_guideHand);

                    var parentX = target.gObject.x;
                    var parentY = target.gObject.y;
                    var parentWidth = target.gObject.width;
                    var parentheight = target.gObject.height;

                    var childWidth = _guideHand.width;
                    var childHeight = _guideHand.height;

                    // 计算子物体相对于父物体的坐标
                    float childX = parentX + (parentWidth - childWidth) / 2;
                    float childY = parentY;
                    _guideHand.xy = new Vector2(childX, childY);
                }
            }
            else
            {
                // When no None area is left, the hand is hidden.
                HideGuideHand();
            }
        }
        public virtual int GetIndexById(string id)
        {
            // A null or empty id, which is the case for a miss, gives -1. Otherwise the search is
            // linear in hot-area order.
            if (string.IsNullOrEmpty(id))
            {
                return -1;
            }

            for (int i = 0; i < hotAreas.Length; i++)
            {
                if (hotAreas[i].id.Equals(id))
                {
                    return i;
                }
            }

            return -1;
        }
        public virtual void HideGuideHand()
        {
            _currentGuideTarget = null;
            if (_guideHand != null)
            {
                _guideHand.RemoveFromParent();
            }
        }

        protected virtual void OnRollOver()
        {
            if (!EnableRollOverPointer) return;

            _errorDetector.FollowPointer();
        }

        protected virtual void OnRollOut()
        {
            if (!EnableRollOverPointer) return;

            _errorDetector.UnFollowPointer();
        }

        protected void OnClickQuestion()
        {
            // Detection runs inside the callback the detector invokes, not directly on the click.
            _errorDetector.StartDetect(() =>
            {
                var result = DoDetect();
                int totalFoundCount = result.Item1;
                var resultHotAearIDs = result.Item2;
                var resultHotAearIndex = result.Item3;

                // The guide hand is hidden only when this tap found the area it points at.
                if(_currentGuideTarget != null)
                {
                    if(totalFoundCount > 0 && resultHotAearIDs != null)
                    {
                        if (resultHotAearIDs.Contains(_currentGuideTarget.id))
                        {
                            HideGuideHand();
                        }
                    }
                }

                OnResult?.Invoke(totalFoundCount, resultHotAearIDs, resultHotAearIndex);

                // Checked after every result. Once all areas are found, every further detected
                // click fires OnComplete again.
                if (IsAllRight())
                {
                    OnComplete?.Invoke();
                }
            });
        }

        /// <summary>
        /// Subclasses can override this to change how a tap is evaluated.
        /// </summary>
        protected virtual (int, List<string>, List<int>) DoDetect()
        {
            return _errorDetector.Detect(this);
        }

        protected virtual void SetSize(Vector2 size)
        {
            _scaler.size = size;
            UpdateLayout();
        }
        private void HandleParentScroll()
        {
            // Scrolling the parent hides the detector pointer.
            _errorDetector.Hide();
        }

        /// <summary>
        /// With no hot areas, 0 equals 0, so the question counts as all right.
        /// </summary>
        private bool IsAllRight()
        {
            int correctedCount = 0;
            foreach (var e in _areas)
            {
                if (e.state == QuestionHotArea.State.Found || e.state == QuestionHotArea.State.Corrected)
                {
                    correctedCount++;
                }
            }

            return correctedCount == _areas.Count;
        }
    }
}
