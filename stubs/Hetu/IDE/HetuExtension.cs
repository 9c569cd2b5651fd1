// Stand-in for the block IDE's Hetu.IDE.HetuExtension (the block IDE is not here): one named
// extension of the IDE and what it adds once loaded.
using System;
using System.Collections.Generic;
using Hetu.Block;
using VeryFS.Creation.Runtime;

namespace Hetu.IDE
{
    /// <summary>
    /// A named extension: the classes put into it, and, once loaded, the object types, sprite
    /// APIs, project helpers, block modules and block defines they add.
    /// </summary>
    public class HetuExtension
    {
        private readonly List<Type> mTypes = new List<Type>();

        protected readonly List<ObjectDefine> _objectDefines = new List<ObjectDefine>();
        protected readonly List<SpriteAPI> _spriteAPIs = new List<SpriteAPI>();
        protected readonly List<ProjectHelper> _projectHelpers = new List<ProjectHelper>();
        protected readonly List<BlockModuleCreator> _blockModuleCreators = new List<BlockModuleCreator>();
        protected readonly List<BlockDefineCollection> _blockDefineCollections = new List<BlockDefineCollection>();

        public HetuExtension(string name, bool addDefault)
        {
            Name = name;
            AddDefault = addDefault;
        }

        /// <summary>The extension's name.</summary>
        public string Name { get; }

        /// <summary>Whether the extension is on in new projects.</summary>
        public bool AddDefault { get; }

        /// <summary>Whether Load has run.</summary>
        public bool IsLoaded { get; private set; }
        public IReadOnlyList<ProjectHelper> ProjectHelpers => _projectHelpers;

        /// <summary>Puts a class into the extension (before Load).</summary>
        public void AddType(Type type)
        {
            if (type != null && !mTypes.Contains(type))
            {
                mTypes.Add(type);
            }
        }

        /// <summary>Reads what each class of the extension adds; runs once.</summary>
        public void Load()
        {
            if (IsLoaded)
            {
                return;
            }
            IsLoaded = true;
            foreach (var type in mTypes)
            {
                LoadObjectDefine(type);
                LoadSpriteAPI(type);
                LoadProjectHelper(type);
                LoadBlockModuleCreators(type);
                LoadBlockDefineCollections(type);
            }
            foreach (var define in _objectDefines)
            {
                ObjectManager.RegisterDefine(define);
            }
        }

        protected virtual void LoadObjectDefine(Type type)
        {
            var attributes = type.GetCustomAttributes(typeof(CreationObjectAttribute), true);
            if (attributes.Length > 0 && typeof(VeryFS.Creation.Runtime.Object).IsAssignableFrom(type))
            {
                _objectDefines.Add(new ObjectDefine(type, (CreationObjectAttribute)attributes[0], null));
            }
        }

        protected virtual void LoadSpriteAPI(Type type)
        {
            if (type.IsSubclassOf(typeof(SpriteAPI)) && !type.IsAbstract)
            {
                _spriteAPIs.Add((SpriteAPI)Activator.CreateInstance(type));
            }
        }

        protected virtual void LoadProjectHelper(Type type)
        {
            if (type.IsSubclassOf(typeof(ProjectHelper)) && !type.IsAbstract)
            {
                _projectHelpers.Add((ProjectHelper)Activator.CreateInstance(type));
            }
        }

        protected virtual void LoadBlockModuleCreators(Type type)
        {
            var attributes = type.GetCustomAttributes(typeof(BlockModuleExtensionAttribute), false);
            if (attributes.Length > 0 && type.IsSubclassOf(typeof(BlockModule)) && !type.IsAbstract)
            {
                _blockModuleCreators.Add(new BlockModuleCreator(() => (BlockModule)Activator.CreateInstance(type), ((BlockModuleExtensionAttribute)attributes[0]).uid));
            }
        }

        protected virtual void LoadBlockDefineCollections(Type type)
        {
        }

        /// <summary>Registers the extension's block modules and defines with <paramref name="service"/>.</summary>
        public void RegisterBlocks(BlockService service)
        {
            foreach (var creator in _blockModuleCreators)
            {
                creator.Create()?.RegisterAll(service);
            }
            foreach (var collection in _blockDefineCollections)
            {
                collection.RegisterAll(service);
            }
        }

        public override string ToString()
        {
            return $"HetuExtension({Name}, {mTypes.Count} types)";
        }
    }
}
