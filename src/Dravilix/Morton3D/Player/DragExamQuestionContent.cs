/*
 * Runs a drag-and-drop exam question. Each template hot area becomes a drop target (a "house"),
 * and each drag entry becomes a creator that keeps one draggable view waiting at its position.
 * Dragging hides the original and hands a tinted clone to DravilixDragDropManager. On drop,
 * HotAreaOnDrop puts the data into the matching house, and OnDragEnd destroys an object left
 * outside every house and asks its creator for a replacement. View and data point at each other
 * (view.data and data.objView), and the objects list holds the views so their draggability can be
 * switched together. Restoring a previous answer and showing the correct one both map 1-based
 * creator numbers to objectCreaterArray and place objects through AddObjectToHouse.
 */
using FairyGUI;
using Dravilix.Morton3D.Player.Config;
using Scripts.Hotfix;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dravilix.Morton3D.Player
{
    public class DragExamQuestionContent : ExamQuestionContent
    {
        /// <summary>
        /// Set in OnRender by casting the question template; stays null when the template is
        /// another type.
        /// </summary>
        DragQuestionTemplate dragQuestion;
        /// <summary>
        /// One house per template hot area, in the same order, so index i matches hotAreas[i] and
        /// the answer list for house i.
        /// </summary>
        DragQuestionElement.ObjectHouse[] houseArray = null;
        /// <summary>
        /// The creator at index i carries number i + 1, and answer arrays hold those numbers, hence
        /// the "- 1" on each lookup.
        /// </summary>
        DragQuestionElement.ObjectCreater[] objectCreaterArray = null;
        /// <summary>
        /// Views built by CreateDragObjectView, drag clones included; RemoveDragObject takes
        /// entries out and OnRender clears the list.
        /// </summary>
        List<GObject> objects = new List<GObject>();
        List<GComponent> markIcons = new List<GComponent>();
        /// <summary>
        /// The hidden original view while a drag runs; HotAreaOnDrop does nothing while it is null,
        /// and OnDragEnd and Dispose reset it.
        /// </summary>
        GObject draggingObject;

        protected override string TAG => "DragExamQuestionContent";

        public DragExamQuestionContent(GComponent root, Question question, EQuestionContentMode mode) : base(root, question, mode)
        {
        }

        public override string NoAnswerHintText => "请先作答";

        /// <summary>
        /// Clearing draggingObject makes any drop that arrives afterwards stop at HotAreaOnDrop's
        /// null check.
        /// </summary>
        public override void Dispose(bool sendEnd = true)
        {
            base.Dispose(sendEnd);
            draggingObject = null;
        }

        /// <summary>
        /// Builds a view at the creator's base position and adds it to objects; callers that keep
        /// the view link view.data and objData.objView themselves. An image gets a loader, and the
        /// view's size is the source size times baseData.scale, so a 100x60 image at scale 0.5
        /// gives a 50x30 view, applied again whenever the loader's size changes. A "spine" entry
        /// gets a looping spine element sized the same way. Views cannot be touched in answer mode,
        /// so nothing can be dragged then.
        /// </summary>
        GObject CreateDragObjectView(DragQuestionElement.DragObject objData, bool fromHouse = false)
        {
            string objName = "DragObjectContainer";
            // Only the Default layout uses the plain container; every other layout uses the FunC
            // one.
            if(_layOutType == Config.Question.LayOutType.Default) objName = "DragObjectContainer";
            else objName = "DragObjectContainer_FunC";
            GObject dragObj = UIPackage.CreateObject("Morton", objName).asCom;
            content.AddChild(dragObj);

            var baseData = objData.creater.baseData;

            dragObj.position = baseData.pos;
            dragObj.asCom.opaque = false;
            dragObj.draggable = true;
            dragObj.onDragStart.Add(OnDragStart);
            dragObj.touchable = !isAnswerMode;
            var dragUrl = baseData.initialDragUrl;
            if (dragUrl.type != "spine")
            {
                GLoader loader = UIObjectFactory.NewObject(ObjectType.Loader).asLoader;
                loader.url = dragUrl.GetResourcePath();
                dragObj.asCom.AddChild(loader);
                loader.name = "icon";
                dragObj.SetSize(
                    loader.sourceWidth * baseData.scale,
                    loader.sourceHeight * baseData.scale
                );
                loader.autoSize = true;
                loader.scale = new Vector2(baseData.scale, baseData.scale);
                loader.onSizeChanged.Set(() =>
                {
                    dragObj.SetSize(
                        loader.sourceWidth * baseData.scale,
                        loader.sourceHeight * baseData.scale
                    );
                });
            }
            else
            {
                DragQuestionElement.DragSpineElement spineElement = new DragQuestionElement.DragSpineElement(
                    dragUrl.GetResourcePath()
                );
                spineElement.Name = "spine";
                spineElement.AddToGObject(dragObj.asCom);
                dragObj.SetSize(spineElement.Width * baseData.scale, spineElement.Height * baseData.scale);
                
                spineElement.SetScale(baseData.scale, baseData.scale);
                spineElement.Play(null, true);
            }
            objects.Add(dragObj);
            // The name holds whole seconds since startup, so views made within the same second get
            // the same name.
            dragObj.gameObjectName = "dragObj_" + ((int)Time.realtimeSinceStartup);
            return dragObj;
        }

        /// <summary>
        /// Skips views that are null or have no parent, and the view passed as excludeObj.
        /// </summary>
        void SetObjectsDraggable(bool draggable, GObject excludeObj)
        {
            foreach (var item in objects)
            {
                if (item != null && item.parent != null && excludeObj != item)
                {
                    item.draggable = draggable;
                }
            }
        }

        /// <summary>
        /// PreventDefault keeps FairyGUI from moving the original. The original is hidden instead,
        /// and a clone 10% larger with its icon tinted #CCCCCC goes to the drag manager as the
        /// visual. All other views stay locked until OnDragEnd, so only one drag runs at a time.
        /// </summary>
        void OnDragStart(EventContext context)
        {
            context.PreventDefault();
            GObject obj = context.sender as GObject;
            SetObjectsDraggable(false, obj);
            obj.visible = false;
            var stateCtrl = obj.asCom.GetController("state");
            stateCtrl?.SetSelectedPage("normal");

            draggingObject = obj;

            DragQuestionElement.DragObject objData = draggingObject.data as DragQuestionElement.DragObject;
            GObject clonedObj = CreateDragObjectView(objData, objData.magneticPoint != null);
            clonedObj.scale *= 1.1f;
            var icon = clonedObj.asCom.GetChild("icon");
            if (icon != null && icon is GLoader)
            {
                Color color;
                ColorUtility.TryParseHtmlString("#CCCCCC", out color);
                icon.asLoader.color = color;
            }
            DravilixDragDropManager.inst.Cancel();
            DravilixDragDropManager.inst.AddShadow(clonedObj);
            DravilixDragDropManager.inst.StartDrag(null, null, 0, context.inputEvent.touchId);
            // With its pivot as anchor at the centre, SetXY(0, 0) puts the clone's centre at its
            // parent's origin.
            clonedObj.SetPivot(0.5f, 0.5f, true);
            clonedObj.SetXY(0, 0);
            // Multiplies the scales of obj and its ancestors below GRoot, so the agent shows the
            // object at its on-screen size: obj 1.0 inside content scaled 0.8 inside a panel
            // scaled 0.5 gives 0.4.
            Vector2 fgScale = new Vector2(1.0f, 1.0f);
            GObject t = obj;
            while (t.parent != null && t.parent.name != "GRoot")
            {
                fgScale.x *= t.scaleX;
                fgScale.y *= t.scaleY;
                t = t.parent;
            }
            DravilixDragDropManager.inst.dragAgent.scale = fgScale;
            // Added once per drag; OnDragEnd removes it first thing, so handlers do not pile up.
            DravilixDragDropManager.inst.dragAgent.onDragEnd.Add(OnDragEnd);

            // The house is read before RemoveFromHouse runs.
            DragQuestionElement.ObjectHouse fromHouse = objData.magneticPoint?.house;
            objData.RemoveFromHouse(true);
            // An object that is picked up stops being its creator's placeholder.
            if (objData.creater.GetPlaceHolder() == objData) objData.creater.RemovePlaceHolder(objData);
            // A switching house left empty goes back to its initial picture.
            if (fromHouse != null && fromHouse.baseData.isSwitch && fromHouse.houseView != null && !fromHouse.HaveDragObject())
            {
                fromHouse.houseView.asCom.GetChild("icon").asLoader.url = fromHouse.baseData.initialPicUrl.GetResourcePath();
            }

            // Each house shows its hot-area box during the drag; non-Default layouts use a blue
            // filled box with a 2-pixel border.
            foreach (var house in houseArray)
            {
                if(_layOutType == Config.Question.LayOutType.Default)
                {
                    house.SetHotAreaBoxVisible(true);
                }
                else
                {
                    house.SetHotAreaBoxVisible(true, "#E3ECFCFF", 2, "#5390FFFF");
                }
            }
        }

        /// <summary>
        /// Ends a drag. It unhooks itself and removes the shadow, hides the house boxes, unlocks
        /// the other views and shows the original again. An original whose data got no magnetic
        /// point was not placed in a house and is destroyed. IsAnswerReady then becomes true as
        /// soon as any house's answer has at least one entry.
        /// </summary>
        void OnDragEnd(EventContext context)
        {
            DravilixDragDropManager.inst.dragAgent.onDragEnd.Remove(OnDragEnd);
            DravilixDragDropManager.inst.RemoveShadow();
            // When content is null nothing else is touched; the drag manager has already been
            // released above.
            if (content == null) return;

            foreach (var item in houseArray)
            {
                item.SetHotAreaBoxVisible(false);
            }

            GObject obj = context.sender as GObject;
            SetObjectsDraggable(true, obj);

            if (draggingObject != null)
            {
                draggingObject.visible = true;
                var objData = draggingObject.data as DragQuestionElement.DragObject;
                if (objData.magneticPoint == null)
                {
                    RemoveDragObject(objData);
                }

                draggingObject = null;
                // Whether the object was placed or destroyed, the creator is asked for a new one;
                // a null from CreateObject adds no view.
                AddNewObject(objData.creater);
            }

            bool isReady = false;
            for (int i = 0; i < houseArray.Length; i++)
            {
                var answer = houseArray[i].GetAnswer();
                if (answer.Length > 0)
                {
                    isReady = true;
                    break;
                }
            }
            IsAnswerReady = isReady;
        }

        /// <summary>
        /// Asks the creator for the next object's data. If it returns one, builds the view and
        /// links both ways, which OnDragStart (view.data) and RemoveDragObject (objView) depend on.
        /// </summary>
        void AddNewObject(DragQuestionElement.ObjectCreater creater)
        {
            var objData = creater.CreateObject();
            if (objData != null)
            {
                var view = CreateDragObjectView(objData);
                objData.objView = view;
                view.data = objData;
            }
        }

        /// <summary>
        /// Detaches the data from its creator, then removes and disposes its view and takes it out
        /// of objects.
        /// </summary>
        void RemoveDragObject(DragQuestionElement.DragObject dragObjData)
        {
            dragObjData.RemoveFromCreater();
            if (dragObjData.objView != null)
            {
                dragObjData.objView.parent.RemoveChild(dragObjData.objView, true);
                objects.Remove(dragObjData.objView);
            }
        }

        /// <summary>
        /// Drop handler on each house view. The house is found by comparing view references. A
        /// switching house with a picUrl shows that picture. EnterHouse returns the object pushed
        /// out, if any, and that object is destroyed and replaced at its creator. When it returns
        /// null or the dropped object itself, nothing more happens.
        /// </summary>
        void HotAreaOnDrop(EventContext context)
        {
            HotLog.LogTrack(TAG, "HotAreaOnDrop function begin");

            if (draggingObject == null) 
            {
                HotLog.LogTrack(TAG, "HotAreaOnDrop draggingObject is null");
                return;
            }

            var draggingObjData = draggingObject.data as DragQuestionElement.DragObject;
            //根据传入的data得到对应的地块
            var houseView = context.sender as GObject;
            foreach (var house in houseArray)
            {
                //如果其在这个地块内
                if (house.houseView == houseView)
                {
                    //是否被交换
                    if (house.baseData.isSwitch && house.baseData.picUrl != null)
                    {
                        house.houseView.asCom.GetChild("icon").asLoader.url = house.baseData.picUrl.GetResourcePath();
                    }
                    //将其加入到其中的磁吸点中
                    DragQuestionElement.DragObject outObj = house.EnterHouse(draggingObjData);
                    //替换对象的情况
                    if (outObj != null && outObj != draggingObjData)
                    {
                        RemoveDragObject(outObj);
                        AddNewObject(outObj.creater);
                    }
                    break;
                }
            }

            HotLog.LogTrack(TAG, "HotAreaOnDrop function end");
        }

        /// <summary>
        /// Builds a house's drop target. hotArea.pos is the box's top-left corner, and the view is
        /// anchored at its centre, so pos (100,50) with an 80x40 box gives position (140,70). The
        /// centred child is either the initial picture named "icon", which switching houses swap,
        /// or a fully transparent rectangle of the box's size.
        /// </summary>
        GObject CreateHotArea(DragQuestionTemplate.HotArea hotArea)
        {
            var houseView = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            houseView.position = hotArea.pos + new Vector2(hotArea.displayBoxWidth / 2f, hotArea.displayBoxHeight / 2f);
            houseView.onDrop.Add(HotAreaOnDrop);
            content.AddChild(houseView);
            houseView.pivot = Vector2.one * 0.5f;
            houseView.pivotAsAnchor = true;
            houseView.SetSize(hotArea.displayBoxWidth, hotArea.displayBoxHeight);
            if (hotArea.initialPicUrl != null)
            {
                GLoader picView = UIObjectFactory.NewObject(ObjectType.Loader).asLoader;
                picView.url = hotArea.initialPicUrl.GetResourcePath();
                picView.autoSize = true;
                picView.name = "icon";
                houseView.AddChild(picView);
                picView.pivot = Vector2.one * 0.5f;
                picView.pivotAsAnchor = true;
                picView.position = new Vector2(hotArea.displayBoxWidth / 2f, hotArea.displayBoxHeight / 2f);
            }
            else
            {
                GGraph shapeView = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
                shapeView.SetSize(hotArea.displayBoxWidth, hotArea.displayBoxHeight);
                shapeView.shape.DrawRect(0, Color.white, Color.gray);
                shapeView.alpha = 0;
                shapeView.pivot = Vector2.one * 0.5f;
                shapeView.pivotAsAnchor = true;
                shapeView.position = new Vector2(hotArea.displayBoxWidth / 2f, hotArea.displayBoxHeight / 2f);
                houseView.AddChild(shapeView);
            }
            return houseView;
        }

        /// <summary>
        /// Draws an adsorption area inside a house as a red-bordered, half-transparent cyan
        /// rectangle. house.position is the house's centre, so subtracting it and adding half the
        /// size turns template coordinates into house-local ones: a house at (140,70) of size 80x40
        /// and an area at (110,60) give (10,10). The rectangle follows the view's size through the
        /// relation and ignores touches.
        /// </summary>
        GObject CreateMagneticHelpView(GObject house, DragQuestionTemplate.QuestionDragAdsorptionArea adsorptionArea)
        {
            var view = UIObjectFactory.NewObject(ObjectType.Component);
            house.asCom.AddChild(view);
            view.position = adsorptionArea.pos - new Vector2(house.position.x, house.position.y) + house.size / 2;
            GGraph shapeView = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
            shapeView.shape.DrawRect(1, Color.red, new Color32((byte)0, (byte)255, (byte)255, (byte)100));
            shapeView.AddRelation(view, RelationType.Size);
            view.asCom.AddChild(shapeView);
            shapeView.touchable = false;
            view.SetSize(adsorptionArea.width, adsorptionArea.height);
            return view;
        }


        /// <summary>
        /// Places the creator's waiting object (createdObjects[0]) into the house without a drag.
        /// It uses the same picture swap and displacement handling as HotAreaOnDrop, then spawns a
        /// new object at the creator. Does nothing when the creator has no created object.
        /// </summary>
        void AddObjectToHouse(DragQuestionElement.ObjectCreater creater, DragQuestionElement.ObjectHouse house)
        {
            if (creater.createdObjects.Count > 0)
            {
                var objData = creater.createdObjects[0];
                if (house.baseData.isSwitch && house.baseData.picUrl != null)
                {
                    house.houseView.asCom.GetChild("icon").asLoader.url = house.baseData.picUrl.GetResourcePath();
                }
                DragQuestionElement.DragObject outObjData = house.EnterHouse(objData);
                if (outObjData != null && outObjData != objData)
                {
                    RemoveDragObject(outObjData);
                    AddNewObject(outObjData.creater);
                }
                AddNewObject(creater);
            }
        }

        /// <summary>
        /// Removes and disposes each mark icon, then empties the list.
        /// </summary>
        void RemoveAllMarkIcons()
        {
            foreach (var item in markIcons)
            {
                item.parent.RemoveChild(item, true);
            }
            markIcons.Clear();
        }

        /// <summary>
        /// Builds the question. Houses and creators get 1-based numbers in their gameObjectName,
        /// and each creator spawns its first object. A previous answer is restored by placing the
        /// creators listed in Answer[i] into house i, in listed order. In answer mode, checking
        /// starts right away.
        /// </summary>
        protected override void OnRender()
        {
            content.gameObjectName = Time.frameCount.ToString();
            objects.Clear();
            //绘制地块
            if (question.template is DragQuestionTemplate)
            {
                dragQuestion = question.template as DragQuestionTemplate;
                houseArray = new DragQuestionElement.ObjectHouse[dragQuestion.hotAreas.Length];
                var tritemCount = 0;
                foreach (var hotArea in dragQuestion.hotAreas)
                {
                    GObject houseView = CreateHotArea(hotArea);
                    var house = new DragQuestionElement.ObjectHouse(hotArea);
                    houseArray[tritemCount] = house;
                    house.houseView = houseView;
                    tritemCount++;
                    houseView.gameObjectName = string.Format("ht_hotAreaObj_{0}", tritemCount);
                    house.CreateDefaultMagneticPointView(_layOutType);
                }

                //绘制对象创建者
                objectCreaterArray = new DragQuestionElement.ObjectCreater[dragQuestion.drags.Length];
                tritemCount = 0;
                foreach (var drag in dragQuestion.drags)
                {
                    // Creator numbers start at 1 to match the values in answer arrays.
                    DragQuestionElement.ObjectCreater creater = new DragQuestionElement.ObjectCreater((tritemCount + 1), drag);
                    objectCreaterArray[tritemCount] = creater;
                    tritemCount++;
                    var objData = creater.CreateObject();
                    if (objData != null)
                    {
                        var view = CreateDragObjectView(objData);
                        objData.objView = view;
                        view.data = objData;
                        view.gameObjectName = string.Format("ht_dragObj_{0}", tritemCount);
                    }
                }
            }

            DragQuestionAnswer lastAnswer = null;
            if (question.LastAnswer != null) lastAnswer = question.LastAnswer as DragQuestionAnswer;
            if (lastAnswer != null)
            {
                for (int i = 0; i < houseArray.Length; i++)
                {
                    var house = houseArray[i];
                    // Answer[i] needs an entry for each house; its values are creator numbers, so
                    // {2,3} places the waiting objects of creators 2 and 3 into house i.
                    int[] indics = lastAnswer.Answer[i];
                    foreach (var item in indics)
                    {
                        var creater = objectCreaterArray[item - 1];
                        AddObjectToHouse(creater, house);
                    }
                }
            }

            if (isAnswerMode) BeginCheckAnswer();
        }

        /// <summary>
        /// Commits one status per house, 1 for right and 0 for wrong. isRight stays true only if
        /// every house is right, and also when there are no houses. _answerCount goes up before the
        /// commit, so the first commit carries 1.
        /// </summary>
        public override void OnAnswer(EventBuilder.EventType eventType)
        {
            bool[] isRightItem = new bool[houseArray.Length];
            bool isRight = true;
            List<int[]> answers = new List<int[]>();
            List<int> status = new List<int>();
            for (int i = 0; i < houseArray.Length; i++)
            {
                var house = houseArray[i];
                isRightItem[i] = house.IsRight();
                if (isRightItem[i] == false)
                {
                    isRight = false;
                    status.Add(0);
                }
                else
                {
                    status.Add(1);
                }
                answers.Add(house.GetAnswer());
            }
            _answerCount++;
            question.CommitAnswer(new DragQuestionAnswer(isRight, answers, status, _answerCount), eventType);
        }

        /// <summary>
        /// Plays each house's feedback and sets feedbackDelayDuration to the longest house
        /// duration: houses taking 0.5 and 1.2 give 1.2, and no houses give 0.
        /// </summary>
        public override void BeginCheckAnswer()
        {
            bool[] isRightItem = new bool[houseArray.Length];
            float feedbackDuration = 0;
            for (int i = 0; i < houseArray.Length; i++)
            {
                var house = houseArray[i];
                isRightItem[i] = house.IsRight();
                house.PlayItemFeedbackAnimation(isRightItem[i]);
                if (feedbackDuration < house.feedbackDuration) feedbackDuration = house.feedbackDuration;
            }
            feedbackDelayDuration = feedbackDuration;
        }

        public override void EndCheckAnswer()
        {
            RemoveAllMarkIcons();
        }

        /// <summary>
        /// Builds the same per-house result as OnAnswer without committing it or changing
        /// _answerCount.
        /// </summary>
        public override BaseQuestionAnswer GetAnswerEx()
        {
            bool[] isRightItem = new bool[houseArray.Length];
            bool isRight = true;
            List<int[]> answers = new List<int[]>();
            List<int> status = new List<int>();
            for (int i = 0; i < houseArray.Length; i++)
            {
                var house = houseArray[i];
                isRightItem[i] = house.IsRight();
                if (isRightItem[i] == false)
                {
                    isRight = false;
                    status.Add(0);
                }
                else
                {
                    status.Add(1);
                }
                answers.Add(house.GetAnswer());
            }
            return new DragQuestionAnswer(isRight, answers, status, _answerCount);
        }

        /// <summary>
        /// Shows the correct answer. Every house is emptied first, with each removed object
        /// destroyed and respawned at its creator. Houses are then filled in dragType order, and
        /// all views are locked. An exception is only logged with its message.
        /// </summary>
        protected override void OnSetAnswer()
        {
            try
            {
                foreach (var house in houseArray)
                {
                    foreach (var point in house.points)
                    {
                        if (point.dragObject != null)
                        {
                            var objData = point.dragObject;
                            objData.RemoveFromHouse(false);
                            RemoveDragObject(objData);
                            AddNewObject(objData.creater);
                        }
                    }
                }

                // OrderBy is stable, so houses with the same dragType keep template order; a house
                // whose dragType sorts lower is filled first, and its creators then count as
                // already used.
                var sortedHouse = houseArray.OrderBy(n => n.baseData.dragType).ToArray();

                List<int> addedDragItems = new List<int>(); //保存已添加的元素，host添加到任意放置的地块，避免重复添加
                for (int i = 0; i < sortedHouse.Length; i++)
                {
                    var house = sortedHouse[i];

                    // A house that is not ANY receives every creator in its right answer.
                    if(house.baseData.dragType != DragQuestionTemplate.HotArea.DragType.ANY)
                    {  
                        var answerArr = house.GetRightAnswer();
                        foreach (var item in answerArr)
                        {
                            addedDragItems.Add(item);
                            var creater = objectCreaterArray[item - 1];
                            creater.placeHolder = null;
                            AddObjectToHouse(creater, house);
                        }
                    }
                    else
                    {
                        var answerArr = house.GetRightAnswer();
                        List<int> objIndics = new List<int>();
                        List<int> addedIndics = new List<int>();
                        List<int> newAddIndics = new List<int>();
                        
                        foreach (var item in answerArr)
                        {
                            if (addedDragItems.Contains(item))
                            {
                                addedIndics.Add(item);
                            }
                            else
                            {
                                newAddIndics.Add(item);
                            }
                        }
                        // Unused creators come first, then used ones, and only as many as there
                        // are adsorption areas get placed: with 2 areas, answer [3,1,4] and
                        // creator 1 already used, the list [3,4,1] places 3 and 4.
                        objIndics.AddRange(newAddIndics);
                        objIndics.AddRange(addedIndics);
                        var adsorptionAreas = house.baseData.adsorptionAreas;
                        for(int j=0;j< adsorptionAreas.Length; j++)
                        {
                            if(j < objIndics.Count)
                            {
                                addedDragItems.Add(objIndics[j]);
                                var creater = objectCreaterArray[objIndics[j] - 1];
                                creater.placeHolder = null;
                                AddObjectToHouse(creater, house);
                            }
                        }

                    }
                }
                
                // After the answer is shown, no view can be dragged.
                foreach (var item in objects)
                {
                    item.draggable = false;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(TAG + " OnSetAnswer " + e.Message);
            }
        }

    }
}
