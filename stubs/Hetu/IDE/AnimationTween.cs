// Stand-in for the block IDE's Hetu.IDE.AnimationTween (the block IDE is not here): the tweens the
// animation blocks run on creation objects, through FairyGUI's tween engine.
using FairyGUI;
using UnityEngine;
using VeryFS.Creation.Runtime;
using Object = VeryFS.Creation.Runtime.Object;

namespace Hetu.IDE
{
    /// <summary>
    /// Tweens of creation objects. Each update writes the value into the tweener's target as
    /// its propType says: XY/Position (UI objects 2D, parts 3D), Scale, Rotation, Alpha (the
    /// object's "Transparency" property).
    /// </summary>
    public static class AnimationTween
    {
        public static GTweener To(float start, float end, float duration)
        {
            return GTween.To(start, end, duration).OnUpdate(Apply);
        }

        public static GTweener To(Vector2 start, Vector2 end, float duration)
        {
            return GTween.To(start, end, duration).OnUpdate(Apply);
        }

        public static GTweener To(Vector3 start, Vector3 end, float duration)
        {
            return GTween.To(start, end, duration).OnUpdate(Apply);
        }

        /// <summary>Stops the tween of <paramref name="target"/>'s <paramref name="propType"/> where it is.</summary>
        public static void Kill(object target, TweenPropType propType)
        {
            GTween.Kill(target, propType, false);
        }

        /// <summary>Stops every tween of <paramref name="target"/> where it is.</summary>
        public static void Kill(object target)
        {
            GTween.Kill(target, TweenPropType.None, false);
        }

        /// <summary>Whether any tween of <paramref name="target"/> runs.</summary>
        public static bool IsTweening(object target)
        {
            return GTween.IsTweening(target);
        }

        private static void Apply(GTweener tweener)
        {
            var v = tweener.value;
            switch (tweener.target)
            {
                case UIObject ui:
                    switch (tweener.propType)
                    {
                        case TweenPropType.XY:
                        case TweenPropType.Position:
                            ui.Position = v.vec2;
                            break;
                        case TweenPropType.Scale:
                            ui.Scale = v.x;
                            break;
                        case TweenPropType.Rotation:
                            ui.Rotation = v.x;
                            break;
                        case TweenPropType.Alpha:
                            SetTransparency(ui, v.x);
                            break;
                    }
                    break;
                case Part part:
                    switch (tweener.propType)
                    {
                        case TweenPropType.XY:
                        case TweenPropType.Position:
                            part.Position = v.vec3;
                            break;
                        case TweenPropType.Scale:
                            part.Scale = v.x;
                            break;
                        case TweenPropType.Rotation:
                            var e = part.EulerAngles;
                            part.EulerAngles = new Vector3(e.x, v.x, e.z);
                            break;
                        case TweenPropType.Alpha:
                            part.Transparency = v.x;
                            break;
                    }
                    break;
                case Object obj when tweener.propType == TweenPropType.Alpha:
                    SetTransparency(obj, v.x);
                    break;
            }
        }

        private static void SetTransparency(Object obj, float value)
        {
            if (obj.GetProperty("Transparency") is FloatProperty p)
            {
                p.Value.Assign(value);
            }
        }
    }
}
