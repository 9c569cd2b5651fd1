// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.IObjectManager (the engine is not
// here): makes and finds the objects of a project.
using System;
using LitJson;

namespace VeryFS.Creation.Runtime
{
    /// <summary>Makes and finds the objects of one project.</summary>
    public interface IObjectManager
    {
        /// <summary>Makes an object of <paramref name="type"/> named <paramref name="name"/>, its properties read from <paramref name="data"/>.</summary>
        Object New(Type type, string name, JsonData data);

        /// <summary>The object with id <paramref name="id"/>, or null.</summary>
        Object Find(string id);
    }
}
