// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.UIObject (the engine is not here):
// an object of the 2D stage shown by a FairyGUI object. Its place is kept in properties and
// copied to the display object by SyncGO.
using FairyGUI;
using UnityEngine;

namespace VeryFS.Creation.Runtime
{
    /// <summary>
    /// An object of the 2D stage: position (UI pixels), size, scale, rotation, visibility and the
    /// object it follows. Kinds of UI object make <see cref="mGO"/> in OnInitialize.
    /// </summary>
    public class UIObject : Object
    {
        private readonly Vector2Property mPosition = new Vector2Property("Position", Vector2.zero);
        private readonly Vector2Property mSize = new Vector2Property("Size", new Vector2(100f, 100f));
        private readonly Vector2Property mPivot = new Vector2Property("Pivot", new Vector2(0.5f, 0.5f));
        private readonly FloatProperty mScale = new FloatProperty("Scale", 1f);
        private readonly FloatProperty mRotation = new FloatProperty("Rotation", 0f);
        private readonly BoolProperty mVisible = new BoolProperty("Visible", true);
        private readonly ObjectProperty mFollow = new ObjectProperty("Follow");
        private readonly StringProperty mFollowNode = new StringProperty("FollowNode", string.Empty);
        private readonly Vector2Property mFollowOffset = new Vector2Property("FollowOffset", Vector2.zero);

        /// <summary>The display object (null until initialized).</summary>
        protected GObject mGO;

        public UIObject(ObjectDefine define, string id)
            : base(define, id)
        {
            RegisterProperty(PropertyGroup.Transform, mPosition);
            RegisterProperty(PropertyGroup.Transform, mSize);
            RegisterProperty(PropertyGroup.Transform, mPivot);
            RegisterProperty(PropertyGroup.Transform, mScale);
            RegisterProperty(PropertyGroup.Transform, mRotation);
            RegisterProperty(PropertyGroup.Property, mVisible);
            RegisterProperty(PropertyGroup.Property, mFollow);
            RegisterProperty(PropertyGroup.Property, mFollowNode);
            RegisterProperty(PropertyGroup.Property, mFollowOffset);
        }

        /// <summary>The display object.</summary>
        public GObject Go => mGO;

        public Vector2 Position { get => mPosition.Value; set => mPosition.Value.Assign(value); }
        public Vector2 Size { get => mSize.Value; set => mSize.Value.Assign(value); }
        public Vector2 Pivot { get => mPivot.Value; set => mPivot.Value.Assign(value); }
        public float Scale { get => mScale.Value; set => mScale.Value.Assign(value); }
        public float Rotation { get => mRotation.Value; set => mRotation.Value.Assign(value); }
        public bool Visible { get => mVisible.Value; set => mVisible.Value.Assign(value); }

        /// <summary>The object this one follows (null: none).</summary>
        public Object Follow { get => mFollow.Value; set => mFollow.Value.Assign(value); }

        /// <summary>The dummy point of <see cref="Follow"/> this one follows.</summary>
        public string FollowNode { get => mFollowNode.Value; set => mFollowNode.Value.Assign(value); }

        /// <summary>Where this object sits relative to what it follows.</summary>
        public Vector2 FollowOffset { get => mFollowOffset.Value; set => mFollowOffset.Value.Assign(value); }

        /// <summary>Copies position, size, pivot, scale, rotation and visibility to the display object.</summary>
        public void SyncGO()
        {
            if (mGO == null)
            {
                return;
            }
            mGO.SetPivot(Pivot.x, Pivot.y, mGO.pivotAsAnchor);
            mGO.xy = Position;
            mGO.size = Size;
            mGO.SetScale(Scale, Scale);
            mGO.rotation = Rotation;
            mGO.visible = Visible;
        }

        public override void OnPropertyValueChanged(Property prop)
        {
            if (prop == mPosition || prop == mSize || prop == mPivot || prop == mScale || prop == mRotation || prop == mVisible)
            {
                SyncGO();
            }
        }

        /// <summary>Puts the display object in front of its siblings.</summary>
        public void MoveToFront()
        {
            if (mGO?.parent != null)
            {
                mGO.parent.SetChildIndex(mGO, mGO.parent.numChildren - 1);
            }
        }

        /// <summary>Puts the display object behind its siblings.</summary>
        public void MoveToBack()
        {
            mGO?.parent?.SetChildIndex(mGO, 0);
        }

        /// <summary>Moves the display object <paramref name="layers"/> places toward the front.</summary>
        public void MoveForward(int layers)
        {
            MoveBy(layers);
        }

        /// <summary>Moves the display object <paramref name="layers"/> places toward the back.</summary>
        public void MoveBackward(int layers)
        {
            MoveBy(-layers);
        }

        private void MoveBy(int delta)
        {
            var parent = mGO?.parent;
            if (parent == null)
            {
                return;
            }
            int index = parent.GetChildIndex(mGO) + delta;
            index = Mathf.Clamp(index, 0, parent.numChildren - 1);
            parent.SetChildIndex(mGO, index);
        }

        protected override void OnDestroy()
        {
            mGO?.Dispose();
            mGO = null;
            base.OnDestroy();
        }
    }
}
