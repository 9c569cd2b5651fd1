/*
 * Runs a drag-and-drop question: each hot area in a DragQuestionTemplate becomes an ObjectHouse
 * whose MagneticPoint slots hold the items, and each drag entry gets an ObjectCreater that spawns
 * DragObject views in the tray. OnRender builds the houses first and then one tray item per
 * creater. A drag runs through OnDragStart, which hides the source view, detaches it from its
 * house and hands a shadow copy to DravilixDragDropManager, then HotAreaOnDrop, which seats the
 * item through EnterHouse, then OnDragEnd, which destroys items that found no slot and asks the
 * creater for a replacement. OnAnswer grades every house with IsRight, plays the item feedback and
 * commits the answer. The instance fields draggingObject, objects and houseArray carry state
 * between these handlers.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using FairyGUI;
using Dravilix.Morton3D.Player.Config;
using Spine.Unity;
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace Dravilix.Morton3D.Player
{
    public class DragQuestionElement:QuestionElement
    {
        /// <summary>
        /// Shows a Spine prefab inside a FairyGUI component. A transparent Graph box takes the
        /// touches and a Loader3D, which ignores touches, wraps the instantiated prefab. Width and
        /// Height come from the box, so they stay 100 x 100 until the asynchronous load has sized
        /// it.
        /// </summary>
        public class DragSpineElement
        {
            /// <summary>
            /// Set by the synchronous part of CreateObjectAsync, which runs inside the constructor
            /// before the first await. Play, Stop, IsPlaying and CurrentKey read its isSuccess
            /// flag.
            /// </summary>
            AssetLoader mLoader; 
            public float Height => mBox.height;
            public float Width => mBox.width;
            SkeletonAnimation mSkeletonAnim;
            GGraph mBox;
            GObject mViewBody;
            GObject mG3dLoader;

            public GObject ViewBody => mViewBody;

            public DragSpineElement(string url)
            {
                mViewBody = UIObjectFactory.NewObject(ObjectType.Component);
                mBox = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
                mViewBody.asCom.AddChild(mBox);
                mBox.SetSize(100, 100);
                // The box is the hit area for drag gestures, so it must be touchable while the 3D
                // loader above it is not.
                mBox.touchable = true;
                mG3dLoader = UIObjectFactory.NewObject(ObjectType.Loader3D);
                mG3dLoader.touchable = false;
                mViewBody.asCom.AddChild(mG3dLoader);
                // The call is not awaited, so the constructor returns while the prefab is still
                // loading.
                CreateObjectAsync(url);
            }

            /// <summary>
            /// An async void method cannot report errors to its caller, so every failure is caught
            /// here and only logged.
            /// </summary>
            async void CreateObjectAsync(string url)
            {
                try
                {
                    mLoader = AssetLoader.StartLoad(url);
                    var prefab = await mLoader.WaitForCompletion() as GameObject;
                    var inst = prefab != null ? MonoBehaviour.Instantiate(prefab) : null;
                    // A null instance means the asset loaded as something other than a GameObject,
                    // or not at all. The loader is released here and the general catch below logs
                    // the message.
                    if (inst == null)
                    {
                        mLoader.Release();
                        throw new System.Exception("CreatePrefabInstance: prefab, instance is null," + url);
                    }

                    var sc = StageCamera.main.GetComponent<StageCamera>();
                    var size = inst.GetComponent<MeshRenderer>().bounds.size;
                    // Converts world-space mesh bounds to UI units. For example, a width of 2
                    // world units with unitsPerPixel 0.01 gives 200 pixels, and a scale factor of
                    // 2 gives 100 UI units.
                    size = size / sc.unitsPerPixel / UIContentScaler.scaleFactor;
                    var scale = GRoot.inst.displayObject.cachedTransform.lossyScale;
                    // Divides out the lossy scale of the UI root so the wrapped instance is not
                    // scaled twice. Z keeps a scale of 1.
                    inst.transform.localScale = new Vector3(1 / scale.x, 1 / scale.y, 1);
                    var g3d = mG3dLoader.asLoader3D;
                    // The cast to int truncates the size, so a width of 99.7 is wrapped at 99.
                    g3d.SetWrapTarget(inst, false, (int)size.x, (int)size.y);
                    mBox.SetSize(size.x, size.y);
                    // Moves the 3D loader to the centre point of the resized hit box.
                    g3d.SetPosition(size.x / 2, size.y / 2, 0);
                    // Fill and line are both fully transparent. The shape only gives the box a hit
                    // area.
                    mBox.DrawRect(size.x, size.y, 1, new Color(0, 0, 0, 0), new Color(0, 0, 0, 0));
                    mSkeletonAnim = inst.GetComponent<SkeletonAnimation>();
                    // A missing skeleton or animation state is only logged, and the element stays
                    // on screen with whatever the loader shows.
                    if (mSkeletonAnim == null || mSkeletonAnim.AnimationState == null)
                    {
                        Debug.LogError("SpineElement: AnimationState==null , " + url);
                    }
                }
                catch (ResourceLoaderException e)
                {
                    // The exception carries its own loader, which is released before the message
                    // is logged.
                    e.loader.Release();
                    Debug.LogError("SpineElement: " + e.Message + " , " + url);
                }
                catch (System.Exception e)
                {
                    Debug.LogError("SpineElement: " + e.Message + " , " + url);
                }
            }

            public string Name
            {
                get
                {
                    return mViewBody.name;
                }
                set
                {
                    mViewBody.name = value;
                }
            }

            public void AddToGObject(GComponent parent)
            {
                parent.AddChild(mViewBody);
            }

            /// <summary>
            /// Plays on track 0 only. With no key it plays the skeleton's first animation, and if
            /// there is none it sets an empty animation. Does nothing until the load has succeeded.
            /// </summary>
            public void Play(string animationKey, bool isLoop = false)
            {
                if (!mLoader.isSuccess) return;
                var state = mSkeletonAnim.AnimationState;
                if (string.IsNullOrEmpty(animationKey))
                {
                    var animations = mSkeletonAnim.skeleton.Data.Animations;
                    // A list with zero entries clears the track. A list whose backing array has
                    // items plays Items[0]. Anything else also clears the track.
                    if (animations != null && animations.Count == 0)
                        state.SetEmptyAnimation(0, 0);
                    else if (animations != null && animations.Items != null && animations.Items.Length > 0)
                        state.SetAnimation(0, animations.Items[0].Name, isLoop);
                    else state.SetEmptyAnimation(0, 0);
                }
                else
                    state.SetAnimation(0, animationKey, isLoop);
                // The component's loop flag is kept in line with the track's loop setting, and
                // IsLoop reads it back.
                mSkeletonAnim.loop = isLoop;
            }

            public bool IsLoop => mSkeletonAnim.loop;

            public void Stop()
            {
                if (!mLoader.isSuccess) return;
                mSkeletonAnim.loop = false;
                // Ends the loop first, then clears track 0 with a zero mix duration.
                mSkeletonAnim.state.SetEmptyAnimation(0, 0);
            }

            public void Dispose()
            {
                // Releases only the asset loader. The view objects stay in whatever parent they
                // were added to.
                mLoader?.Release();
            }

            public void SetScale(float x, float y)
            {
                mViewBody.SetScale(x, y);
            }

            /// <summary>
            /// Null while the skeleton component is not yet assigned, which is the case until
            /// CreateObjectAsync finishes.
            /// </summary>
            public Spine.TrackEntry CurrentTrackEntry => mSkeletonAnim != null ? mSkeletonAnim.state.GetCurrent(0) : null;

            /// <summary>
            /// True while the load has succeeded and track 0 has an entry that has not completed.
            /// </summary>
            public bool IsPlaying => mLoader.isSuccess && CurrentTrackEntry != null && !CurrentTrackEntry.IsComplete;

            public string CurrentKey => mLoader.isSuccess && CurrentTrackEntry != null ? CurrentTrackEntry.Animation.Name : string.Empty;
        }

        /// <summary>
        /// Runtime state of one hot area. It keeps its slots, its view and the feedback length
        /// measured at answer time.
        /// </summary>
        public class ObjectHouse
        {
            public DragQuestionTemplate.HotArea baseData;
            public GObject houseView;

            /// <summary>
            /// One slot per configured adsorption area. The constructor guarantees at least one.
            /// </summary>
            public MagneticPoint[] points = null;
            
            private const string AreaBoxName = "areaGraphBox";
            

            /// <summary>
            /// Longest Spine duration seen during the last PlayItemFeedbackAnimation call. OnAnswer
            /// reads it after that call.
            /// </summary>
            public float feedbackDuration = 0;
            
            public ObjectHouse(DragQuestionTemplate.HotArea data)
            {
                baseData = data;
                if (data.adsorptionAreas != null)
                {
                    points = new MagneticPoint[data.adsorptionAreas.Length];
                    for (int i = 0; i < points.Length; i++)
                    {
                        points[i] = new MagneticPoint(data.adsorptionAreas[i], this);
                    }
                }

                // 用户如果不给adsorption区域，默认用热区居中的位置
                if (points== null || points.Length <= 0)
                {
                    // The default slot sits at the centre of the display box. For example, pos
                    // (100,50) with a box of 80 x 40 gives a slot at (140,70). Its width and
                    // height keep their default values.
                    var adsorptionArea = new DragQuestionTemplate.QuestionDragAdsorptionArea();
                    adsorptionArea.pos = data.pos + new Vector2(data.displayBoxWidth / 2.0f, data.displayBoxHeight / 2.0f);
                    var point = new MagneticPoint(adsorptionArea, this);
                    points = new MagneticPoint[] {point};
                }
            }

            /**
             * 拖拽物进入热区
             * @return 返回被顶出去的物件
             */
            public DragObject EnterHouse(DragObject dragObject)
            {
                // Returns the item that must leave. In SINGLE mode that is the previous occupant
                // of slot 0, or null if there was none. In MULTIPLE and ANY modes the item fills
                // the first empty slot and null is returned. When every slot is full, or the drag
                // type is none of these, the item itself is returned and stays unplaced.
                if (points == null) return dragObject;
                if (baseData.dragType == DragQuestionTemplate.HotArea.DragType.SINGLE)
                {
                    if (points == null || points.Length <= 0) return dragObject;
                    var dragPoint = points[0].dragObject;
                    // The occupant is cleared first so that its magneticPoint no longer points at
                    // slot 0.
                    if (dragPoint != null) ExitHouse(dragPoint,true);
                    points[0].SetDragObject(dragObject);
                    dragObject.magneticPoint = points[0];
                    return dragPoint;
                } 
                if (baseData.dragType == DragQuestionTemplate.HotArea.DragType.MULTIPLE || baseData.dragType == DragQuestionTemplate.HotArea.DragType.ANY)
                {
                    for (int i = 0; i < points.Length; i++)
                    {
                        if (points[i].dragObject == null)
                        {
                            points[i].SetDragObject(dragObject);
                            dragObject.magneticPoint = points[i];
                            return null;
                        }
                    }
                }
                return dragObject;
            }

            /**
             * 拖拽物离开热区
             */
            public void ExitHouse(DragObject dragObject,bool moveForward=true)
            {
                // Clears only the first slot holding this item. An item that is not in this house
                // changes nothing except the optional compaction below.
                if (points == null) return;
                for (int i = 0; i < points.Length; i++)
                {
                    if(points[i].dragObject==dragObject){
                        points[i].SetDragObject(null);
                        dragObject.magneticPoint=null;
                        break;
                    }
                }
                // 更新剩余吸附点的物件位置
                if(baseData.dragType == DragQuestionTemplate.HotArea.DragType.MULTIPLE && moveForward){
                    ObjectsMoveForward();
                }
            }

            /// <summary>
            /// 热区内拖拽物向前移动
            /// </summary>
            private void ObjectsMoveForward(){
                // Closes the first gap by shifting every later item one slot toward the front,
                // then empties the last slot. For example, [A, empty, C, D] becomes [A, C, D,
                // empty]. SetDragObject also moves each shifted view to its new slot position.
                for (int i = 0; i < points.Length ; i++)
                {
                    if (points[i].dragObject == null)
                    {
                        for (int j = i; j < points.Length - 1; j++)
                        {
                            points[j].SetDragObject(points[j + 1].dragObject);
                        }
                        points[points.Length - 1].SetDragObject(null);
                        return;
                    }
                }
            }

            /// <summary>
            /// Wrong houses first mark their empty slots as wrong, which only shows if CreateView
            /// has built slot views. Then each occupied slot plays a right or wrong result
            /// animation on its item.
            /// </summary>
            public void PlayItemFeedbackAnimation(bool houseIsRight)
            {
                if (!houseIsRight)
                {
                    for (int i = 0; i < points.Length; i++)
                    {
                        if (points[i].dragObject == null)
                        {
                            points[i].PlayFeedbackAnimation(false);
                        }
                    }
                }

                feedbackDuration = 0;
                var correctIds = GetRightAnswer();
                // A HashSet is created only in ONCE mode. There, an id that has already been
                // judged correct in this house is judged wrong on every later slot.
                var usedIds = baseData.answerUsageCount == DragQuestionTemplate.HotArea.AnswerUsageCount.ONCE
                    ? new System.Collections.Generic.HashSet<int>()
                    : null;

                // Records the longest Spine duration of the result animations in feedbackDuration.
                // In ONCE mode, a repeated id plays the wrong animation. For example, with correct
                // ids {3} and slots [3, 3], the first slot is right and the second is wrong.
                void applyPointFeedback(MagneticPoint point, bool isCorrect)
                {
                    if (point.dragObject == null) return;
                    if (usedIds != null)
                    {
                        if (usedIds.Contains(point.dragObject.id))
                        {
                            point.dragObject.PlayResultAnimation(false);
                            var dupDuration = point.dragObject.GetSpineDuration();
                            if (dupDuration > feedbackDuration)
                            {
                                feedbackDuration = dupDuration;
                            }
                            return;
                        }
                        if (isCorrect)
                        {
                            usedIds.Add(point.dragObject.id);
                        }
                    }

                    point.dragObject.PlayResultAnimation(isCorrect);
                    var d = point.dragObject.GetSpineDuration();
                    if(d>feedbackDuration){
                        feedbackDuration = d;
                    }
                }

                // ANY: an item is right when its id appears anywhere in the correct list.
                if (baseData.dragType == DragQuestionTemplate.HotArea.DragType.ANY)
                {
                    // 如果热区是不限类型,则只要存在就算对
                    for (int i = 0; i < points.Length; i++)
                    {
                        if (points[i].dragObject != null) applyPointFeedback(points[i], correctIds.Contains(points[i].dragObject.id));
                    }
                }
                else{
                    if (baseData.isOrder) {
                        for (int i = 0; i < points.Length; i++)
                        {
                            // Ordered: slot i must hold correctIds[i]. With correct ids [2, 5] and
                            // slots [5, 2], both items are judged wrong.
                            if (points[i].dragObject != null) applyPointFeedback(points[i], i < correctIds.Length && points[i].dragObject.id == correctIds[i]);
                        }
                    } else {
                        // Unordered: an item is right when its id appears anywhere in the correct
                        // list.
                        for (int i = 0; i < points.Length; i++) {
                            if (points[i].dragObject != null) {
                                bool isCorrect = false;
                                for (int j = 0; j < correctIds.Length; j++) {
                                    if (points[i].dragObject.id == correctIds[j]) {
                                        isCorrect = true;
                                    }
                                }

                                applyPointFeedback(points[i], isCorrect);
                            }
                        }
                    }
                }
            }

            public int[] GetAnswer()
            {
                // Collects ids in slot order and skips empty slots, so [2, empty, 4] yields [2,
                // 4].
                List<int> answer = new List<int>();
                for (int i = 0; i < points.Length; i++)
                {
                    if (points[i].dragObject != null) answer.Add(points[i].dragObject.id);
                }

                return answer.ToArray();
            }

            public int[] GetRightAnswer()
            {
                return baseData.objectIds;
            }

            bool ArrayEqual(int[] a, int[] b)
            {
                // The same reference, including two nulls, is equal. A single null is not.
                if (a == b) return true;
                if (a != null && b != null)
                {
                    if (a.Length != b.Length) return false;

                    for (int i = 0; i < a.Length; i++)
                    {
                        if (a[i] != b[i]) return false;
                    }

                    return true;
                }

                return false;
            }

            // 无序判断
            public bool SameSet(int[] a, int[] b)
            {
                // The two containment passes accept [1, 1, 2] against [1, 2, 2]. The sorted
                // sequence comparison at the end rejects it, so duplicate counts must match.
                if (a == b) return true;
                if (a != null && b != null)
                {
                    if (a.Length != b.Length) return false;

                    int equalCount = 0;
                    for (int i = 0; i < a.Length; i++)
                    {
                        for (int j = 0; j < b.Length; j++)
                        {
                            if (a[i] == b[j])
                            {
                                equalCount++;
                                break;
                            }
                        }
                    }

                    if (equalCount != a.Length) return false;

                    equalCount = 0;
                    for (int i = 0; i < b.Length; i++)
                    {
                        for (int j = 0; j < a.Length; j++)
                        {
                            if (b[i] == a[j])
                            {
                                equalCount++;
                                break;
                            }
                        }
                    }

                    if (equalCount != b.Length) return false;
                    if (!a.OrderBy(x => x).SequenceEqual(b.OrderBy(x => x))) return false;
                    return true;
                }

                return false;
            }
            
            
            public bool IsRight()
            {
                var correctIds = GetRightAnswer();
                var answerIds = GetAnswer();

                // An empty house fails whenever it has correct ids. With no correct ids and no
                // items, SameSet compares two empty arrays and returns true.
                if (correctIds != null && correctIds.Length > 0 && (answerIds == null || answerIds.Length <= 0))
                {
                    return false;
                }
                
                // In ONCE mode, any correct id placed twice fails the whole house. Ids that are
                // not in the correct list are left to the checks below.
                if (baseData.answerUsageCount == DragQuestionTemplate.HotArea.AnswerUsageCount.ONCE && answerIds != null && correctIds != null)
                {
                    var used = new System.Collections.Generic.HashSet<int>();
                    foreach (var id in answerIds)
                    {
                        if (correctIds.Contains(id))
                        {
                            if (used.Contains(id)) return false;
                            used.Add(id);
                        }
                    }
                }
                
                if (baseData.dragType == DragQuestionTemplate.HotArea.DragType.ANY)
                {
                    var adsorptionAreas = baseData.adsorptionAreas;
                    // 如果热区是不限类型,则只要存在就算对
                    if (adsorptionAreas != null && adsorptionAreas.Length > 0 && answerIds.Length != adsorptionAreas.Length)
                    {
                        return false;
                    }

                    // Every placed id must belong to the correct list. Order and duplicates do not
                    // matter here.
                    foreach (var userId in answerIds)
                    {
                        if (!correctIds.Contains(userId))
                        {
                            return false;
                        }
                    }
                    return true;
                }

                // isOrder needs the exact sequence in slot order. Otherwise the ids must match as
                // a multiset.
                if (baseData.isOrder) return ArrayEqual(answerIds, correctIds);
                return SameSet(answerIds, correctIds);
            }

            public bool HaveDragObject()
            {
                // True as soon as any slot holds an item.
                foreach (var p in points)
                {
                    if (p.dragObject != null) return true;
                }

                return false;
            }
            /**设置拖拽热区的显示状态**/
            public void SetHotAreaBoxVisible(bool flag) 
            {
                // The box is created on the first call with true and reused afterwards, so later
                // calls only toggle its visibility. It is 6 units larger than the house and
                // shifted by (-3,-3), so it overhangs by 3 units on each side.
                if(houseView == null) return;
                var child = houseView.asCom.GetChild(AreaBoxName);
                if(flag)
                {
                    if(child == null)
                    {
                        child = UIObjectFactory.NewObject(ObjectType.Graph);
                        child.name = AreaBoxName;
                        houseView.asCom.AddChild(child);
                        child.size = houseView.size + new Vector2(6, 6);
                        child.position = new Vector3(-3,-3);
						Color c = Color.blue;
						ColorUtility.TryParseHtmlString("#5390FF99", out c);
                        child.asGraph.shape.DrawRect(0, Color.white, c);
                    }
                }
                if(child!=null)
                {
                    child.visible = flag;
                }
            }
            /**设置拖拽热区的显示状态**/
            public void SetHotAreaBoxVisible(bool flag, string htmlColor, int lineSize, string lineHtmlColor) 
            {
                // Shares the child name with the other overload. Whichever overload creates the
                // box first fixes its size and look, and later calls only show or hide it.
                if(houseView == null) return;
                var child = houseView.asCom.GetChild(AreaBoxName);
                if(flag)
                {
                    if(child == null)
                    {
                        child = UIObjectFactory.NewObject(ObjectType.Graph);
                        child.name = AreaBoxName;
                        houseView.asCom.AddChild(child);
                        child.size = houseView.size;
                        Color c = Color.blue;
                        ColorUtility.TryParseHtmlString(htmlColor, out c);
                        Color l = Color.white;
                        ColorUtility.TryParseHtmlString(lineHtmlColor, out l);
                        // Rounded rectangle with a radius of 4 on each corner, using the parsed
                        // fill and line colours.
                        child.asGraph.shape.DrawRoundRect(lineSize, l, c, 4, 4, 4, 4);
                    }
                }
                if(child!=null)
                {
                    child.visible = flag;
                }
            }

            /// <summary>
            /// Creates a visual container for every slot. Slot feedback states in
            /// PlayFeedbackAnimation only show after this call.
            /// </summary>
            public void CreateDefaultMagneticPointView(Config.Question.LayOutType layoutType = Config.Question.LayOutType.Default) {
                foreach (var p in points)
                {
                    p.CreateView(layoutType);
                }
            }

        }
        
        
        
        
        /// <summary>
        /// One position inside a house where a single item is held. It knows its house so it can
        /// place item views relative to the house view.
        /// </summary>
        public class MagneticPoint
        {
            public DragQuestionTemplate.QuestionDragAdsorptionArea baseData;
            public ObjectHouse house;
            public DragObject dragObject;
            public GComponent _view;

            public MagneticPoint(DragQuestionTemplate.QuestionDragAdsorptionArea data,ObjectHouse house)
            {
                baseData = data;
                this.house = house;
            }

            /// <summary>
            /// Places the item's view in the house component, centred on this slot. For example, a
            /// slot at (120,60) of size 40 x 20 in a house at (100,50) gives (20,10) + (20,10) =
            /// (40,20).
            /// </summary>
            public void SetDragObject(DragObject dragObj)
            {
                var house = this.house.houseView;
                if (dragObj != null && dragObj.objView != null && house !=null)
                {
                    house.asCom.AddChild(dragObj.objView);
                    dragObj.objView.SetPivot(0.5f,0.5f);
                    dragObj.objView.pivotAsAnchor = true;
                    var adsorptionPos = (Vector3)baseData.pos -  (Vector3)this.house.baseData.pos;
                    dragObj.objView.position = adsorptionPos + new Vector3(baseData.width / 2, baseData.height / 2);
                    // Switches the item's art to its in-house state, which also rebuilds its
                    // loader or Spine child.
                    dragObj.SetViewState(DragObjectViewState.IN_HOUSE);
                    SetViewState("normal");
                }
                // The link is updated even when there is no view or house view to move. Passing
                // null only clears the link.
                dragObject = dragObj;
            }

            public void CreateView(Config.Question.LayOutType layoutType = Config.Question.LayOutType.Default)
            {
                // The layout type only selects which package component is used for the container.
                var viewName = layoutType == Config.Question.LayOutType.Default ? "DragObjectContainer" : "DragObjectContainer_FunC";
                _view = UIPackage.CreateObject("Morton", viewName).asCom;
                _view.GetController("state").SetSelectedPage("normal");
                house?.houseView.asCom.AddChild(_view);
                _view.SetPivot(0.5f,0.5f);
                _view.pivotAsAnchor = true;

                // Same position rule as SetDragObject, so the container and the item sit on the
                // same centre.
                var adsorptionPos = (Vector3)baseData.pos - (Vector3)house.baseData.pos;
                _view.position = adsorptionPos + new Vector3(baseData.width / 2, baseData.height / 2);
                _view.width = baseData.width * baseData.scale;
                _view.height = baseData.height * baseData.scale;
                // A size that comes out as zero, from a zero size or a zero scale, falls back to
                // 50.
                _view.width = _view.width == 0 ? 50 : _view.width;
                _view.height = _view.height == 0 ? 50 : _view.height;
                // The container must not catch touches, so drops still reach the house component.
                _view.touchable = false;
            }


            public void PlayFeedbackAnimation(bool isRight)
            {
                // No effect before CreateView has built the container.
                _view?.GetController("state").SetSelectedPage(isRight?"right":"wrong");
            }

            public void SetViewState(string state)
            {
                _view?.GetController("state").SetSelectedPage(state);
            }
        }

        /// <summary>
        /// Supplies the items for one drag entry. At most one unplaced item, the placeholder,
        /// exists at a time, and no more than baseData.maximum items are alive.
        /// </summary>
        public class ObjectCreater
        {
            public int id;
            public DragQuestionTemplate.QuestionDrag baseData;

            public DragObject placeHolder;
            public List<DragObject> createdObjects = new List<DragObject>();

            public ObjectCreater(int id, DragQuestionTemplate.QuestionDrag data)
            {
                this.id = id;
                baseData = data;
            }

            public DragObject CreateObject()
            {
                // With a maximum of 2, the first call creates an item and sets it as the
                // placeholder. Later calls return null until the placeholder is cleared, and once
                // two items are alive they return null until RemoveObject frees a place.
                if (placeHolder == null && createdObjects.Count < baseData.maximum)
                {
                    var dragObj = new DragObject(id, this);
                    createdObjects.Add(dragObj);
                    placeHolder = dragObj;
                    return dragObj;
                }

                return null;
            }

            public void RemoveObject(DragObject obj)
            {
                // Frees a place under the maximum. It does not clear the placeholder.
                createdObjects.Remove(obj);
            }

            public void RemovePlaceHolder(DragObject obj)
            {
                if (placeHolder == obj) placeHolder = null;
            }

            public DragObject GetPlaceHolder()
            {
                return placeHolder;
            }
        }

        public enum DragObjectViewState
        {
            NORMAL,
            IN_HOUSE,
            RIGHT,
            WRONG,
        }


        /// <summary>
        /// One draggable item. Its id is the id of its creater, so items from the same drag entry
        /// share an id.
        /// </summary>
        public class DragObject
        {
            public int id;
            public ObjectCreater creater;
            public MagneticPoint magneticPoint;
            public GObject objView;
            public DragSpineElement spineEle;

            public DragObject(int id, ObjectCreater creater)
            {
                this.id = id;
                this.creater = creater;
            }

            public void RemoveFromCreater()
            {
                creater.RemoveObject(this);
            }

            public void RemoveFromHouse(bool moveForward=true)
            {
                if (magneticPoint != null)
                {
                    magneticPoint.house.ExitHouse(this,moveForward);
                }
            }

            /// <summary>
            /// Picks the art for the state. IN_HOUSE with isSwitch uses dragUrl. RIGHT and WRONG
            /// use their Spine URLs when set. Otherwise isSwitch falls back to dragUrl, and the
            /// rest use initialDragUrl. For example, RIGHT without spineRightUrl but with isSwitch
            /// ends up on dragUrl.
            /// </summary>
            public void SetViewState(DragObjectViewState objViewState)
            {
                var baseData = creater.baseData;
                IOnlineRes url = baseData.initialDragUrl;
                if (baseData.isSwitch && objViewState == DragObjectViewState.IN_HOUSE && baseData.dragUrl != null)
                    url = baseData.dragUrl;
                else if (objViewState == DragObjectViewState.RIGHT && baseData.spineRightUrl != null)
                    url = baseData.spineRightUrl;
                else if (objViewState == DragObjectViewState.WRONG && baseData.spineWrongUrl != null)
                    url = baseData.spineWrongUrl; 
                else if (baseData.isSwitch && baseData.dragUrl != null)
                    url = baseData.dragUrl;
                

                // A child named tfIcon, if present, is moved to index 0 and kept. Every other
                // child is removed and disposed before the new art is added.
                var tfIcon = objView.asCom.GetChild("tfIcon");
                if (tfIcon!=null)
                {
                    objView.asCom.SetChildIndex(tfIcon,0);
                }
                objView.asCom.RemoveChildren(tfIcon != null ? 1 : 0,objView.asCom.numChildren-1, true);
                if (url.type != "spine")
                {
                    GLoader loader = UIObjectFactory.NewObject(ObjectType.Loader).asLoader;
                    loader.url = url.GetResourcePath();
                    objView.asCom.AddChild(loader);
                    loader.name = "icon";
                    objView.SetSize(loader.sourceWidth * baseData.scale , loader.sourceHeight * baseData.scale);
                    loader.autoSize = true;
                    loader.scale=new Vector2(baseData.scale ,baseData.scale);
                    // Set replaces any earlier handler, so the view is resized once, when the
                    // image's real size becomes known.
                    loader.onSizeChanged.Set(() =>
                    {
                        objView.SetSize(loader.sourceWidth * baseData.scale , loader.sourceHeight * baseData.scale);
                    });
                }else{
                    // The previous Spine element's asset loader is released before it is replaced.
                    if (spineEle != null)
                    {
                        spineEle.Dispose();
                        spineEle = null;
                    }

                    spineEle = new DragSpineElement(url.GetResourcePath());
                    spineEle.Name = "spine";
                    spineEle.AddToGObject(objView.asCom);
                    // The new Spine element has not loaded yet, so this sizes the view from the
                    // 100 x 100 placeholder box times scale.
                    objView.SetSize( spineEle.Width* baseData.scale,spineEle.Height * baseData.scale);
                    spineEle.SetScale(baseData.scale ,baseData.scale);
                    // Result states play once, and every other state loops.
                    bool loopPlay = objViewState != DragObjectViewState.RIGHT && objViewState != DragObjectViewState.WRONG;
                    spineEle.Play(null,loopPlay);
                }
            }

            public float GetSpineDuration()
            {
                // Returns 0 when there is no Spine element or track 0 is empty.
                if (spineEle != null && spineEle.CurrentTrackEntry != null)
                {
                    return spineEle.CurrentTrackEntry.Animation.Duration;
                }
                return 0;
            }

            public void PlayResultAnimation(bool right)
            {
                // The state change rebuilds the art, so the track entry read below belongs to the
                // new result animation.
                SetViewState(right ? DragObjectViewState.RIGHT : DragObjectViewState.WRONG);
                if (spineEle != null && spineEle.CurrentTrackEntry != null)
                {
                    // When the result animation completes, the item switches back to its in-house
                    // art.
                    spineEle.CurrentTrackEntry.Complete += trackEntry =>
                    {
                        SetViewState(DragObjectViewState.IN_HOUSE);
                    };
                }

                if (objView != null)
                {
                    var tfIcon = objView.asCom.GetChild("tfIcon");
                    if (tfIcon!=null)
                    {
                        // tfIcon is brought to the top so it shows above the result art.
                        objView.asCom.SetChildIndex(tfIcon,objView.asCom.numChildren-1);
                    }
                    objView.asCom.GetController("state").SetSelectedPage(right?"right":"wrong");
                }
            }
        }

        DragQuestionTemplate dragQuestion;

        public DragQuestionElement():base(nameof(DragQuestionElement))
        {
            // The game object name is the frame number at construction time.
            go.gameObjectName = Time.frameCount.ToString();
        }

        /// <summary>
        /// Grades every house in array order and marks each with a right or wrong icon. The answer
        /// is right only if every house is right. The rights list holds 1 or 0 per house and the
        /// answer list holds each house's ids. The feedback delay is the longest item animation
        /// among all houses.
        /// </summary>
        protected override bool OnAnswer()
        {
            bool finallyRight = true;
            List<int[]> answer = new List<int[]>();
            List<int> rights=new List<int>();
            var feedbackDuration = 0f;
            var houseResults = new bool[houseArray.Length];
            for (int i = 0; i < houseArray.Length; i++)
            {
                var house = houseArray[i];
                houseResults[i] = house.IsRight();
                house.PlayItemFeedbackAnimation(houseResults[i]);
                if (feedbackDuration < house.feedbackDuration)
                {
                    feedbackDuration = house.feedbackDuration;
                }
                
                if (houseResults[i])
                {
                    var rightIcon=UIPackage.CreateObject("Morton","RightWrongIcon").asCom;
                    house.houseView.asCom.AddChild(rightIcon);
                    // The icon's position is the house's width and height, which is its
                    // bottom-right corner in the house's own coordinates.
                    rightIcon.SetXY(house.houseView.width,house.houseView.height);
                    rightIcon.GetController("answer").selectedIndex=0;
                    var t0 = rightIcon.GetTransition("t0");
                    // The icon plays its transition once after a 1 second delay, then removes and
                    // disposes itself.
                    t0.Play(1,1f,() =>
                    {
                        rightIcon.parent.RemoveChild(rightIcon,true);
                    });
                    rights.Add(1);
                }
                else
                {
                    var wrongIcon=UIPackage.CreateObject("Morton","RightWrongIcon").asCom;
                    house.houseView.asCom.AddChild(wrongIcon);
                    wrongIcon.SetXY(house.houseView.width,house.houseView.height);
                    wrongIcon.GetController("answer").selectedIndex=1;
                    var t1 = wrongIcon.GetTransition("t1");
                    t1.Play(1,1f,() =>
                    {
                        wrongIcon.parent.RemoveChild(wrongIcon,true);
                    });
                    finallyRight = false;
                    rights.Add(0);
                }
                answer.Add(house.GetAnswer());
            }
            
            // The attempt count passed is the current wrong count plus one.
            _question.CommitAnswer(new DragQuestionAnswer(finallyRight,answer,rights,_wrongTimes+1),EventBuilder.EventType.QuestionEnd);
            SetBtnOkAvailable(false);
            _feedbackDelayDuration = feedbackDuration;
            return finallyRight;
        }

        /// <summary>
        /// Indexed like dragQuestion.hotAreas, and OnAnswer's per-house results follow the same
        /// order.
        /// </summary>
        DragQuestionElement.ObjectHouse[] houseArray = null;
        ObjectCreater[] objectCreaterArray = null;

        /// <summary>
        /// The source view that is hidden while its shadow is dragged. HotAreaOnDrop and OnDragEnd
        /// read its DragObject through data.
        /// </summary>
        GObject draggingObject;

        protected override void OnRender(Question question)
        {
            // A template of any other type leaves houseArray and objectCreaterArray as they were.
            objects.Clear();
            if(question.template is DragQuestionTemplate)
            {
                dragQuestion = question.template as DragQuestionTemplate;
                houseArray = new DragQuestionElement.ObjectHouse[dragQuestion.hotAreas.Length];
                int i = 0;
                // Hot areas are added to the container before the items, so item views end up
                // above them in child order.
                foreach (var area in dragQuestion.hotAreas)
                {
                    GObject hotAreaView=CreateHotArea(area);
                    hotAreaView.gameObjectName = "hotareaobj";

                    var house = new DragQuestionElement.ObjectHouse(area);
                    houseArray[i] = house;
                    house.houseView = hotAreaView;
                    i++;
                }

                objectCreaterArray = new ObjectCreater[dragQuestion.drags.Length];
                i = 0;

                foreach (var drag in dragQuestion.drags)
                {
                    // Creater ids are 1-based positions in the drags array. These are the item ids
                    // compared against each hot area's objectIds during grading.
                    ObjectCreater creater = new ObjectCreater(i+1, drag);
                    objectCreaterArray[i] = creater;
                    i++;
                    var createObj = creater.CreateObject();
                    if (createObj != null)
                    {
                        var dragObjView = CreateDragObjectView(createObj);
                        createObj.objView = dragObjView;
                        dragObjView.data = createObj;
                    }
                }
            }
        }


        /// <summary>
        /// Builds a draggable item view in the question container and registers it in _children and
        /// objects. OnRender and AddNewObject use it for tray items, and OnDragStart uses it for
        /// the drag shadow. fromHouse selects dragUrl for switchable items.
        /// </summary>
        GObject CreateDragObjectView(DragObject objData, bool fromHouse = false)
        {
            var dragObj = UIObjectFactory.NewObject(ObjectType.Component);
            go.asCom.AddChild(dragObj);
            _children.Add(dragObj);
            var baseData = objData.creater.baseData;
            dragObj.position = baseData.pos;
            var dragObjComp = dragObj.asCom;
            dragObjComp.opaque = false;
            dragObj.draggable = true;
            dragObj.onDragStart.Add(OnDragStart);
            IOnlineRes url = baseData.initialDragUrl;
            if (baseData.isSwitch && fromHouse)
                url = baseData.dragUrl;
            
            if (url.type != "spine")
            {
                GLoader loader =  UIObjectFactory.NewObject(ObjectType.Loader).asLoader;
                loader.url = url.GetResourcePath();
                dragObjComp.AddChild(loader);
                loader.name = "icon";
                dragObj.SetSize(loader.sourceWidth * baseData.scale , loader.sourceHeight * baseData.scale);
                loader.autoSize = true;
                loader.scale=new Vector2(baseData.scale ,baseData.scale);
                loader.onSizeChanged.Set(() =>
                {
                    dragObj.SetSize(loader.sourceWidth * baseData.scale , loader.sourceHeight * baseData.scale);
                });
            }else{
                DragSpineElement dragSpineElement = new DragSpineElement(url.GetResourcePath());
                dragSpineElement.Name = "spine";
                dragSpineElement.AddToGObject(dragObjComp);
                dragObj.SetSize( dragSpineElement.Width* baseData.scale,dragSpineElement.Height * baseData.scale);
                dragSpineElement.SetScale(baseData.scale ,baseData.scale);
                // Passing null plays the first animation of the skeleton, looped.
                dragSpineElement.Play(null,true);
            }
            objects.Add(dragObj);
            return dragObj;
        }

        /// <summary>
        /// Every view made by CreateDragObjectView, including drag shadows. SetObjectsDraggable
        /// walks this list.
        /// </summary>
        List<GObject> objects = new List<GObject>();

        void SetObjectsDraggable(bool draggable,GObject excludeObj)
        {
            foreach (var obj in objects)
            {
                // Views that have been removed from their parent are skipped.
                if (obj != null && obj.parent != null && excludeObj!=obj)
                {
                    obj.draggable = draggable;
                }
            }
        }

        void OnDragStart(EventContext context)
        {
            // Stops FairyGUI from dragging the item itself, because the shadow from
            // DravilixDragDropManager is dragged instead.
            context.PreventDefault();

            GObject obj = (GObject)context.sender;
            SetObjectsDraggable(false, obj);
            obj.visible = false;
            draggingObject = obj;
            
            DragObject dragObjData = draggingObject.data as DragObject;
            // An item taken from a house gets its in-house art on the shadow when the entry is
            // switchable.
            var dragAgent = CreateDragObjectView(dragObjData, dragObjData.magneticPoint != null);
            DravilixDragDropManager.inst.AddShadow(dragAgent);
            DravilixDragDropManager.inst.StartDrag(null, null, 0, -1);
            dragAgent.SetPivot(0.5f, 0.5f, true);
            dragAgent.SetXY(0,0);
            Vector2 scale = Vector2.one;
            GObject current = obj;
            // Multiplies the scale of the item and of each ancestor whose parent is not named
            // GRoot. For an item at 1 inside a house at 0.5, whose parent's parent is GRoot, the
            // shadow gets 0.5.
            while (current.parent!=null && current.parent.name!="GRoot")
            {
                scale.x *= current.scaleX;
                scale.y *= current.scaleY;
                current = current.parent;
            }
            DravilixDragDropManager.inst.dragAgent.scale =scale;
            DravilixDragDropManager.inst.dragAgent.onDragEnd.Add(OnDragEnd);
            var house = dragObjData.magneticPoint?.house;
            // The slot is freed before any drop, so the item can be dropped back into the same
            // house. A MULTIPLE house also closes the gap.
            dragObjData.RemoveFromHouse();
            // Clearing the placeholder lets the creater spawn a replacement tray item when the
            // drag ends.
            if (dragObjData.creater.GetPlaceHolder() == dragObjData) dragObjData.creater.RemovePlaceHolder(dragObjData);//这里可能被处理过了
            // A switchable house that is left empty goes back to its initial picture. This relies
            // on the icon child, which CreateHotArea only builds when initialPicUrl is set.
            if (house != null && house.baseData.isSwitch && house.houseView != null && !house.HaveDragObject())
            {
                house.houseView.asCom.GetChild("icon").asLoader.url = house.baseData.initialPicUrl.GetResourcePath();
            }
            for (int i = 0; i < houseArray.Length; i++) {//拖拽物体时将热区area显示为蓝色
                houseArray[i].SetHotAreaBoxVisible(true);
            }
        }

        void OnDragEnd(EventContext context)
        {
            for (int i = 0; i < houseArray.Length; i++) {//拖拽结束时将热区area恢复
                houseArray[i].SetHotAreaBoxVisible(false);
            }
            // The handler is added on every drag start, so it removes itself here to avoid piling
            // up.
            DravilixDragDropManager.inst.dragAgent.onDragEnd.Remove(OnDragEnd);

            GObject obj = (GObject)context.sender;
            SetObjectsDraggable(true, obj);
            if (draggingObject != null)
            {
                draggingObject.visible = true;
                DragObject dragObjData = draggingObject.data as DragObject;
                // This relies on HotAreaOnDrop having already set magneticPoint when the item
                // landed in a slot. An item with no slot is destroyed.
                if (dragObjData.magneticPoint == null) {//如果不是被房子盛住的
                    RemovDragObject(dragObjData);//销毁这个物体
                }
                // Asks the creater for a replacement. This yields nothing while a placeholder
                // exists or the maximum is reached.
                AddNewObject(dragObjData.creater);
            }

            //判断数据是否为空
            bool isAnything = false;
            // The OK button is enabled only while at least one house holds an item.
            for (int i = 0; i < houseArray.Length; i++)
            {
                var ans = houseArray[i].GetAnswer();
                if(ans.Length > 0)
                {
                    isAnything = true;
                    break;
                }
            }
            SetBtnOkAvailable(isAnything);
        }

        /// <summary>
        /// 创建下一个新的被拖拽物体
        /// </summary>
        void AddNewObject(ObjectCreater creater)
        {
            // Returns null when a placeholder exists or the maximum is reached, and then no view
            // is built.
            var data = creater.CreateObject();
            if (data != null)
            {
                var dragObjView = CreateDragObjectView(data);
                data.objView = dragObjView;
                dragObjView.data = data;
            }
        }

        /// <summary>
        /// 销毁物体
        /// </summary>
        void RemovDragObject(DragObject dragObjData)
        {
            // Frees the item's place under the creater's maximum, disposes its view and removes
            // that view from the drag-toggle list.
            dragObjData.RemoveFromCreater();
            if(dragObjData.objView!= null)
            {
                dragObjData.objView.parent.RemoveChild(dragObjData.objView, true);
                objects.Remove(dragObjData.objView);
            }
        }

        void HotAreaOnDrop(EventContext context)
        {
            // Ignores drops that did not start with OnDragStart.
            if (draggingObject == null) return;
            DragObject dragObjData = draggingObject.data as DragObject;
            GObject target = context.sender as GObject;
            foreach (var house in houseArray)
            {
                // The sender is matched to a house by reference to its view.
                if (house.houseView == target)
                {
                    if (house.baseData.isSwitch) {//若热区被设置为可切换且是物体，设置其初始图片为其切换的图片
                        house.houseView.asCom.GetChild("icon").asLoader.url = house.baseData.picUrl.GetResourcePath();
                    }
                    // An evicted item is destroyed and its creater may spawn a replacement. When
                    // the dropped item itself comes back, the house was full, and OnDragEnd
                    // destroys it because its magneticPoint is still null.
                    DragObject needRemove = house.EnterHouse(dragObjData);
                    if (needRemove != null && needRemove != dragObjData)//可能会把原本的item顶掉
                    {
                        RemovDragObject(needRemove);
                        AddNewObject(needRemove.creater);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// The house component uses its centre as the anchor. For example, pos (100,50) with a box
        /// of 80 x 40 places it at (140,70). It gets an image child named icon when initialPicUrl
        /// is set, and an invisible graph otherwise.
        /// </summary>
        GObject CreateHotArea(DragQuestionTemplate.HotArea hotArea)
        {
            GComponent house=UIObjectFactory.NewObject(ObjectType.Component).asCom;
            house.position = hotArea.pos + new Vector2(hotArea.displayBoxWidth / 2.0f, hotArea.displayBoxHeight / 2.0f);
            house.onDrop.Add(HotAreaOnDrop);
            go.asCom.AddChild(house);
            _children.Add(house);
            house.pivot = Vector2.one * 0.5f;
            house.pivotAsAnchor = true;

            house.SetSize(hotArea.displayBoxWidth, hotArea.displayBoxHeight);
            if(hotArea.initialPicUrl != null) {
                var boxImage = UIObjectFactory.NewObject(ObjectType.Loader).asLoader;
                boxImage.url = hotArea.initialPicUrl.GetResourcePath();
                boxImage.autoSize = true;
                boxImage.name = "icon";
                house.AddChild(boxImage);
                boxImage.pivot = Vector2.one * 0.5f;
                boxImage.pivotAsAnchor = true;
                boxImage.position = new Vector2(hotArea.displayBoxWidth / 2.0f, hotArea.displayBoxHeight / 2.0f);   
            } else {
                var boxGraph = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
                boxGraph.SetSize(hotArea.displayBoxWidth, hotArea.displayBoxHeight);
                boxGraph.shape.DrawRect(0, Color.white, Color.gray);
                // Alpha 0 keeps the rectangle invisible while it still fills the house area.
                boxGraph.alpha = 0;
                boxGraph.pivot = Vector2.one * 0.5f;
                boxGraph.pivotAsAnchor = true;
                boxGraph.position = new Vector2(hotArea.displayBoxWidth / 2.0f, hotArea.displayBoxHeight / 2.0f);
                house.AddChild(boxGraph);
            }
            return house;
        }
        
        GObject CreateMagneticHelpView(GObject house, DragQuestionTemplate.QuestionDragAdsorptionArea adsorptionArea)
        {
            var helper = UIObjectFactory.NewObject(ObjectType.Component);
            house.asCom.AddChild(helper);
            // Subtracting the anchored centre and adding half the size converts to house-local
            // coordinates. For example, a house centred at (140,70) of size 80 x 40 with a slot at
            // (120,60) gives (20,10).
            helper.position = adsorptionArea.pos - new Vector2(house.position.x, house.position.y) + house.size / 2;
            var graphSelect = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
            graphSelect.shape.DrawRect(1, Color.red, new Color32(0,255,255,100));

            // The outline follows the helper's size, which is set after this line.
            graphSelect.AddRelation(helper,RelationType.Size);
            helper.asCom.AddChild(graphSelect);
            graphSelect.touchable = false;
            helper.SetSize(adsorptionArea.width, adsorptionArea.height);
            
            return helper;
        }

        public override void RemoveFromStage()
        {
            base.RemoveFromStage();
            // Drops the reference so a later drop event cannot act on the view after the element
            // leaves the stage.
            draggingObject = null;
        }

    }
}
