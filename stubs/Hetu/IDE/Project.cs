// Stand-in for the block IDE's Hetu.IDE.Project (the block IDE is not here): a project's object
// tree, its scene and asset objects, and the sprites the editor shows for them.
using System;
using LitJson;
using VeryFS.Creation.Common;
using VeryFS.Creation.Runtime;
using Object = VeryFS.Creation.Runtime.Object;

namespace Hetu.IDE
{
    /// <summary>
    /// A project: a tree of objects under a <see cref="Scene"/>, plus an object holding its assets.
    /// The saved form is JSON (see <see cref="ToJson"/> and <see cref="FromJson"/>).
    /// </summary>
    public partial class Project
    {
        /// <summary>The kind of project the IDE was last set up for.</summary>
        public static ProjectType CurrentType { get; private set; } = ProjectType.Creative;

        /// <summary>Sets the IDE up for projects of <paramref name="type"/>.</summary>
        public static void InitAs(ProjectType type)
        {
            CurrentType = type;
        }

        /// <summary>What identifies the project across copies.</summary>
        public ProjectManifest manifest = new ProjectManifest();

        /// <summary>The run context the project plays in (null until it runs).</summary>
        public CreationContext context;

        /// <summary>The project's uuid (that of its manifest).</summary>
        public string uuid
        {
            get => manifest.uuid;
            set => manifest.uuid = value;
        }

        public string name = string.Empty;
        public string fileName = string.Empty;

        /// <summary>The project's JSON as last loaded or saved.</summary>
        public JsonData json;

        public Project()
        {
            Manager = new ObjectManager();
            scene = (Scene)Manager.New(typeof(Scene), "Scene", null);
            assets = Manager.New(typeof(Object), "Assets", null);
            SpriteManager = new SpriteManager(this);
        }

        /// <summary>Makes and finds the project's objects.</summary>
        public ObjectManager Manager { get; private set; }

        /// <summary>The scene: the root of the object tree.</summary>
        public Scene scene;

        /// <summary>The object that holds the project's assets.</summary>
        public Object assets;

        /// <summary>The sprites the editor shows.</summary>
        public SpriteManager SpriteManager { get; private set; }

        /// <summary>Takes over <paramref name="newContext"/> as the project's run context.</summary>
        public void ChangeContext(CreationContext newContext)
        {
            context = newContext;
        }

        /// <summary>Takes over <paramref name="newManifest"/> (a copy) as the project's manifest.</summary>
        public void ChangeManifest(ProjectManifest newManifest)
        {
            manifest = newManifest != null ? newManifest.Clone() : new ProjectManifest();
        }

        /// <summary>Destroys the scene's objects; the project then has an empty scene.</summary>
        public void DestroyScene()
        {
            scene?.Destroy();
            scene = (Scene)Manager.New(typeof(Scene), "Scene", null);
            SpriteManager = new SpriteManager(this);
        }

        /// <summary>Writes the project.</summary>
        public virtual JsonData ToJson()
        {
            var data = new JsonData();
            data["uuid"] = uuid ?? string.Empty;
            data["name"] = name ?? string.Empty;
            data["fileName"] = fileName ?? string.Empty;
            data["scene"] = scene.ToJson();
            data["assets"] = assets.ToJson();
            return data;
        }

        /// <summary>Reads the project written by <see cref="ToJson"/>.</summary>
        public virtual void FromJson(JsonData data)
        {
            json = data;
            Manager = new ObjectManager();
            uuid = data.ContainsKey("uuid") ? (string)data["uuid"] : uuid;
            name = data.ContainsKey("name") ? (string)data["name"] : string.Empty;
            fileName = data.ContainsKey("fileName") ? (string)data["fileName"] : string.Empty;
            scene = data.ContainsKey("scene") ? Object.FromJson(data["scene"], Manager) as Scene : null;
            scene = scene ?? (Scene)Manager.New(typeof(Scene), "Scene", null);
            assets = data.ContainsKey("assets") ? Object.FromJson(data["assets"], Manager) : Manager.New(typeof(Object), "Assets", null);
            SpriteManager = new SpriteManager(this);
        }

        /// <summary>A copy of the project (same uuid, copied objects).</summary>
        public virtual Project Clone()
        {
            var copy = (Project)Activator.CreateInstance(GetType());
            copy.FromJson(JsonMapper.ToObject(ToJson().ToJson()));
            return copy;
        }

        public override string ToString()
        {
            return $"{GetType().Name}({name})";
        }
    }
}
