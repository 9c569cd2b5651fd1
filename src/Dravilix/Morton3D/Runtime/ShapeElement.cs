/*
 * Abstract base that gives every shape element a new FairyGUI graph object.
 */
using FairyGUI;
using UnityEngine;

namespace Dravilix.Morton3D.Runtime
{
    public abstract class ShapeElement : GUIElement
    {
        protected ShapeElement() : base(UIObjectFactory.NewObject(ObjectType.Graph)) { }
    }
}
