// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.ObjectDefine (the engine is not
// here): how to make objects of one type.
using System;

namespace VeryFS.Creation.Runtime
{
    /// <summary>Makes creation objects of <see cref="type"/>.</summary>
    public class ObjectDefine
    {
        private readonly Func<ObjectDefine, string, Object> mFactory;

        public readonly Type type;
        public readonly CreationObjectAttribute attribute;

        public ObjectDefine(Type type, CreationObjectAttribute attribute, Func<ObjectDefine, string, Object> factory)
        {
            this.type = type;
            this.attribute = attribute ?? new CreationObjectAttribute();
            mFactory = factory;
        }

        /// <summary>The type's name.</summary>
        public string Name => type.Name;

        /// <summary>Makes an object with id <paramref name="id"/>.</summary>
        public Object Create(string id)
        {
            if (mFactory != null)
            {
                return mFactory(this, id);
            }
            return (Object)Activator.CreateInstance(type, this, id);
        }
    }
}
