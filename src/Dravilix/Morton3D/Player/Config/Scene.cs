/*
 * Turns one scene config into a playable scene. The constructor reads the common fields and
 * switches on senseType; AnimationInteraction scenes also create their scene objects, listen
 * events and auto-run command. Build must run after construction. It assembles the init behaviour
 * tree (fade out, begin, reset events, per-object init, auto logic, fade in, init event) and
 * builds every listen Event. Each Event wires its variables to a share-node skip tree, a device
 * check, or a scene object's event. Enter and Exit load and unload the objects' elements. As an
 * IActionObject, the scene reports active time and any vote selections as event data.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Dravilix.Morton3D.Runtime;
using VeryFS.BehaviorTree.Runtime;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using Dravilix.Morton3D.Player.Config;
using VeryFS.Framework.Runtime;

namespace Dravilix.Morton3D.Player.Config
{
    public class Scene : IActionObject
    {
        public enum PageType
        {
            Video,  // 视屏类型(全屏)
            Dialog, // 对话
            Stage,  // 舞台
        }

        public enum LandscapeType
        {
            Horizontal, // 横屏
            Vertical,   // 竖屏
        }

        public enum EnterType
        {
            Start,  // 开始
            Jump,   // 跳转
            Auto,   // 自动
        }

        public string type;    // 类型
        public int id;     // id
        public string name;// 名称
        public PageType pageType; // 页面类型
        public string subPageType;// 子页面类型
        public string subPageName;// 子页面名称
        public string skin;    // 皮肤包名（舞台页面使用）
        public bool isRefresh; // 是否刷新
        public bool isBack;    // 是否可以点击后翻按钮回退
        public bool isIM;  // 是否是im课（如果课是im模式，课上大部分玩法在生命周期里播完，不可以重复开启和播放）
        public IMShow enableIMShow;  // 是否开启2培生课程不播放已经播放过的页面（和达直播环境不需要此功能，暂时配置控制）
        public struct IMShow
        {
            public bool isValid;
            public bool value;
        }
        public bool isUnlocked; // 是否解锁（这个场景的video结束以后把它解锁）
        public LandscapeType landscape; // 舞台页面排版方式
        public int anchorPoint; // 舞台页面锚点
        public OnlineRes[] objectUrls; // 用到的在线资源的URL
        public bool existCalculusBoard; // 是否存在计算板
        public bool isEnableLiveAnim { get; private set; } = true;
        public bool isLiveWindow { get; private set; }
        public bool isOverFromTeacher = false;
        public bool initialized; // 是否初始化
        public bool isRestart; // 是否重新开始
        public EnterType enterType; // 进入类型
        public string cleverCalcId; // 速算解析Id
        public string cleverCalcContent; // 速算解析题目
        public GroupCommand autoExecLogic; // 自动执行功能
        public Event[] listenEvents; // 监听事件
        public SceneObject[] objects; // 场景配置
        public Event finishClass; // 当前课程结束
        /// <summary>
        /// 2 means CleverCalculation and 1 means AnimationInteraction. The value 0 is set only just
        /// before the constructor throws.
        /// </summary>
        private int typeIndex;
        public int airTestId;//Airtest截图测试流程计数Id

        /// <summary>
        /// Variables by name, shared by every Event of the scene through GetOrCreate and
        /// NewFuncVar.
        /// </summary>
        public Dictionary<string, EventVar> VarMap => _varMap;

        private Dictionary<string, EventVar> _varMap = new Dictionary<string, EventVar>();

        /// <summary>
        /// 父节点Id，也就是编排Id
        /// </summary>
        private int _parentId = 0;

        /// <summary>
        /// Scene objects by id, including the background. A duplicate id makes the Add in
        /// InitAsAnimationInteraction throw.
        /// </summary>
        private readonly Dictionary<int, SceneObject> _objectMap = new Dictionary<int, SceneObject>();

        /// <summary>
        /// parentId is the arrangement id and is reported as ParentId.
        /// </summary>
        public Scene(IConfig config, int parentId)
        {
            _parentId = parentId;

            type = config.ReadString("senseType");
            id = config.ReadInt("senseId");
            name = config.ReadString("name");
            isLiveWindow = config.ReadBool("liveWindow", false);
            isEnableLiveAnim = config.ReadBool("answerAnimation", true);

            // Unknown or missing pageType values fall back to Stage.
            switch (config.ReadString("pageType"))
            {
                case "stage":
                    pageType = PageType.Stage;
                    break;
                case "dialog":
                    pageType = PageType.Dialog;
                    break;
                case "video":
                    pageType = PageType.Video;
                    break;
                default:
                    pageType = PageType.Stage;
                    break;
            }

            subPageType = config.ReadString("subPageType", "");
            // subPageName is set only for these two sub-page types and stays null otherwise;
            // GetEventData matches the vote type.
            if (subPageType == "选择投票")
                subPageName = "choiceQuestion";
            else if (subPageType == "视频上台")
                subPageName = "liveWindow";

            skin = config.ReadString("skin", "");
            switch (config.ReadString("frameType"))
            {
                case "Horizontal":
                    landscape = LandscapeType.Horizontal;
                    break;
                case "Vertical":
                    landscape = LandscapeType.Vertical;
                    break;
                default:
                    landscape = LandscapeType.Horizontal;
                    break;
            }
            isRefresh = false;
            isBack = true;
            isIM = false;
            // When the key is absent, enableIMShow keeps its default, with isValid false.
            if(config.Has("enableIMShow"))
            {
                enableIMShow = new IMShow { isValid = true, value = config.ReadBool("enableIMShow", false) };
            }
            isUnlocked = false;

            anchorPoint = config.ReadInt("anchorPoint");
            objectUrls = config.ReadArray("objectUrls").Select(i => new OnlineRes(i, true)).ToArray();

            // Any senseType other than these two throws NotSupportedException, so such scenes are
            // never created.
            switch (type)
            {
                case "CleverCalculation":
                    cleverCalcId = config.ReadString("cleverCalcId");
                    cleverCalcContent = config.ReadString("cleverCalcContent");
                    typeIndex = 2;
                    break;
                case "AnimationInteraction":
                    typeIndex = 1;
                    InitAsAnimationInteraction(config);
                    break;
                default:
                    typeIndex = 0;
                    throw new NotSupportedException("Not support object type " + type);
            }

            // Both start null. They are public fields and are set from outside; Build and the
            // reset step skip them while they are null.
            finishClass = null;
            evtSkipNode = null;
        }

        public EventVar GetOrCreate(string name)
        {
            return EventVar.GetOrCreate(_varMap, name);
        }

        /// <summary>
        /// A function variable replaces any existing variable with the same name, so later lookups
        /// through GetOrCreate see the function.
        /// </summary>
        public FuncVar NewFuncVar(string name, Func<object> func)
        {
            if (_varMap.ContainsKey(name))
                _varMap.Remove(name);

            var funcVar = new FuncVar(name, func);
            _varMap.Add(name, funcVar);
            return funcVar;
        }

        /// <summary>
        /// Both delegates read the learning proxy on each read of the variable.
        /// UserUnitLearningDuration keeps export on; UserOrderGrade turns it off.
        /// </summary>
        public void BuildVar(IPlayer player)
        {
            var learningProxy = player.GetLearningProxy() as MortonLearningProxy;
            NewFuncVar("UserUnitLearningDuration", () => learningProxy.CalculateUnitLearningDuration());
            NewFuncVar("UserOrderGrade", () => learningProxy.UserOrderGrade.grade).SetExport(false);
        }

        /// <summary>
        /// Handles device_PC, device_Pad, device_Microphone and device_Camera variables. It builds
        /// a tree from the command and listens for this scene's init event, so the command runs
        /// each time the scene finishes its init tree. It returns false for everything else so the
        /// caller falls through to object events.
        /// </summary>
        private bool BuildNoObjectEvent(IPlayer player, string objectType, string eventType, SceneCommand cmd, string conditionCode)
        {
            if (objectType == "device")
            {
                if (eventType == "PC" || eventType == "Pad" || eventType == "Microphone" || eventType == "Camera")
                {
                    string treeName = objectType + "_" + eventType;
                    var treeBuilder = new BehaviorTreeBuilder(treeName);
                    cmd.BuildActionNode(player, null, this, treeBuilder, false);
                    var tree = treeBuilder.Build();
                    player.EventDispatcher.AddEventListener($"onScene_{id}_Init", tree);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Objects keep their config order, except that the background is moved to the front. Any
        /// objects that Create returns null for are skipped entirely.
        /// </summary>
        private void InitAsAnimationInteraction(IConfig config)
        {
            IConfig senseLogicConfig = config.Read("senseLogic");
            autoExecLogic = new GroupCommand(senseLogicConfig.Read("autoExecLogic"));
            listenEvents = senseLogicConfig.ReadArray("listenEvents").Select(i => new Event(i)).ToArray();

            var list = new List<SceneObject>();
            SceneObject background = null; // 场景对象中的背景对象
            foreach (var sub in config.ReadArray("senseObjects"))
            {
                var obj = SceneObject.Create(this, sub);
                if (obj == null) continue;
                if (obj is SoBackground)
                    background = obj;
                else
                    list.Add(obj);

                if (obj is SoCalculusBoard)
                    existCalculusBoard = true;

                _objectMap.Add(obj.id, obj);
            }
            // Example: config order [A, Bg, B] becomes [Bg, A, B], so the background is created
            // and initialized first in Build.
            if (background != null)
                list.Insert(0, background); // 将背景对象放到list的最前面
            objects = list.ToArray();
        }

        /// <summary>
        /// Returns true only on the first call; later calls return false.
        /// </summary>
        public bool UnlockScene()
        {
            if (!isUnlocked)
            {
                isUnlocked = true;
                return true;
            }
            return false;
        }
        public void SetIsOverFromTeacher(bool isFromTeacher)
        {
            isOverFromTeacher = isFromTeacher;
        }

        /// <summary>
        /// Searches the object's regular actions first and its tip actions second. Null is returned
        /// and logged when the object or the action is not found.
        /// </summary>
        public ObjectAction FindObjectAction(int id, int actionId)
        {
            if (_objectMap.TryGetValue(id, out var o))
            {
                if (o.actions != null)
                {
                    foreach (var i in o.actions)
                    {
                        if (i.id == actionId)
                            return i;
                    }
                }
                // 还没有找到，在tip内部查找一下
                if (o.tipActions != null)
                {
                    foreach (var i in o.tipActions)
                    {
                        if (i.id == actionId)
                            return i;
                    }
                }
            }
            MortonLog.Info("FindObjectAction=null, objectId:{0}, actionId:{1}, sceneId:{2}", id, actionId, this.id);
            return null;
        }

        public SceneObject FindObject(int id)
        {
            if (_objectMap.TryGetValue(id, out var result))
            {
                return result;
            }
            MortonLog.Info("FindObject: {0}", id);
            return null;
        }

        /// <summary>
        /// The scene's objects of type T, in objects order; empty when there are none (objects is
        /// null for scene types that hold no objects).
        /// </summary>
        public T[] Find<T>() where T : SceneObject
        {
            if (objects == null)
            {
                return new T[0];
            }
            return objects.OfType<T>().ToArray();
        }

        /// <summary>
        /// Returns the first object whose type string equals typeName. obj is null on a miss.
        /// </summary>
        public bool HasObjectByType(string typeName, ref SceneObject obj)
        {
            obj = null;
            for (int i = 0; i < objects.Length; i++)
            {
                if (objects[i].type == typeName)
                {
                    obj = objects[i];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds one extra listen Event made from the names starting with "var_out". Example:
        /// ["var_out_image_5_click", "foo"] adds an Event for "var_out_image_5_click" only. Such an
        /// Event has no exec logic or condition script. A null or empty array, or one starting with
        /// "default", changes nothing.
        /// </summary>
        public void MergeEvents(string[] events)
        {
            if (events == null || events.Length == 0 || events[0] == "default")
                return;

            var list = events.ToList();
            list.RemoveAll(x => !x.StartsWith("var_out"));
            Event e = new Event(list.ToArray());
            List<Event> addEventList = new List<Event>();
            addEventList.AddRange(listenEvents);
            addEventList.Add(e);
            listenEvents = addEventList.ToArray();
        }

        public void Build(IPlayer player)
        {
            MortonLog.Trace("Build Scene: {0},{1}", id, name);
            // init
            var builder = new BehaviorTreeBuilder(name + " init");
            // The outer sequence stays open until the second End. The Parallel opened below is
            // nested inside it, and the first End closes it.
            builder.Sequence("Sequeue");
            builder.Do(new FadeOutSceneAction(this, 0.5f));
            // BeginAction gets a predicate that is false while the scene is restarting.
            builder.Do(new BeginAction(player, this, () => { return !isRestart; }));

            // 重置监听事件树
            builder.Do("Reset Listen Events", () =>
            {
                foreach (var e in listenEvents)
                {
                    e.Reset();
                }

                if (finishClass != null)
                {
                    finishClass.Reset();
                }
                evtSkipNode?.Reset();
                return BTNodeStatus.Success;
            });

            // Elements are created and init nodes added in objects order, so the background comes
            // first.
            foreach (var i in objects)
            {
                i.CreateElements(player);
                i.BuildTreeForInit(player, builder);
            }
            builder.Parallel("Auto"); // 可与Action用顺序完成的
            autoExecLogic.BuildActionNode(player, null, this, builder);
            builder.Do(new FadeInSceneAction(player, this, 0.5f, 0.1f));
            //调试输出当前进入场景
            builder.Do(new SendEventAction(player.EventDispatcher, $"onScene_{id}_Init", id));
            builder.Do("on scene init", () =>
            {
                player.OnSceneInit(id);
                return BTNodeStatus.Success;
            });
            // The first End closes the Parallel and the second closes the Sequence.
            builder.End();
            builder.End();

            _initTree = builder.Build();

            // listen events
            MortonLog.Trace("------------listenEvents---------------");

            // event or attr changed
            foreach (var i in listenEvents) i.Build(player, this);

            MortonLog.Trace("------------finish class---------------");
            if (finishClass != null)
                finishClass.Build(player, this);
            evtSkipNode?.Build(player, this);
        }

        private BehaviorTree _initTree;
        public BehaviorTree InitTree => _initTree;

        public void Enter()
        {
            // initialized is cleared on every entry before the elements load again.
            initialized = false;
            foreach (var i in objects) i.LoadElements();
        }

        public void Exit()
        {
            AVGStage.Instance.dialogue?.Cleanup();
            foreach (var i in objects) i.UnloadElements();
            // On low-memory Android devices, leaving a scene also releases loaded resources,
            // unloads unused assets and forces a garbage collection.
            if (Application.platform == RuntimePlatform.Android && DeviceInfo.LowMemoryDevice)
            {
                AbstractResourceLoader.ReleaseNow();
                Resources.UnloadUnusedAssets();
                GC.Collect();
            }

            // for debug
            if (Application.isEditor)
                OnlineRes.LogRef();
        }


        #region implement IActionObject
        /// <summary>
        /// Set from outside. ProcessShareNodeEvent uses it to name the share-node skip variable and
        /// its event.
        /// </summary>
        public int SourceId
        {
            get;
            set;
        }

        public int SourceIdRaw { get => id; }
        public int ParentId => _parentId;
        public string BusinessKey => "";
        public EventBuilder.MortonObjectType SourceType => EventBuilder.MortonObjectType.Scene;
        public EventBuilder.MortonObjectType ParentType => EventBuilder.MortonObjectType.Arrangement;
        public float StartTimeActivity { get; set; }
        public long StartTimestamp { get; set; }
		public JsonData ExtraEventData { get; set; }

		/// <summary>
		/// costSec is written first, so ExtraEventData cannot override it. selected is assigned
		/// after the copy, so any selected value from ExtraEventData is replaced by the array built
		/// here.
		/// </summary>
		public JsonData GetEventData()
        {
            var jd = new JsonData
            {
                ["costSec"] = TimeUtil.GetActiveTimeCostMillisecond(StartTimeActivity)
            };
            if (ExtraEventData != null)
            {
                var keys = ExtraEventData.Keys;
                foreach (string key in keys)
                {
                    if (!jd.ContainsKey(key))
                    {
                        jd[key] = ExtraEventData[key];
                    }
                }
            }
            var selected = new JsonData();
            selected.SetJsonType(JsonType.Array);
            jd["selected"] = selected;

            // Only vote pages fill selected, with the uuid of each selected choice question. They
            // also add mode "endQuestion" when the teacher ended the question.
            if (subPageType == "选择投票")
            {
                foreach (var i in _objectMap.Values)
                {
                    if (i is SoChoiceQuestion choiceQuestion)
                    {
                        if (choiceQuestion.isSelected)
                        {
                            selected.Add(choiceQuestion.uuid);
                        }
                    }
                }
                if (isOverFromTeacher)
                {
                    jd["mode"] = "endQuestion";
                }
            }
            return jd;
        }

        /// <summary>
        /// state is ignored; a snapshot is the same as the event data.
        /// </summary>
        public JsonData GetSnapshot(int state = 0)
        {
            return GetEventData();
        }

        #endregion

        /// <summary>
        /// 判断是否是任务单元的其他变量
        /// 如果不是返回false，如果是返回true
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public bool ProcessShareNodeEvent(IPlayer player, string eventName, VarCommand command)
        {
            // Example: with SourceId 12, the variable "var_out_ShareNode_12_isSkipped" builds a
            // tree that listens for "onShareNode_12_Skip".
            string unitIdVarName = $"var_out_ShareNode_{SourceId}_isSkipped";
            var skipControl = SourceId;
            //把unitIdVarName作为eventName
            if (eventName == unitIdVarName)
            {
                string bevTreeName = $"shareNode_{skipControl}_skiptree";
                var skipTreeBuilder = new BehaviorTreeBuilder(bevTreeName);
                //构建行为树
                skipTreeBuilder.Sequence("Sequence");
                // The runner's pending stack is cleared before the skip command runs.
                skipTreeBuilder.Do("ClearPendingStack", () =>
                {
                    AVGStage.Instance.Runner.ClearStack();
                    return BTNodeStatus.Success;
                });
                command.BuildActionNode(player, null, this, skipTreeBuilder);
                skipTreeBuilder.End();
                var bevSkipTree = skipTreeBuilder.Build();
                player.EventDispatcher.AddEventListener($"onShareNode_{skipControl}_Skip", bevSkipTree);

                return true;
            }
            return false;
        }


        /// <summary>
        /// 监听条件的事件
        /// </summary>
        public class Event
        {
            public SceneCommand execLogic;
            public string[] listenVars;
            public string conditionCodeScript;

            /// <summary>
            /// Stays null when the event has no condition script, and the null is passed on to
            /// every var command.
            /// </summary>
            private IConditionExpression conditionExpression;
            /// <summary>
            /// Var commands by listened name. A name repeated in listenVars makes the Add calls in
            /// Build throw.
            /// </summary>
            Dictionary<string, VarCommand> vars = new Dictionary<string, VarCommand>();
            public Event(IConfig config)
            {
                execLogic = SceneCommand.Build(config.Read("execLogic"));
                listenVars = config.ReadStringArray("listenVars");
                conditionCodeScript = config.ReadString("conditionCodeScript");
            }

            /// <summary>
            /// Built from names alone, with no exec logic and no condition script, as MergeEvents
            /// does.
            /// </summary>
            public Event(string[] vars)
            {
                listenVars = vars;
            }

            /// <summary>
            /// Reset for editor
            /// </summary>
            public void Reset()
            {
                foreach (var item in vars)
                {
                    item.Value.Reset();
                }
            }

            /// <summary>
            /// Returns the text before the first '_' and removes it and the underscore from input.
            /// Example: "image_100682_page1" returns "image" and leaves "100682_page1". Without a
            /// '_', the whole input is returned and input is left unchanged.
            /// </summary>
            static string ParseVar(ref string input)
            {
                var index = input.IndexOf('_');
                if (index < 0)
                {
                    MortonLog.Info("ParseVar:invalid input:, {0}", input);
                    return input;
                }
                var result = input.Substring(0, index);
                input = input.Substring(index + 1);
                return result;
            }

            public void Build(IPlayer player, Scene scene)
            {
                Dictionary<string, EventVar> mapVars = new Dictionary<string, EventVar>();

                for (int i = 0; i < listenVars.Length; i++)
                {
                    var name = listenVars[i];
                    // Variables come from the scene's shared map, so events and function variables
                    // with the same name use one object.
                    var v = scene.GetOrCreate(name);
                    mapVars.Add(name, v);
                    vars.Add(name, VarCommand.CreateVarCommand(v));
                }

                // One condition expression covers all the variables of this event.
                if (!string.IsNullOrEmpty(conditionCodeScript))
                {
                    conditionExpression = new ExecutableConditionExpression(mapVars, conditionCodeScript);
                }

                foreach (var i in vars)
                {
                    i.Value.ConditionExpression = conditionExpression;
                    i.Value.ExecLogic = execLogic;
                    // sample: var_out_image_100682_page1
                    // => image 100682 page1
                    var eventVarName = i.Key;

                    //用于AB分支的变量名，以unitId作为变量名的判断
                    if (scene.ProcessShareNodeEvent(player, eventVarName, i.Value))
                    {
                        continue;
                    }
                    // A device variable splits the same way: "var_out_device_1_PC" gives type
                    // "device", name "1" and method "PC", and BuildNoObjectEvent then takes it.
                    string left = eventVarName.Substring("var_out_".Length);
                    var eventType = ParseVar(ref left);
                    var eventName = ParseVar(ref left);
                    var eventMethod = left;

                    MortonLog.Trace("    Build event: {0}", eventVarName);
                    if (scene.BuildNoObjectEvent(player,eventType, eventMethod, i.Value, conditionCodeScript))
                    {
                        continue;
                    }

                    // Object events need a numeric object id in the second segment; other names
                    // are logged and skipped.
                    if (!int.TryParse(eventName, out var eventObjId))
                    {
                        MortonLog.Info("scene  {0} has a invalid event:, {1}, id: {2}", scene.id, eventVarName, eventName);
                        continue;
                    }

                    var obj = scene.FindObject(eventObjId);
                    if (obj == null)
                    {
                        MortonLog.Info("scene  {0} has a invalid event(object==null), {1}, object id: {2}", scene.id, eventVarName, eventObjId);
                        continue;
                    }

                    // The type segment must match the configured object type, otherwise the event
                    // is skipped.
                    if (obj.type != eventType)
                    {
                        MortonLog.Info("scene  {0} has a invalid event:, {1} != {2}", scene.id, obj.type, eventType);
                        continue;
                    }
                    GUIElement element = null;
                    // These object types do not use a stage GUI element, and BuildEvent receives
                    // null for them.
                    if (obj.type != "DialogueGroup" && obj.type != "Video" && obj.type != "CalculusBoard" && obj.type != "AudioComponent" && obj.type != "Transition" && obj.type != "3D")
                    {
                        element = player.GetElementFromStage(obj.uniqueName) as GUIElement;
                        if (element == null)
                        {
                            MortonLog.Warn("scene  {0} has a invalid event:,{1} is not GUIElement,{2} , {3}",
                                scene.id, obj.uniqueName, obj.GetType().Name, left);
                            continue;
                        }
                    }
                    obj.BuildEvent(player, element, eventMethod, i.Value,conditionCodeScript);
                }
            }
        }

        /// <summary>
        /// Built and reset along with the listen events whenever it has been set.
        /// </summary>
        public Event evtSkipNode;
    }
}
