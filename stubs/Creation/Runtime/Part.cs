// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.Part (the engine is not here): an
// object placed in the 3D world. Nothing is drawn; its place is kept in properties.
using UnityEngine;

namespace VeryFS.Creation.Runtime
{
    /// <summary>An object in the 3D world: position, rotation, scale and transparency.</summary>
    public class Part : Object
    {
        private readonly Vector3Property mPosition = new Vector3Property("Position", Vector3.zero);
        private readonly Vector3Property mEulerAngles = new Vector3Property("Rotation", Vector3.zero);
        private readonly FloatProperty mScale = new FloatProperty("Scale", 1f);
        private readonly FloatProperty mTransparency = new FloatProperty("Transparency", 1f);
        private readonly BoolProperty mVisible = new BoolProperty("Visible", true);

        public Part(ObjectDefine define, string id)
            : base(define, id)
        {
            RegisterProperty(PropertyGroup.Transform, mPosition);
            RegisterProperty(PropertyGroup.Transform, mEulerAngles);
            RegisterProperty(PropertyGroup.Transform, mScale);
            RegisterProperty(PropertyGroup.Property, mTransparency);
            RegisterProperty(PropertyGroup.Property, mVisible);
        }

        public Vector3 Position { get => mPosition.Value; set => mPosition.Value.Assign(value); }
        public Vector3 EulerAngles { get => mEulerAngles.Value; set => mEulerAngles.Value.Assign(value); }
        public float Scale { get => mScale.Value; set => mScale.Value.Assign(value); }
        public float Transparency { get => mTransparency.Value; set => mTransparency.Value.Assign(value); }
    }
}
