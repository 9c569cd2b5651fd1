/*
 * Declares the abstract contract for stage assets: position in design coordinates, size, uniform
 * and per-axis scale, visibility, alpha, stage attachment and load/unload. Its constructor
 * pre-creates the "onClick", "onShown" and "onHidden" listeners through GetEventListener, so
 * behaviour trees can be attached before the element is ever shown.
 */
using FairyGUI;
using UnityEngine;

namespace Dravilix.Morton3D.Runtime
{
    /// <summary>
    /// 所有素材对象的基类，对FariyGUI对象进行了封装，方便控制
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public abstract class Displayable: StageElement
    {
        public readonly EventListener onClick;
        public readonly EventListener onShown;
        public readonly EventListener onHidden;
        public abstract float X { get; }
        public abstract float Y { get; }
        public abstract float Z { get; }
        /// <summary>
        /// 注意：需要传入设计图上的坐标位置
        /// </summary>
        public abstract void SetXY(float x, float y);

        public abstract float Width { get; }

        public abstract float Height { get; }

        public abstract void SetSize(float width, float height);

        public abstract float Scale { get; }

        public abstract void SetScale(float scale);

        public abstract float ScaleX { get; }

        public abstract void SetScaleX(float scaleX);

        public abstract float ScaleY { get; }

        public abstract void SetScaleY(float scaleY);

        public abstract bool Visible { get; }

        public abstract void SetVisible(bool visible);

        public abstract float Alpha { get; }

        public abstract void SetAlpha(float value);

        public abstract void AddToStage();

        public abstract void RemoveFromStage();

        public abstract void Load();

        public abstract void Unload();

        /// <summary>
        /// These three names must match the strings GUIElement dispatches from its FairyGUI
        /// callbacks, or listeners added here never fire.
        /// </summary>
        protected Displayable()
        {
            onClick = GetEventListener("onClick");
            onShown = GetEventListener("onShown");
            onHidden = GetEventListener("onHidden");
        }
    }
}
