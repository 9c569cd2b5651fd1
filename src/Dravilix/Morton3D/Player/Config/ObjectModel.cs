/*
 * Scene objects are created from config. SceneObject.Create reads objectType, builds the matching
 * subclass and then attaches the owning scene. The base class parses id, name, the default flag
 * and optional tip actions, and builds uniqueName from the runtime class name, name and id. Its
 * load, unload and variable-building methods act on the stage element registered under uniqueName,
 * the actions and the tipActions. It also implements IActionObject, so event reporting can read
 * ids, types and activity timing. SoBackground adds a centered image and, when it starts by
 * default, a scene action plus background music whose resource reference follows LoadElements and
 * UnloadElements.
 */
using System;
using System.Linq;
using LitJson;
using Scripts.Hotfix;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using FairyGUI;
using UnityEngine;
using Dravilix.Morton3D.Runtime;

namespace Dravilix.Morton3D.Player.Config
{
    /// <summary>
    /// Base for configured objects. The base CreateElements and BuildEvent only warn, so subclasses
    /// override the ones they support.
    /// </summary>
    public abstract class SceneObject : IActionObject
    {
        public readonly string type;  // 类型
        public readonly int id;  // ID
        public readonly string name;  // 名字
        /// <summary>
        /// Not set by this constructor. The load, unload and var loops skip it while it is null.
        /// </summary>
        public ObjectAction[] actions;  // 触发
        /// <summary>
        /// Built only when the config has tip. Each entry's actionType must be TipLightUp or
        /// TipDisappear, otherwise the constructor throws.
        /// </summary>
        public ObjectAction[] tipActions;  // 提示触发时状态
        public readonly bool isDefault;  // 是否默认启动
        public Scene scene;  // 所属场景
        /// <summary>
        /// Used as the stage element key in LoadElements and UnloadElements.
        /// </summary>
        public readonly string uniqueName;  // 唯一名字＝类型＋名字＋ID
        public bool tipShow = false;  // 1.2修改错误时动画引导
        public const string PackageName = "Morton";

        /// <summary>
        /// Backing field for StartTimeActivity; every assignment goes through the logging setter.
        /// </summary>
        private float _startTimeActivity = 0;

        protected SceneObject(IConfig config)
        {
            this.type = config.ReadString("objectType");
            this.id = config.ReadInt("objectId");
            this.name = config.ReadString("objectName", "");
            //1.2新增，可以让运营配置错误按钮的类型，}1.几何图形出现后移除，2.几何图形错误后闪动
            if (config.Has("tip")) tipActions = config.Read("tip").ReadArray("actions").Select(i =>
            {
                //必须让新增按钮与摸一样命名  （id数据类型为int）elementid与ObjectAction.name相同
                var actionType = i.ReadString("actionType");
                ObjectAction action = actionType switch {
                    "TipLightUp" => new TipsAppearAction(this, i),
                    "TipDisappear" => new TipsDisappearAction(this, i),
                    _ => throw new ArgumentOutOfRangeException("Aciton: " + actionType)
                };
                return action;
            }).ToArray();
            this.isDefault = config.ReadBool("isDefault", false);
            // Uses the runtime class name rather than objectType, and a different order than
            // ToString. Example: objectType Background, name sky, id 3 gives uniqueName
            // SoBackground(sky, 3), while ToString gives Background(3, sky).
            this.uniqueName = string.Format("{0}({1}, {2})", this.GetType().Name, this.name, this.id);
        }

        /// <summary>
        /// Appends .tip, so an element named a gets the tip name a.tip.
        /// </summary>
        public static string GetTipUniqueName(string name)
        {
            return name + ".tip";
        }

        /// <summary>
        /// Creates a TipButton from the Morton package, names it with the tip suffix, gives it the
        /// source element's id and adds it to the stage.
        /// </summary>
        public static void CreateTipElement(IPlayer player, GUIElement element)
        {
            GObject go = UIPackage.CreateObject(PackageName, "TipButton");
            go.name = GetTipUniqueName(element.name);
            GUIElement tipElement = new GUIElement(go) { id = element.id, name = go.name };
            player.AddElementToStage(tipElement);
        }

