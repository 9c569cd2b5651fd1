/*
 * Drives a FairyGUI pointer component that the player places over a find-the-error question, then
 * tests it against that question's hot areas. Placement has two modes, picked by
 * QuestionFindError.EnableRollOverPointer. In roll-over mode, OnUpdate keeps the pointer on the
 * mouse while FollowPointer is active, and StartDetect calls back at once. Otherwise StartDetect
 * drops a draggable pointer at the cursor and waits for the Ok button before calling back. Detect
 * compares the global rect of the "detect" child with each hot area, marks hits and their
 * link-group partners as found, and plays a right or wrong transition; while it plays, _isFallback
 * makes most public methods return early.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class QuestionErrorDetector
    {
        /// <summary>
        /// Prefix for the debug log lines written when a right or wrong transition throws.
        /// </summary>
        public const string TAG = "[QuestionFindError]";
        /// <summary>
        /// Horizontal gap, in pixels, between the pointer and the Ok/Cancel group, used on both
        /// sides by AdjustOkCancel.
        /// </summary>
        public const float OKCANCEL_GAP = 7;

        private GComponent _pointer;
        private GObject _okCancel;
        /// <summary>
        /// Child whose global rect is the hit box that Detect tests against every hot area.
        /// </summary>
        private GObject _detectObject;
        /// <summary>
        /// Not set in the constructor; SetComState(true) picks the top or bottom variant before
        /// each right transition plays.
        /// </summary>
        private Transition _rightTransition;
        private Transition _wrongTransition;
        private Controller _stateCtrl;

        /// <summary>
        /// Busy flag: true from the start of RightFallback or WrongFallback until the transition's
        /// completion callback, or the catch block, resets it.
        /// </summary>
        private bool _isFallback;
        /// <summary>
        /// Read only by OnUpdate, so it only matters in roll-over mode.
        /// </summary>
        private bool _followPointer;
        /// <summary>
        /// Set by StartDetect in confirm mode; the Ok handler invokes it once and clears it, while
        /// Cancel clears it without invoking.
        /// </summary>
        private Action _callback;
        /// <summary>
        /// Shared buffer, cleared at the start of each Detect, so the ids it returns describe only
        /// that call.
        /// </summary>
        List<QuestionHotArea> _foundAreas = new List<QuestionHotArea>();

        /// <summary>
        /// Fallback width for AdjustOkCancel when the pointer's parent reports a width of 0.
        /// </summary>
        private float rootWidth = 0;

        public QuestionErrorDetector(GComponent component, float _rootWidth = 0)
        {
            rootWidth = _rootWidth;

            _pointer = component;
            // The pointer's wrong bubble is forced to the "red" page; hot areas set their bubbles
            // to "green".
            var wrongCom = _pointer.GetChildByPath("wrongCom.bubble").asCom;
            var ctrl1 = wrongCom.GetController("type");
            ctrl1.SetSelectedPage("red");
            _detectObject = _pointer.GetChild("detect");
            // The pointer starts non-touchable but draggable; StartDetect makes it touchable in
            // confirm mode, and the Ok click turns that off again.
            _pointer.touchable = false;
            _pointer.draggable = true;
            _pointer.onDragEnd.Add(HandlePointerDragEnd);

            _wrongTransition = _pointer.GetChild("wrongCom").asCom.GetTransition("wrong");
            _stateCtrl = _pointer.GetController("state");

            var battleOktoCancel = _pointer.GetChild("OkCancel").asCom;
            battleOktoCancel.GetChild("btnOk").onClick.Add(OnBtnOkClicked);
            battleOktoCancel.GetChild("btnCancel").onClick.Add(OnBtnCancelClicked);
            _okCancel = battleOktoCancel;
            // In roll-over mode there is no confirm step, so the Ok/Cancel group stays hidden.
            _okCancel.visible = !QuestionFindError.EnableRollOverPointer;
        }

        public void Init()
        {
            _pointer.visible = false;
            _isFallback = false;
            _stateCtrl.SetSelectedPage("init");
            // Each Init adds another subscription to the update event, so every Init needs a
            // matching UnInit to avoid OnUpdate running twice per frame.
            VeryFS.Framework.App.AppModule.onUpdate += OnUpdate;
        }

        public void UnInit()
        {
            _pointer.visible = false;
            VeryFS.Framework.App.AppModule.onUpdate -= OnUpdate;
        }

        public void FollowPointer()
        {
            _followPointer = true;
            // Adding the pointer to the parent it already belongs to moves it in front of its
            // siblings, so it draws over the hot areas.
            _pointer.parent.AddChild(_pointer);
        }

        public void UnFollowPointer()
        {
            _followPointer = false;
        }

        public void StartDetect(Action callback)
        {
            if (_isFallback) return;
            SetToCursor();

            // Confirm mode: store the callback and let the Ok button fire it; the roll-over branch
            // fires it immediately.
            if (!QuestionFindError.EnableRollOverPointer)
            {
                _pointer.visible = true;
                _okCancel.visible = true;
                _pointer.touchable = true;
                _pointer.parent.AddChild(_pointer);
                _callback = callback;
                AdjustOkCancel();
            }
            else
            {
                if (callback != null)
                {
                    callback();
                }
            }
        }

        public void SetToCursor()
        {
            if (_isFallback) return;

            var mousePos = Input.mousePosition;
            // Unity measures mouse y from the bottom, while FairyGUI's global space grows
            // downward; with Screen.height 1080 and mouse y 100, the pointer goes to global y 980.
            mousePos.y = Screen.height - mousePos.y;
            _pointer.xy = _pointer.parent.GlobalToLocal(mousePos);
        }

        public void Hide()
        {
            if (QuestionFindError.EnableRollOverPointer)
                return;

            if (_isFallback)
                return;

            _pointer.visible = false;
        }

        /// <summary>
        /// Returns the number of hit areas that were still in State.None, their ids plus link-group
        /// partners, and their indexes in target.hotAreas. No hit at all gives (0, null, null) and
        /// the wrong transition. Hits on already-found areas only, or a call while busy, give (-1,
        /// null, null).
        /// </summary>
        public (int, List<string>, List<int>) Detect(QuestionFindError target, bool correctAfterFound = false)
        {
            if (_isFallback)
            {
                return (-1, null, null);
            }

            var hotAreas = target.hotAreas;
            // Converted to global coordinates because QuestionHotArea.Intersect also compares in
            // global space.
            var pointerBounds = _detectObject.LocalToGlobal(new Rect(0, 0, _detectObject.width, _detectObject.height));

            _foundAreas.Clear();
            int foundCount = 0;
            int totalFoundCount = 0;
            foreach (var area in hotAreas)
            {
                // foundCount counts every overlapping area whatever its state; it only separates
                // "missed everything" from "hit only old areas".
                if (area.Intersect(pointerBounds))
                {
                    foundCount++;
                    if (area.state == QuestionHotArea.State.None)
                    {
                        totalFoundCount++;
                        AddHotArea(target, area);
                        // Every area collected so far is set to Found at once. A linked partner
                        // that the hit box also covers, later in the loop, is then no longer None
                        // and is not counted again.
                        foreach (var foundArea in _foundAreas)
                        {
                            foundArea.SetFound();
                        }
                    }
                }
            }

            if (foundCount > 0)
            {
                if (totalFoundCount > 0)
                {
                    var resultHotIDs = new List<string>();
                    var resultHotIndexList = new List<int>();
                    foreach (var foundArea in _foundAreas)
                    {
                        resultHotIDs.Add(foundArea.id);
                        // Indexes refer to the position in target.hotAreas, so linked partners
                        // report their own slots; hitting id "2" of group "bb" in the sample data
                        // yields count 1 but ids "2", "3", "4".
                        var hotIndex = Array.IndexOf(hotAreas, foundArea);
                        resultHotIndexList.Add(hotIndex);
                    }
                    // Marking areas corrected waits until the right transition has finished, and
                    // only happens when correctAfterFound is set.
                    RightFallback(() =>
                    {
                        if (correctAfterFound)
                        {
                            foreach (var foundArea in _foundAreas)
                            {
                                foundArea.SetCorrected();
                            }
                        }
                    });
                    return (totalFoundCount, resultHotIDs, resultHotIndexList); // has error found
                }
                else
                {
                    // Every hit area was already found: no animation plays, and the pointer hides
                    // only in confirm mode.
                    Hide();
                }
            }
            else
            {
                WrongFallback();
                return (0, null, null);
            }

            return (-1, null, null); // found errors, but already found before
        }

        void OnUpdate()
        {
            if (!QuestionFindError.EnableRollOverPointer) return;

            // Each frame, the pointer shows while following or while a right or wrong transition
            // plays; during the transition it stays put instead of tracking the mouse.
            _pointer.visible = _followPointer || _isFallback;
            if (_followPointer)
            {
                if (!_isFallback)
                {
                    SetToCursor();
                }
            }
        }

        void AddHotArea(QuestionFindError findError, QuestionHotArea hotArea)
        {
            if (!_foundAreas.Contains(hotArea))
            {
                _foundAreas.Add(hotArea);
            }

            // A non-empty linkGroupId pulls in every other area of the question with the same
            // group id, whatever state those areas are in.
            if (!string.IsNullOrEmpty(hotArea.linkGroupId))
            {
                foreach (var link_hotArea in findError.hotAreas)
                {
                    if (link_hotArea == hotArea)  continue;
                    if (link_hotArea.linkGroupId == hotArea.linkGroupId)
                    {
                        if (!_foundAreas.Contains(link_hotArea))
                        {
                            _foundAreas.Add(link_hotArea);
                        }
                    }
                }
            }
        }

        void RightFallback(Action onComplete)
        {
            // Shared completion path: clear the busy flag, return the state controller to "init",
            // run the caller's step, then hide the pointer in confirm mode.
            Action callback = () =>
            {
                _isFallback = false;
                _stateCtrl.SetSelectedPage("init");
                onComplete?.Invoke();

                if (!QuestionFindError.EnableRollOverPointer)
                {
                    _pointer.visible = false;
                }
            };

            // If setup or playback throws, the completion callback still runs from the catch
            // block, so _isFallback does not stay true and block later detection.
            try
            {
                _isFallback = true;
                _stateCtrl.SetSelectedPage("right");
                SetComState(true);
                _rightTransition.Play(() =>
                {
                    callback?.Invoke();
                });
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}RightFallback error={e}");
                callback?.Invoke();
            }
        }

        void WrongFallback()
        {
            Action callback = () =>
            {
                _isFallback = false;
                _stateCtrl.SetSelectedPage("init");
                if (!QuestionFindError.EnableRollOverPointer)
                {
                    _pointer.visible = false;
                }
            };

            try
            {
                _isFallback = true;
                _stateCtrl.SetSelectedPage("wrong");
                SetComState(false);
                _wrongTransition.Play(() =>
                {
                    callback?.Invoke();
                });
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}WrongFallback error={e}");
                callback?.Invoke();
            }
        }

        void SetComState(bool isRight)
        {
            if (isRight)
            {
                var rightComponents = _pointer.GetChild("rightCom").asCom;

                // The right bubble goes above the pointer only if there is room: with a component
                // height of 100, a pointer y above 120 selects index 0 ("topCom"), otherwise 1
                // ("bottomCom").
                bool show_top = _pointer.position.y > rightComponents.height * 1.2;

                var isTopCtrl = rightComponents.GetController("isTop");
                isTopCtrl.SetSelectedIndex(show_top ? 0 : 1);

                var targetComponent = rightComponents.GetChild(show_top ? "topCom" : "bottomCom").asCom;
                _rightTransition = targetComponent.GetTransition("right");
            }
            else
            {
                var wrongComponents = _pointer.GetChild("wrongCom").asCom;
                var wrongBubble = wrongComponents.GetChild("bubble").asCom;

                var ctrl1 = wrongComponents.GetController("isTop");

                var height = wrongBubble.height;

                // The wrong bubble flips to index 1 when the pointer sits closer to the top than
                // the bubble's height.
                bool reverse = (_pointer.position.y < height);

                ctrl1.SetSelectedIndex(reverse ? 1 : 0);
            }
        }

        void OnBtnOkClicked(EventContext context)
        {
            // Stops the click from reaching whatever lies under the pointer.
            context.StopPropagation();
            _pointer.touchable = false;
            this._okCancel.visible = false;
            _callback?.Invoke();
            // Cleared after the call so a second Ok click does nothing until StartDetect stores a
            // new callback.
            _callback = null;
        }

        void OnBtnCancelClicked(EventContext context)
        {
            context.StopPropagation();
            _callback = null;
            _pointer.visible = false;
            this._okCancel.visible = false;
        }

        void AdjustOkCancel()
        {
            // The overflow test uses the pointer's centre plus the gap in parent space. With
            // pointer x 1700, width 100, OkCancel width 150 and parent width 1856, okBtn_x is 1757
            // and okBtn_x_max is 1907, which overflows, so the group moves to -157, left of the
            // pointer.
            float okBtn_x = _pointer.x + _pointer.width * 0.5f + OKCANCEL_GAP;
            float okBtn_x_max = okBtn_x + _okCancel.width;

            // OkCancel is a child of the pointer, so this x is local: just past the pointer's
            // right edge.
            _okCancel.x = _pointer.width + OKCANCEL_GAP;
            // A parent width of 0 falls back to the rootWidth given to the constructor.
            if (_pointer.parent.width == 0)
            {
                if (okBtn_x > rootWidth || okBtn_x_max > rootWidth)
                {
                    _okCancel.x = -(OKCANCEL_GAP + _okCancel.width);
                }
            }
            else
            {
                if (okBtn_x > _pointer.parent.width || okBtn_x_max > _pointer.parent.width)
                {
                    _okCancel.x = -(OKCANCEL_GAP + _okCancel.width);
                }
            }

        }

        private void HandlePointerDragEnd()
        {
            AdjustOkCancel();
        }

        public enum Result
        {
            None,
            Success,
            Failed
        }
    }
}
