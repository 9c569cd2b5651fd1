/*
 * Connects the hotfix block extensions to the Hetu editor. RegisterAll records each extension type
 * with ExtensionManager and loads the extensions. It then hooks two filters, one on target choices
 * and one on block templates. The generic define and module bases build a block and its
 * instruction, and guard each registration. HetuExtensionHotfix finds object defines, sprite APIs,
 * project helpers, block modules and block defines on types by reflection, and logs and skips any
 * type that throws.
 */
using System;

using FairyGUI;

using VeryFS.Creation.Runtime;
using VeryFS.Creation.Editor;

using Hetu.Block;
using Hetu.Block.Instructions;
using Hetu;
using Hetu.IDE;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public static class HetuExtensions
    {
        //------------------------------plugin block Extensions------------------------------
        public static void RegisterAll()
        {
            // Each Register call records an extension type. The loop below then loads every
            // extension the manager returns.
            UIExtensions.Register();
            AnimationExtensions.Register();
            PatchesExtensions.Register();

            var extensions = ExtensionManager.GetHetuExtensions();
            foreach (var extension in extensions)
            {
                extension.Load();
            }

            // These handlers are subscribed with +=, so calling RegisterAll a second time would
            // add each handler again.
            TargetDropList.filterExtension += FilterExtension;
            SpriteAPI.BlockTemplatesFilter += FilterBlockTemplate;
        }

        public static void RegisterExtension<T>()
        {
            var extensionType = typeof(T);
            // The factory turns the type's extension attribute into a HetuExtensionHotfix that
            // carries its name and AddDefault flag.
            ExtensionManager.RegisterExtension(extensionType, attribute => new HetuExtensionHotfix(attribute.ExtensionName, attribute.AddDefault));
        }

        /// <summary>
        /// Returns true only when seperate is set and the pair is an ImageSet and a UIView, in
        /// either order. Every other case returns false.
        /// </summary>
        private static bool FilterExtension(VeryFS.Creation.Runtime.Object source, VeryFS.Creation.Runtime.Object target, bool seperate)
        {
            if (seperate)
            {
                if (source is ImageSet && target is UIView)
                {
                    return true;
                }
                else if (source is UIView && target is ImageSet)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool FilterBlockTemplate(Sprite sprite, Block template)
        {
            // For the two ad-container texture blocks, the result depends on whether the sprite's
            // object has in-game ads. Every other template returns true.
            if (template.define is ChangeADContainerTextureDefine || template.define is NextADContainerTextureDefine)
            {
                return VeryFS.Utilities.Singleton<IngameAdsManager>.Instance.ExistObjectAds(sprite.GetObject());
            }
            return true;
        }
    }

    /// <summary>
    /// Create calls NewInstruction, and the base version throws, so every subclass must override
    /// it.
    /// </summary>
    public abstract class BlockDefineImpl : BlockDefine
    {
        protected abstract void OnCreate(Block block);
        public override bool IsDefault => true;

        public override Block Create()
        {
            var block = new Block(this.Service, this, this.NewInstruction());
            this.OnCreate(block);
            return block;
        }

        public override Instruction NewInstruction()
        {
            throw new Exception("You should override this function to createion instrunction");
        }
    }

    public abstract class BlockDefineHotfixImpl<Ins> : BlockDefine
        where Ins : Instruction, new()
    {
        protected abstract void OnCreate(Block block);
        public override bool IsDefault => true;

        public override Block Create()
        {
            // The instruction is built before OnCreate, so subclasses add sections to a block that
            // already has its instruction. Each block gets its own new Ins.
            var block = new Block(this.Service, this, this.NewInstruction());
            this.OnCreate(block);
            return block;
        }

        public override Instruction NewInstruction()
        {
            return new Ins();
        }
    }

    public abstract class BlockModuleHotfix : BlockModule
    {
        /// <summary>
        /// Builds the define with its parameterless constructor and registers it for the given
        /// object types. A failure is logged and skipped, so one bad define does not stop the
        /// module's other registrations.
        /// </summary>
        protected void RegisterHotfix<T>(BlockService service, params Type[] limitTypes)
            where T : BlockDefine, new()
        {
            try
            {
                var def = new T();
                Register(service, def, limitTypes);
            }
            catch (Exception exce)
            {
                HotLog.Debug(string.Format("{0}RegisterHotfix {1} failed!, error={2}", "[HetuExtension]", typeof(T), exce));
            }
        }
    }

    public class HetuExtensionHotfix : HetuExtension
    {
        public HetuExtensionHotfix(string name, bool addDefault)
            : base(name, addDefault)
        { }

        protected override void LoadObjectDefine(Type type)
        {
            try
            {
                var attributes = type.GetCustomAttributes(typeof(CreationObjectExtensionAttribute), true);
                // Inherited attributes count here, unlike in the block lookups below, and only the
                // first match is used.
                var attribute = attributes.Length > 0 ? attributes[0] as CreationObjectExtensionAttribute : null;
                if (attribute != null)
                {
                    // The service check runs first, so a CreationServiceExtensionAttribute subclass
                    // keeps its service name.
                    if (attribute is CreationServiceExtensionAttribute serviceExtensionAttribute)
                    {
                        // Each object define creates its instances through the type's constructor
                        // that takes a define and an id.
                        var define = new ObjectDefine(type, new CreationServiceAttribute(serviceExtensionAttribute.name, serviceExtensionAttribute.isContainer, serviceExtensionAttribute.hideInEditor), (define, id) => Activator.CreateInstance(type, define, id) as VeryFS.Creation.Runtime.Object);
                        this._objectDefines.Add(define);
                    }
                    else if (attribute is CreationObjectExtensionAttribute objAttribute)
                    {
                        var define = new ObjectDefine(type, new CreationObjectAttribute(objAttribute.isContainer, objAttribute.hideInEditor), (define, id) => Activator.CreateInstance(type, define, id) as VeryFS.Creation.Runtime.Object);
                        this._objectDefines.Add(define);
                    }
                }
            }
            catch (Exception ex)
            {
                IDELog.Debug(string.Format("{0}LoadObjectDefine error={1}", "[HetuExtension]", ex));
            }
        }

        protected override void LoadSpriteAPI(Type type)
        {
            try
            {
                var cls = typeof(SpriteAPI);
                // IsSubclassOf excludes SpriteAPI itself. A derived type with no parameterless
                // constructor throws and is logged.
                if (type.IsSubclassOf(cls))
                {
                    var api = Activator.CreateInstance(type) as SpriteAPI;
                    this._spriteAPIs.Add(api);
                }
            }
            catch (Exception ex)
            {
                IDELog.Debug(string.Format("{0}LoadSpriteAPI error={1}", "[HetuExtension]", ex));
            }
        }

        protected override void LoadProjectHelper(Type type)
        {
            try
            {
                var cls = typeof(ProjectHelper);
                if (type.IsSubclassOf(cls))
                {
                    var helper = Activator.CreateInstance(type) as ProjectHelper;
                    this._projectHelpers.Add(helper);
                }
            }
            catch (Exception ex)
            {
                IDELog.Debug(string.Format("{0}LoadProjectHelper error={1}", "[HetuExtension]", ex));
            }
        }

        protected override void LoadBlockModuleCreators(Type type)
        {
            try
            {
                // Only the type's own attribute counts here. The module instance is created
                // whenever the creator calls its lambda.
                var attributes = type.GetCustomAttributes(typeof(BlockModuleExtensionAttribute), false);
                var attribute = attributes.Length > 0 ? attributes[0] as BlockModuleExtensionAttribute : null;
                if (attribute != null)
                {
                    this._blockModuleCreators.Add(new BlockModuleCreator(() => Activator.CreateInstance(type) as BlockModule, attribute.uid));
                }
            }
            catch (Exception ex)
            {
                IDELog.Debug(string.Format("{0}LoadBlockModuleCreators error={1}", "[HetuExtension]", ex));
            }
        }

        protected override void LoadBlockDefineCollections(Type type)
        {
            try
            {
                var attributes = type.GetCustomAttributes(typeof(BlockDefineExtensionHotfixAttribute), false);
                var attribute = attributes.Length > 0 ? attributes[0] as BlockDefineExtensionHotfixAttribute : null;
                if (attribute != null)
                {
                    // Defines that share a moduleId go into one collection, which is created the
                    // first time that id is seen.
                    var module = this._blockDefineCollections.Find(x => x.moduleId == attribute.moduleId);
                    if (module == null)
                    {
                        module = new BlockDefineCollection(attribute.moduleId);
                        this._blockDefineCollections.Add(module);
                    }

                    var define = Activator.CreateInstance(type) as BlockDefine;
                    module.AddDefine(define);
                }
            }
            catch (Exception ex)
            {
                IDELog.Debug(string.Format("{0}LoadBlockDefineCollections error={1}", "[HetuExtension]", ex));
            }
        }
    }

    /// <summary>
    /// Marks a block define type for LoadBlockDefineCollections and names the module collection it
    /// joins.
    /// </summary>
    public class BlockDefineExtensionHotfixAttribute : System.Attribute
    {
        public readonly string moduleId;

        public BlockDefineExtensionHotfixAttribute(string moduleId)
        {
            this.moduleId = moduleId;
        }
    }
}