        /// <summary>
        /// Unknown types throw NotSupportedException naming the type and scene id. The scene is
        /// assigned only after construction, so constructors other than the H5 ones, which receive
        /// it directly, cannot read it.
        /// </summary>
        public static SceneObject Create(Scene scene, IConfig config)
        {
            var type = config.ReadString("objectType");

            SceneObject so;
            switch (type)
            {
                case "Background":
                    so = new SoBackground(config);
                    break;
                case "Npc":
                    so = new SoNpc(config);
                    break;
                case "Spine":
                    so = new SoSpine(config);
                    break;
                case "DialogueGroup":
                    so = new SoDialogueGroup(config);
                    break;
                case "Video":
                    so = new SoVideo(config);
                    break;
                case "CalculusBoard":
                    so = new SoCalculusBoard(config);
                    break;
                // 过渡视频UI实现
                case "Transition":
                    so = new SoTransition(config);
                    break;
                case "StimulusComponent":
                    so = new SoStimulus(config);
                    break;
                case "PopWindows":
                    so = new SoPopupWindow(config);
                    break;
                case "Note":
                    so = new SoNote(config);
                    break;
                case "Audio":
                    so = new SoAudio(config);
                    break;
                case "AudioComponent":
                    so = new SoAudioComponent(config);
                    break;
                case "Text":
                    so = new SoText(config);
                    break;
                case "H5":
                    var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                    var learningUnit = appProxy?.GetLearningUnit();
                    var unitContentSubjectIdTag = learningUnit?.unitContentSubjectIdTag ?? 0;
                    // A missing proxy, unit or tag counts as 0, so only a tag of exactly 22
                    // creates SoAIGCH5; every other case creates SoH5.
                    so = unitContentSubjectIdTag == 22 ? new SoAIGCH5(config, scene) : new SoH5(config, scene);
                    if (AppDefines.IsTesting)
                    {
                        Debug.Log($"[AIGCH5] unitContentSubjectIdTag: {unitContentSubjectIdTag} create H5 scene obj. IsAIGC {so is SoAIGCH5}");
                    }
                    break;
                // 2.3新版3D组件
                case "3D":
                    so = new So3D(config);
                    break;
                case "ChoiceQuestion":
                    // showType IMAGE picks the image variant; any other value picks the text
                    // variant.
                    if(config.ReadString("showType") == "IMAGE")
                    {
                        so = new SoChoiceQuestionImage(config);
                    }
                    else
                    {
                        so = new SoChoiceQuestionText(config);
                    }
                    break;
            //2.2直播窗口
                case "LiveWindow":
                    so = new SoLiveWindow(config);
                    break;
                default:
                    throw new NotSupportedException(string.Format("Not support object type {0}, SceneId {1}", type, scene.id));
            }

            so.scene = scene;
            return so;
        }

        public override string ToString()
        {
            return string.Format("{0}({1}, {2})", this.type, this.id, this.name);
        }

        public virtual void CreateElements(IPlayer player)
        {
            MortonLog.Warn("Object.CreateElement: " + this.GetType().Name + "(" + this.type + ") is not support.");
        }

        /// <summary>
        /// Loads the element registered under uniqueName only if it is a GUIElement, then each
        /// action and each tip action. Null arrays are skipped.
        /// </summary>
        public virtual void LoadElements()
        {
            var element = AVGStage.Instance.GetElement(uniqueName) as GUIElement;
            if (element != null)
            {
                element.Load();
            }

            if (actions != null)
            {
                foreach (var action in this.actions)
                {
                    action.Load();
                }
            }

            if (tipActions != null)
            {
                foreach (var tipAction in this.tipActions)
                {
                    tipAction.Load();
                }
            }
        }

        /// <summary>
        /// Undoes LoadElements in the same order, with the same null checks.
        /// </summary>
        public virtual void UnloadElements()
        {
            var element = AVGStage.Instance.GetElement(uniqueName) as GUIElement;
            if (element != null)
            {
                element.Unload();
            }

            if (actions != null)
            {
                foreach (var action in this.actions)
                {
                    action.Unload();
                }
            }

            if (tipActions != null)
            {
                foreach (var tipAction in this.tipActions)
                {
                    tipAction.Unload();
                }
            }
        }

        /// <summary>
        /// The base version adds no nodes and warns only for default objects.
        /// </summary>
        public virtual void BuildTreeForInit(IPlayer player, BehaviorTreeBuilder builder)
        {
            if (this.isDefault) MortonLog.Warn("Object.BuildTreeForInit: " + this.type + " is not support.");
        }

        public virtual void BuildEvent(IPlayer player, GUIElement element, string eventType, SceneCommand cmd, string conditionCode)
        {
            MortonLog.Warn("BuildEvent {0}: {1} is not support.", uniqueName, eventType);
        }

        /// <summary>
        /// Passes this object to every action and tip action so each can register its variables
        /// against it.
        /// </summary>
        public virtual void BuildVar(IPlayer player, Scene scene)
        {
            if (actions != null)
            {
                foreach (var action in this.actions)
                {
                    action.BuildVar(player,scene, this);
                }
            }

            if (tipActions != null)
            {
                foreach (var tipAction in tipActions)
                {
                    tipAction.BuildVar(player, scene, this);
                }
            }
        }

