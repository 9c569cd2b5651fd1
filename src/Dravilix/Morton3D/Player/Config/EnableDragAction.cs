/*
 * Turns a scene object into a draggable element that can snap to configured target points. The
 * constructor reads the targets from config, and BuildBTNode adds a step that enables dragging and
 * registers OnDragEnd. On each release, OnDragEnd compares the release position with every target.
 * The first target within its radius places the object there, records its index and dispatches an
 * event. BuildVar exposes that index as a scene string variable. mPlayer is only set in
 * BuildBTNode, so OnDragEnd relies on that step having been built first.
 */
using FairyGUI;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime;
using Dravilix.Morton3D.Runtime;

namespace Dravilix.Morton3D.Player.Config
{
    /// <summary>
    /// One snap target read from config: a name, a position in config coordinates and a capture
    /// radius.
    /// </summary>
    public class DragPosition
    {
        public string name;
        /// <summary>
        /// This is a config-space position; OnDragEnd converts it with ToRealPosition before
        /// measuring the distance.
        /// </summary>
        public Vector2I poxition;
        /// <summary>
        /// The release must be strictly closer than this value, measured in real stage coordinates,
        /// for the object to snap.
        /// </summary>
        public int distance;
    }

    public class EnableDragAction : ObjectAction
    {
        /// <summary>
        /// Stays empty when the config has no "dragPositions" key or the array is empty; OnDragEnd
        /// then never snaps and dragIndex stays -1.
        /// </summary>
        public DragPosition[] dragPositions = new DragPosition[0];
        /// <summary>
        /// Index into dragPositions of the last snap target, or -1 when the last release matched
        /// none.
        /// </summary>
        public int dragIndex = -1;

        protected IPlayer mPlayer;

        public EnableDragAction(SceneObject o, IConfig config) : base(o, config)
        {
            if (config.Has("dragPositions"))
            {
                IConfig[] objectDragPositions = config.ReadArray("dragPositions");
                if (objectDragPositions.Length > 0)
                {
                    dragPositions = new DragPosition[objectDragPositions.Length];
                    int index = 0;
                    foreach (var p in objectDragPositions)
                    {
                        dragPositions[index] = new DragPosition();
                        dragPositions[index].name = p.ReadString("name");
                        dragPositions[index].distance = p.ReadInt("d");
                        dragPositions[index].poxition = new Vector2I(p.ReadInt("x"), p.ReadInt("y"));
                        index++;
                    }
                }
            }
        }

        public override void BuildVar(IPlayer player, Scene scene, SceneObject so)
        {
            // The lambda reads dragIndex on every query, so the variable always holds the latest
            // drop result. For example, so.type "Npc", so.id 3 and action id 2 give the name
            // "var_out_Npc_3_actions_2_Drag".
            scene.NewFuncVar($"var_out_{so.type}_{so.id}_actions_{id}_Drag", () => { return dragIndex.ToString(); })
                .SetAsString();
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {

            // Stored here because OnDragEnd needs the player's EventDispatcher and receives no
            // player argument.
            mPlayer = player;
            builder.Do("Enable Drag", () =>
            {
                AVGStage stage = AVGStage.Instance;
                GUIElement go = stage.GetElement(obj.uniqueName, true) as GUIElement;
                go.go.draggable = true;
                go.go.onDragEnd.Add(OnDragEnd);
                return BTNodeStatus.Success;
            });
        }

        protected virtual void OnDragEnd()
        {
            // Reset first, so a release that misses every target reports -1 rather than an earlier
            // match.
            dragIndex = -1;
            AVGStage stage = AVGStage.Instance;
            GUIElement go = stage.GetElement(obj.uniqueName, true) as GUIElement;
            bool haveone = false;
            int d = -1;
            Vector2 releasePos = go.go.position;
            // The loop stops at the first match. That spot moves the object, fires onDragEnd
            // and sets dragIndex.
            foreach (var p in dragPositions)
            {
                // d starts at -1, so the first target gets index 0 and d always equals the current
                // array position.
                d++;
                Vector2 realPos = go.ToRealPosition(p.poxition);
                var distance = Vector2.Distance(realPos, releasePos);
                // Example: a target converted to real position (150,250) with radius 20 and a
                // release at (160,250) gives distance 10 < 20, so the object snaps to (150,250).
                if (distance < p.distance)
                {
                    go.go.position = realPos;
                    haveone = true;
                    dragIndex = d;
                    // The event name combines the object's unique name and this action's id, so
                    // listeners can tell apart several drag actions on the same object.
                    mPlayer.EventDispatcher.DispatchEvent($"onDragEnd_{obj.uniqueName}_{id}",this, obj.uniqueName);
                    break;
                }
            }

            // When no target matched, SetXY is called again with the element's own XY values
            // instead of keeping the raw drag position.
            if (!haveone)
                go.SetXY(go.XY.x, go.XY.y);
        }
    }
}
