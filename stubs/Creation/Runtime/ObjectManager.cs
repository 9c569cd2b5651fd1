// Stand-in for the 3D creation engine's object manager (the engine is not here): makes objects
// from their registered definitions and keeps them by id.
using System;
using System.Collections.Generic;
using LitJson;

namespace VeryFS.Creation.Runtime
{
    /// <summary>Makes objects from registered definitions and keeps them by id.</summary>
    public class ObjectManager : IObjectManager
    {
        private static readonly Dictionary<Type, ObjectDefine> sDefines = new Dictionary<Type, ObjectDefine>();

        private readonly Dictionary<string, Object> mObjects = new Dictionary<string, Object>();
        private int mNextId;

        /// <summary>Registers how objects of a type are made (a later one replaces an earlier one).</summary>
        public static void RegisterDefine(ObjectDefine define)
        {
            sDefines[define.type] = define;
        }

        /// <summary>The definition for <paramref name="type"/>; made by default when none is registered.</summary>
        public static ObjectDefine GetDefine(Type type)
        {
            if (!sDefines.TryGetValue(type, out var define))
            {
                define = new ObjectDefine(type, new CreationObjectAttribute(), null);
                sDefines[type] = define;
            }
            return define;
        }

        public Object New(Type type, string name, JsonData data)
        {
            var id = (++mNextId).ToString();
            var obj = GetDefine(type).Create(id);
            obj.Manager = this;
            obj.Name = name;
            if (data != null)
            {
                obj.ReadProperties(data);
            }
            mObjects[id] = obj;
            return obj;
        }

        /// <summary>The project service of type T: the first made, or a new one.</summary>
        public T GetService<T>()
            where T : Object
        {
            foreach (var o in mObjects.Values)
            {
                if (o is T t)
                {
                    return t;
                }
            }
            return (T)New(typeof(T), typeof(T).Name, null);
        }

        public Object Find(string id)
        {
            mObjects.TryGetValue(id ?? string.Empty, out var obj);
            return obj;
        }
    }
}