        /// <summary>
        /// Resolves event names such as actions_28_1 or tip_actions_28_1. It strips the prefix,
        /// parses the text before the next underscore as an id, and returns the first matching
        /// action. Example: tip_actions_28_1 becomes 28_1, then "28", and id 28 is searched in
        /// tipActions. It logs and returns null when the id is unparsable or not found. It returns
        /// null without logging when the prefix differs or no id comes before an underscore.
        /// </summary>
        protected ObjectAction FindActionByEventType(string eventType)
        {
            // 需要多做一种样式的bInteract分支的EventType（onClick_actions_28_1. actions_28_1）
            // 从eventType找到action
            ObjectAction targetAction = null;
            if (eventType.StartsWith("actions_"))
            {
                eventType = eventType.Substring("actions_".Length);
                int index = eventType.IndexOf("_", StringComparison.Ordinal);
                if (index > 0)
                {
                    string idStr = eventType.Substring(0, index);
                    if (int.TryParse(idStr, out int id))
                    {
                        foreach (var action in actions)
                        {
                            if (action.id == id)
                            {
                                targetAction = action;
                                break;
                            }
                        }
                    }

                    if (targetAction == null)
                    {
                        MortonLog.Info("FindActionByEventType: {0}, {1} ,invalid id: {2}", uniqueName, eventType, idStr);
                    }
                }
            }
            else if (eventType.StartsWith("tip_actions_"))
            {
                eventType = eventType.Substring("tip_actions_".Length);
                int index = eventType.IndexOf("_", StringComparison.Ordinal);
                if (index > 0)
                {
                    string idStr = eventType.Substring(0, index);
                    if (int.TryParse(idStr, out int id))
                    {
                        foreach (var action in tipActions)
                        {
                            if (action.id == id)
                            {
                                targetAction = action;
                                break;
                            }
                        }
                    }

                    if (targetAction == null)
                    {
                        MortonLog.Info("FindActionByEventType: {0}, {1} ,invalid id: {2}", uniqueName, eventType, idStr);
                    }
                }
            }

            return targetAction;
        }

        #region IActionObject Implementation

        public int SourceId => id;

        public int SourceIdRaw => SourceId;

        /// <summary>
        /// Reads the scene's SourceId, so it depends on scene having been assigned, as Create does.
        /// </summary>
        public int ParentId => scene.SourceId;

        public String BusinessKey => "";

        public virtual EventBuilder.MortonObjectType SourceType => EventBuilder.MortonObjectType.Unknown;

        public EventBuilder.MortonObjectType ParentType => EventBuilder.MortonObjectType.Scene;

        /// <summary>
        /// The base returns null. GetSnapshot ignores state and returns this result unless
        /// overridden.
        /// </summary>
        public virtual JsonData GetEventData()
        {
            return null;
        }

        public virtual JsonData GetSnapshot(int state = 0)
        {
            return GetEventData();
        }

        public float StartTimeActivity
        {
            get => _startTimeActivity;
            // Each assignment is logged through Unity's Debug before it is stored.
            set
            {
                Debug.LogFormat("{0} set time activity {1}", ToString() , value);
                _startTimeActivity = value;
            }
        }
        
        public long StartTimestamp { get; set; }

        #endregion
    }


    /**
     * 场景对象-背景图
     */
    public class SoBackground : SceneObject
    {
        public readonly OnlineRes res;  // 背景图
        public readonly OnlineRes bgm;

        public SoBackground(IConfig config)
            : base(config)
        {
            // Either key may be missing, which leaves that field null; CreateElements and
            // BuildTreeForInit check for this.
            if (config.Has("picUrl")) this.res = new OnlineRes(config.Read("picUrl"), false);
            if (config.Has("bgmUrl")) this.bgm = new OnlineRes(config.Read("bgmUrl"), true);
        }

        public override void CreateElements(IPlayer player)
        {
            // Without a picture no image element is created, so LoadElements finds nothing under
            // uniqueName.
            if (this.res != null)
            {
                var element = new ImageElement(this.res.GetResourcePath(), false)
                {
                    name = this.uniqueName,
                    id = this.id
                };

                player.AddElementToStage(element);
                element.Center();
            }
        }

        public override void BuildTreeForInit(IPlayer player, BehaviorTreeBuilder builder)
        {
            if (this.isDefault)
            {
                // Without a picture the action still runs, but receives null instead of
                // uniqueName.
                var action = new SceneAction(this.res != null ? this.uniqueName : null);

                builder.Do(action);

                if (this.bgm != null)
                {
                    builder.Do(new LoadSoundAction(this.bgm.GetResourcePath()));
                    // The sound is loaded first and then played on the BGM channel, both with the
                    // same resource path.
                    builder.Do(new PlaySoundAction(this.bgm.GetResourcePath(), AudioChannel.BGM, true));
                }
            }
        }

        public override void LoadElements()
        {
            base.LoadElements();

            // Adds a music reference after base loading; UnloadElements releases it before base
            // unloading, so the calls stay paired.
            this.bgm?.AddRef();
        }

        public override void UnloadElements()
        {
            this.bgm?.ReleaseRef();

            base.UnloadElements();
        }
    }
}
