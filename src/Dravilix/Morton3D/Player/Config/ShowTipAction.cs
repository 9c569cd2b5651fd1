/*
 * Behavior-tree node that shows a tip icon beside a scene object's stage element. It places the
 * tip on the configured side and fades it in over _duration, then starts an animation chosen by
 * tip type. On the first tick it sets everything up and returns Busy. Later ticks return
 * _tmpstatus, which the tween's completion callback sets to Success. For Npc and Spine objects it
 * also attaches, once per tip element, a click-tracking tree that sends an analytics notification.
 * The static TrackedTips table is shared across all instances.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FairyGUI;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Dravilix.Morton3D.Runtime;
using Scripts.Hotfix;

namespace Dravilix.Morton3D.Player.Config
{
    public class ShowTipAction : StageElementAction
    {
        private static readonly string[] TipUrls = {
            "tanhao1",
            "wenhao1",
            "tanhao1",
            "wenhao1",
            "tanhao1",
            "shou1",
            "fangda1",
            "dianhua1",
            "dian1",
            "shu1",
        };

        private readonly TipType _type;
        private readonly TipPos _pos;
        private readonly string _tipName;

        private SceneObject _targetObject;

        // Tip elements that already carry a click tracking tree.
        private static readonly ConditionalWeakTable<GUIElement, object> TrackedTips = new ConditionalWeakTable<GUIElement, object>();

        /// <summary>
        /// The tip element's name is derived from the object's element name, so HideTipAction finds
        /// the same element.
        /// </summary>
        public ShowTipAction(SceneObject obj, TipType tipType, TipPos pos) : base(obj.uniqueName)
        {
            _targetObject = obj;
            this.name = "ShowTip " + name;
            _tipName = SceneObject.GetTipUniqueName(_elementName);
            _type = tipType;
            _pos = pos;
            // A positive duration selects the fade-in branch of OnExecute; with zero the else
            // branch runs instead.
            _duration = 0.15f;
        }

        protected override BTNodeStatus OnExecute()
        {
            AVGStage stage = AVGStage.Instance;
            GUIElement go = stage.GetElement(_elementName, true) as GUIElement;
            // A missing object element or tip element ends the node with success, leaving tipShow
            // unchanged.
            if (go == null) return BTNodeStatus.Success;
            GUIElement tip = stage.GetElement(_tipName, true) as GUIElement;
            if (tip == null) return BTNodeStatus.Success;
            
            _targetObject.tipShow = true;
            //tip点击事件跟踪
            object tracked;
            // ConditionalWeakTable keys on the tip element itself and does not keep it alive, so a
            // newly created tip element for the same name gets tracked again.
            if ((_targetObject.type == "Npc" || _targetObject.type == "Spine") && !TrackedTips.TryGetValue(tip, out tracked))
            {
                // The tracking tree is added to onClick only once per tip element.
                TrackedTips.Add(tip, tip);
                // A separate small tree run on each tip click, not part of the tree that runs this
                // node.
                BehaviorTreeBuilder builder = new BehaviorTreeBuilder(_targetObject.uniqueName + "_TrackOnClick");
                builder.Do("TrackNpcClick",delegate
                {
                    Dictionary<string,object> dataDic = new Dictionary<string,object>();
                    // tipShow is read when the click happens, so HideTipAction clearing it is
                    // reflected in later clicks.
                    dataDic.Add("is_tips",_targetObject.tipShow ? 1 : 0);
                    dataDic.Add("node_object_id",_targetObject.id);
                    dataDic.Add("node_object_type",_targetObject.type);
                    dataDic.Add("eventTime",TimeUtil.GetTimestampMillisecond());
                    // The notification name follows the object type: "click_npc" for Npc and
                    // "click_spine" for Spine.
                    VeryFacade.Instance.SendNotificationImmediately(_targetObject.type == "Npc" ? "click_npc" : "click_spine",dataDic);
                    
                    return BTNodeStatus.Success;
                });
                BehaviorTree behaviorTree = builder.Build();
                tip.onClick.Add(behaviorTree);
            }
            

            // The "dir" controller page is switched to match the side the tip is placed on.
            Controller dir = tip.go.asCom.GetController("dir");
            Vector3 RelativeOffset = Vector3.zero;

            // The offset moves the tip's centre past half the scaled element plus half the tip.
            // For example, element width 200, scale 1.5 and tip width 40 give Left x = -(150 + 20)
            // = -170. TipPos.Invalid leaves a zero offset and the controller unchanged.
            switch (_pos)
            {
                case TipPos.Left:
                    RelativeOffset.x = -(go.Width * go.Scale / 2f + tip.Width / 2f);
                    dir.SetSelectedPage("left");
                    break;
                case TipPos.Right:
                    RelativeOffset.x = (go.Width * go.Scale / 2f + tip.Width / 2f);
                    dir.SetSelectedPage("right");
                    break;
                case TipPos.Top:
                    RelativeOffset.y = -(go.Height * go.Scale / 2f + tip.Height / 2f);
                    dir.SetSelectedPage("top");
                    break;
                case TipPos.Bottom:
                    RelativeOffset.y = (go.Height * go.Scale / 2f + tip.Height / 2f);
                    dir.SetSelectedPage("bottom");
                    break;
            }
            
            
            if (_duration > 0)
            {
                // Setup runs only while the status is Inactive; every later tick skips it and
                // returns Busy until the tween completes.
                if (_tmpstatus == BTNodeStatus.Inactive)
                {
                    _tmpstatus = BTNodeStatus.Busy;
                    tip.go.asButton.icon = "ui://Morton/" + TipUrls[(int)_type];
                    // The relations keep the tip positioned relative to the element when the
                    // element moves or resizes.
                    tip.go.AddRelation(go.go, RelationType.Center_Center);
                    tip.go.AddRelation(go.go, RelationType.Top_Bottom);
                    tip.SetVisible(true);
                    tip.SetXY(go.X + RelativeOffset.x, go.Y + RelativeOffset.y);
                    // Alpha is set to 0 before the element is added to the stage, so it does not
                    // flash at full opacity before the tween starts.
                    tip.SetAlpha(0);
                    tip.AddToStage();
                    // Takes the element's sorting order at this moment.
                    tip.SetSortingOrder(go.SortingOrder);
					// Tweens a single value from the current alpha to 1; its x component carries
					// that value into SetAlpha on every update.
					GTween.To(tip.Alpha, 1, _duration)
						.OnUpdate((tweener) =>
						{
							tip.SetAlpha(tweener.value.x);
						})
						.OnComplete(() =>
						{
							_tmpstatus = BTNodeStatus.Success;
						});
					
                    // 播放按钮动效
                    tip.go.asCom.GetController("c1").selectedIndex = 0;
                    // Dynamic types play the "t0" transition. ExclamationMark switches "c1" to
                    // page 1, resizes the tip to frame the element and animates its four corners.
                    // LampBulb and QuestionMark add nothing beyond the fade.
                    switch (_type)
                    {
                        case TipType.DynamicQuestionMark:
                        case TipType.DynamicLampBulb:
                        case TipType.DynamicHand:
                        case TipType.DynamicEnlarge:
                        case TipType.DynamicPhone:
                        case TipType.DynamicEllipsis:
                        case TipType.DynamicKnowledge:
                            Transition transition = tip.go.asCom.GetTransition("t0");
                            transition.Play();
                            break;
                        case TipType.ExclamationMark:
                            tip.go.asCom.GetController("c1").selectedIndex = 1;
                            tip.go.width = go.Width * go.Scale;
                            tip.go.height = go.Height * go.Scale;
                            // For ExclamationMark the tip covers the element, so it is placed at
                            // the element's own position instead of the side offset.
                            tip.SetXY(go.X, go.Y);
                            // Plays "t0" on the children named corner1 to corner4.
                            for (int i = 0; i < 4; i++)
                            {
                                Transition transition2 = tip.go.asCom.GetChild($"corner{i+1}").asCom.GetTransition("t0");
                                transition2.Play();
                            }
                           
                            // Keeps the frame matching the element's scaled size and position
                            // after each size change; a handler is added each time this setup
                            // runs.
                            go.go.onSizeChanged.Add(()=>
                            {
                                tip.go.width = go.Width * go.Scale;
                                tip.go.height = go.Height * go.Scale;
                                tip.SetXY(go.X, go.Y);
                            });
                            break;
                    }
                }
                // Busy until the tween's OnComplete sets Success; a later tick then ends the node.
                return _tmpstatus;
            }
            else
            {
                // With no duration, this branch works on the object's element rather than the tip:
                // it restores full alpha, adds the element to the stage and succeeds at once.
                if (go.Alpha < 1.0f)
                    go.SetAlpha(1.0f);
                go.AddToStage();
                return BTNodeStatus.Success;
            }
        }
    }
}
