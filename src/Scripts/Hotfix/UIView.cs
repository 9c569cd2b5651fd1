/*
 * Bridges FairyGUI packages into the editor's object and asset model. UIPackageObject loads a
 * package by its Name and adds the package's unpacked materials to the project asset library.
 * UIPackageAsset.Unpack walks a loaded package, turning eligible components into UIViewAsset
 * entries and images into UIIconAsset entries, each with a config from UIViewConfig.
 * UIViewAsset.Create builds a UIView whose View and Package come from splitting the config name
 * "View.Package". UIView creates the FairyGUI object in OnInitialize, works out its Type from the
 * object's class and mirrors later property edits onto it. During play it records controller
 * pages, touched transitions and a title/icon/progress snapshot of the whole tree, so that OnStop
 * can put them back.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using JetBrains.Annotations;
using LitJson;
using SkiaSharp;
using UnityEngine;
using VeryFS.Creation.Runtime;
using UIObject = VeryFS.Creation.Runtime.UIObject;
using Hetu.IDE;
using ScratchIDE;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using Object = VeryFS.Creation.Runtime.Object;

#pragma warning disable 436

namespace Scripts.Hotfix
{
    /// <summary>
    /// Scene object wrapping one FairyGUI object held in mGO; nothing is pushed to it until
    /// OnInitialize has created it and set IsInitialized.
    /// </summary>
    [HetuExtension("UI")]
    [CreationObjectExtension]
    public class UIView : UIObject
    {
        /// <summary>
        /// Values for the Type property, chosen in OnInitialize from the class of the created
        /// object and matched again by UIViewAsset.GetIcon(string).
        /// </summary>
        public const string TypeButton = "Button";
        public const string TypeLabel = "Label";
        public const string TypeProgressBar = "ProgressBar";
        public const string TypeList = "List";
        public const string TypeComponent = "Component";

        [ReadOnly]
        private readonly StringProperty mType = new StringProperty("Type", string.Empty);
        private readonly StringProperty mView = new StringProperty("View", string.Empty);
        private readonly StringProperty mPackage = new StringProperty("Package", string.Empty);
        /// <summary>
        /// Anchor maps to pivotAsAnchor and Disable to both touchable and grayed.
        /// </summary>
        private readonly BoolProperty mAnchor = new BoolProperty("Anchor", true);
        private readonly BoolProperty mDisable = new BoolProperty("Disable", false);
        private readonly StringProperty mTitle = new StringProperty("Title", "Title");
        [AssetItem(AssetType.UIIcon)]
        private readonly StringProperty mIcon = new StringProperty("Icon", "");
        /// <summary>
        /// Transparency becomes alpha; Value and MaxValue only reach the object when it is a
        /// progress bar.
        /// </summary>
        private readonly FloatProperty mTransparency = new FloatProperty("Transparency", 1);
        private readonly FloatProperty mValue = new FloatProperty("Value", 1);
        private readonly FloatProperty mMaxValue = new FloatProperty("MaxValue", 100);

        /// <summary>
        /// True only when a button or label has a direct child named "title" or "icon"; reset to
        /// false on every OnInitialize and read by IsActiveProperty.
        /// </summary>
        private bool mExistTitle;
        private bool mExistIcon;
        /// <summary>
        /// Non-null only for a progress bar or a detected list, so property handlers null-check
        /// them before use.
        /// </summary>
        private GProgressBar mProgressBar;
        private GList mList;
        /// <summary>
        /// Maps each controller changed through SetControllerState to the page it showed before its
        /// first change in a run; OnStop writes these pages back and clears the map.
        /// </summary>
        private Dictionary<Controller, string> mControllerStates = new Dictionary<Controller, string>();
        /// <summary>
        /// Transitions started through PlayTransition and not stopped through StopTransition;
        /// OnStop rewinds them.
        /// </summary>
        private List<Transition> mDirtyTransitions = new List<Transition>();
        /// <summary>
        /// Keys passed to GObjectState.Get/Set for every object in the tree; the list is static, so
        /// all UIView instances share it.
        /// </summary>
        public static readonly List<string> saveStates = new List<string>() { "title", "icon", "progress" };
        /// <summary>
        /// Snapshot filled in OnPlay and consumed and cleared by RestoreUIStates in OnStop.
        /// </summary>
        private List<GObjectState> mUIStates = new List<GObjectState>();

        /// <summary>
        /// Getters cast the property's boxed Value; setters call Assign on that value instead of
        /// replacing the property object.
        /// </summary>
        public string Type { get => (string)mType.Value; set => mType.Value.Assign(value); }
        public string View { get => (string)mView.Value; set => mView.Value.Assign(value); }
        public string Package { get => (string)mPackage.Value; set => mPackage.Value.Assign(value); }
        public bool Anchor { get => (bool)mAnchor.Value; set => mAnchor.Value.Assign(value); }
        public bool Disable { get => (bool)mDisable.Value; set => mDisable.Value.Assign(value); }
        public string Title { get => (string)mTitle.Value; set => mTitle.Value.Assign(value); }
        public string Icon { get => (string)mIcon.Value; set => mIcon.Value.Assign(value); }
        public float Transparency { get => (float)mTransparency.Value; set => mTransparency.Value.Assign(value); }
        public float Value { get => (float)mValue.Value; set => mValue.Value.Assign(value); }
        public float MaxValue { get => (float)mMaxValue.Value; set => mMaxValue.Value.Assign(value); }
        public bool ExistTitle => mExistTitle;
        public bool ExistIcon => mExistIcon;


        /// <summary>
        /// Type goes into the General group and every other property into the Property group.
        /// </summary>
        public UIView(ObjectDefine define, string id) : base(define, id)
        {
            RegisterProperty(PropertyGroup.General, mType);
            RegisterProperty(PropertyGroup.Property, mTitle);
            RegisterProperty(PropertyGroup.Property, mIcon);
            RegisterProperty(PropertyGroup.Property, mAnchor);
            RegisterProperty(PropertyGroup.Property, mPackage);
            RegisterProperty(PropertyGroup.Property, mView);
            RegisterProperty(PropertyGroup.Property, mDisable);
            RegisterProperty(PropertyGroup.Property, mTransparency);
            RegisterProperty(PropertyGroup.Property, mValue);
            RegisterProperty(PropertyGroup.Property, mMaxValue);
        }
        
        /// <summary>
        /// Hides properties that do not apply to the current Type. For a button with no "icon"
        /// child, Icon is inactive, and Value and MaxValue are never active for buttons or labels.
        /// A progress bar hides Title and Icon but lets base decide for Value and MaxValue. Lists,
        /// components and the empty Type before initialization fall to the default branch, which
        /// hides all four.
        /// </summary>
        public override bool IsActiveProperty(Property p)
        {
            switch (Type)
            {
                case TypeProgressBar:
                    if (p == mTitle || p == mIcon)
                        return false;
                    break;
                case TypeButton:
                case TypeLabel:
                    if (p == mValue || p == mMaxValue)
                        return false;
                    if (p == mTitle)
                        return mExistTitle;
                    if (p == mIcon)
                        return mExistIcon;
                    break;
                default:
                    if (p == mTitle || p == mIcon || p == mValue)
                        return false;
                    if (p == mMaxValue)
                        return false;
                    break;
            }
            return base.IsActiveProperty(p);
        }

        /// <summary>
        /// Creates the view from Package and View. If that fails or the result is not a component,
        /// it builds a placeholder that shows the error instead, so the object still has something
        /// to display and size.
        /// </summary>
        public override void OnInitialize()
        {
            mGO = UIPackage.CreateObject(Package, View);
            if (mGO == null || mGO.asCom == null)
            {
                var msg = "UnknownError";
                // Separates the case where an object was created but is not a component, which
                // reports its package item type, from the case where nothing was created.
                if (mGO != null && mGO.asCom == null)
                {
                    msg = $"{View}.{Package} Type Error=>{mGO.packageItem.type}";
                    HotLog.Debug($"[HetuExtension]Create ui object {View}.{Package} failed, type={mGO.packageItem.type}!");
                }
                else
                {
                    msg = "Create " + View + "." + Package + " Failed!";
                    HotLog.Debug("[HetuExtension]Create ui object " + View + "." + Package + " failed!");
                }
                // The placeholder is a white rectangle bound to the component's size plus a red,
                // centered, 24-point error text.
                mGO = UIObjectFactory.NewObject(ObjectType.Component);
                mGO.size = new Vector2(100, 100);
                var g = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
                g.DrawRect(mGO.width, mGO.height, 0, Color.white, Color.white);
                mGO.asCom.AddChild(g);
                g.AddRelation(mGO, RelationType.Size);
                var lb = UIObjectFactory.NewObject(ObjectType.Text).asTextField;
                lb.textFormat.size = 24;
                lb.color = Color.red;
                lb.textFormat.align = AlignType.Center;
                lb.align = AlignType.Center;
                lb.verticalAlign = VertAlignType.Middle;
                lb.text = msg;
                mGO.asCom.AddChild(lb);
                // Resized after the text is added so textWidth is known. A text 220 wide gives a
                // 300x100 placeholder, and the rectangle follows through its Size relation.
                mGO.size = new Vector2(lb.textWidth + 80, 100);
                lb.Center();
                lb.AddRelation(mGO, RelationType.Center_Center);
                lb.AddRelation(mGO, RelationType.Middle_Middle);
            }
            // Size is copied from the created object before it is attached under the global UI
            // root and synced.
            Size = mGO.size;
            context.global.ui.AddChild(mGO);
            // 将 mGO 同步到IDE
            SyncGO();
            IsInitialized = true;
            mExistTitle = mExistIcon = false;
            // GButton, GLabel and GProgressBar all derive from GComponent, so they must be tested
            // before the generic GComponent branch or they would all be typed as components.
            if (mGO is GButton)
            {
                Type = TypeButton;
                mExistTitle = mGO.asCom.GetChild("title") != null;
                mExistIcon = mGO.asCom.GetChild("icon") != null;
            }
            else if (mGO is GLabel)
            {
                Type = TypeLabel;
                mExistTitle = mGO.asCom.GetChild("title") != null;
                mExistIcon = mGO.asCom.GetChild("icon") != null;
            }
            else if (mGO is GProgressBar)
            {
                Type = TypeProgressBar;
                mProgressBar = mGO.asProgress;
                mProgressBar.value = Value;
                mProgressBar.max = MaxValue;
            }
            else if (mGO is GComponent component)
            {
                // A component counts as a list only under the rule in IsGList, and mList then
                // holds its first direct GList child.
                if (IsGList(component))
                {
                    Type = TypeList;
                    mList = GetFirst<GList>(component);
                }
                else
                {
                    Type = TypeComponent;
                }
            }
            else
            {
                Type = TypeComponent;
            }

            // Pushes the initial property values onto the object, resolving Icon through
            // GetItemUrl as the Icon handler below also does.
            mGO.text = Title;
            mGO.alpha = Transparency;
            mGO.icon = GetItemUrl(Icon);
            mGO.touchable = !Disable;
            mGO.grayed = Disable;
            mGO.pivotAsAnchor = Anchor;
        }

        /// <summary>
        /// Undoes runtime UI changes in a fixed order: controller pages, then recorded transitions,
        /// then the OnPlay snapshot, and only then the base stop logic.
        /// </summary>
        protected override void OnStop()
        {
            // reset ui state
            foreach (var kv in mControllerStates)
            {
                kv.Key.selectedPage = kv.Value;
            }
            mControllerStates.Clear();

            foreach (var ts in mDirtyTransitions)
            {
                // Each recorded transition is played once with zero delay and start/end times and
                // then stopped; the list is cleared so the next run starts empty.
                ts.Play(1, 0, 0, 0, null);
                ts.Stop();
            }
            mDirtyTransitions.Clear();

            RestoreUIStates();
            base.OnStop();
        }

        /// <summary>
        /// Applies property edits to the live object. Edits before initialization are ignored
        /// because mGO does not exist yet, and "Size" is dropped here without reaching the base
        /// handler.
        /// </summary>
        public override void OnPropertyValueChanged(Property prop)
        {
            if (!IsInitialized)
                return;
            if (prop.Name == "Size")
                return;
            
            switch (prop.Name)
            {
                case "Disable":
                    mGO.touchable = !Disable;
                    mGO.grayed = Disable;
                    break;
                case "Anchor":
                    mGO.pivotAsAnchor = Anchor;
                    break;
                case "Title":
                    mGO.text = Title;
                    break;
                case "Transparency":
                    mGO.alpha = Transparency;
                    break;
                case "Icon":
                    mGO.icon = GetItemUrl(Icon);
                    break;
                case "Value":
                    if (mProgressBar != null)
                        mProgressBar.value = Value;
                    break;
                case "MaxValue":
                    if (mProgressBar != null)
                        mProgressBar.max = MaxValue;
                    break;
                // "ListItem" is not registered by this class. When a property of that name
                // changes, all list children are removed with dispose set to true.
                case "ListItem":
                    if (mList != null)
                        mList.RemoveChildren(0, -1, true);
                    break;
                default:
                    base.OnPropertyValueChanged(prop);
                    break;
            }
        }

        /// <summary>
        /// The snapshot is taken after base.OnPlay, and RestoreUIStates in OnStop applies it in the
        /// same order it was saved.
        /// </summary>
        protected override void OnPlay()
        {
            base.OnPlay();
            SaveUIStates(mGO, mUIStates);
        }

        /// <summary>
        /// Resolves childPath with GetChildByPath and does nothing if no child matches. Changes
        /// made here are undone at stop only for keys in saveStates, through the OnPlay snapshot.
        /// </summary>
        public void SetChildProperty(string childPath, string propertyKey, string value)
        {
            var child = mGO.asCom.GetChildByPath(childPath);
            if (child != null)
            {
                GObjectState.Set(child, propertyKey, value);
            }
        }

        /// <summary>
        /// An empty childPath targets the root component. A missing or non-component child, or an
        /// unknown controller, makes the call do nothing.
        /// </summary>
        public void SetControllerState(string childPath, string controller, string state)
        {
            var c = mGO.asCom;
            if (!string.IsNullOrEmpty(childPath))
            {
                c = mGO.asCom.GetChildByPath(childPath)?.asCom;
            }
            if (c != null)
            {
                var ctrl = c.GetController(controller);
                if (ctrl != null)
                {
                    // Only the page from before the first change is kept, so repeated calls in one
                    // run still restore the original page.
                    if (!mControllerStates.ContainsKey(ctrl))
                    {
                        mControllerStates.Add(ctrl, ctrl.selectedPage);
                    }
                    ctrl.selectedPage = state;
                }
            }
        }

        /// <summary>
        /// Resolves the target the same way as SetControllerState and records the transition once,
        /// however often it is played.
        /// </summary>
        public void PlayTransition(string childPath, string transitionName)
        {
            var c = mGO.asCom;
            if (!string.IsNullOrEmpty(childPath))
            {
                c = mGO.asCom.GetChildByPath(childPath)?.asCom;
            }
            if (c != null)
            {
                var ts = c.GetTransition(transitionName);
                if (ts != null)
                {
                    if (!mDirtyTransitions.Contains(ts))
                    {
                        mDirtyTransitions.Add(ts);
                    }
                    ts.Play();
                }
            }
        }

        public void StopTransition(string childPath, string transitionName)
        {
            var c = mGO.asCom;
            if (!string.IsNullOrEmpty(childPath))
            {
                c = mGO.asCom.GetChildByPath(childPath)?.asCom;
            }
            if (c != null)
            {
                var ts = c.GetTransition(transitionName);
                if (ts != null)
                {
                    // Removing it from the record means OnStop will not replay or stop this
                    // transition again.
                    mDirtyTransitions.Remove(ts);
                    ts.Stop();
                }
            }
        }

        /// <summary>
        /// Depth-first: adds one entry per key for the object, then recurses into each child of a
        /// component. A root with four descendants gives 15 entries, with parents before their
        /// children.
        /// </summary>
        private void SaveUIStates(GObject obj, List<GObjectState> states)
        {
            foreach (var key in saveStates)
            {
                states.Add(new GObjectState()
                {
                    target = obj,
                    name = key,
                    value = GObjectState.Get(obj, key),
                });
            }
            if (obj is GComponent c)
            {
                for (var i = 0; i < c.numChildren; i++)
                {
                    SaveUIStates(c.GetChildAt(i), states);
                }
            }
        }

        private void RestoreUIStates()
        {
            foreach (var s in mUIStates)
            {
                GObjectState.Set(s.target, s.name, s.value);
            }
            mUIStates.Clear();
        }

        /// <summary>
        /// True only when exactly one direct child is a GList and no other direct child is a
        /// component. The GList test comes first because GList is itself a GComponent. For example,
        /// [image, list, text] gives true, [list, list] gives false, and [list, button] returns
        /// false on reaching the button.
        /// </summary>
        private bool IsGList(GComponent component)
        {
            var count = 0;
            foreach (var obj in component.GetChildren())
            {
                if (obj is GList)
                {
                    count++;
                }
                else if (obj is GComponent)
                {
                    return false;
                }
            }
            return count == 1;
        }

        /// <summary>
        /// Returns the first direct child of type T in child order, or null; grandchildren are not
        /// searched.
        /// </summary>
        private T GetFirst<T>(GComponent component) where T : GObject
        {
            foreach (var obj in component.GetChildren())
            {
                if (obj is T t)
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Converts "Item.Package" into a package item URL. "btn_ok.Common" calls
        /// GetItemURL("Common", "btn_ok"). Null, empty and dot-free strings are returned unchanged,
        /// and segments after the second are ignored.
        /// </summary>
        public static string GetItemUrl(string str)
        {
            if (string.IsNullOrEmpty(str))
                return str;
            if (!str.Contains(".")) return str;
            var arr = str.Split(".");
            return UIPackage.GetItemURL(arr.Length > 1 ? arr[1] : arr[0], arr[0]);
        }
    }

    /// <summary>
    /// Scene object whose Name is the FairyGUI package name; it loads the package while it exists
    /// and removes it when destroyed.
    /// </summary>
    [HetuExtension("UI")]
    [CreationObjectExtension]
    public class UIPackageObject : Object
    {
        private readonly IntProperty mAssetId = new IntProperty("AssetId", 0);
        public int AssetId { get => (int)mAssetId.Value; set => mAssetId.Value.Assign(value); }
        public UIPackageObject(ObjectDefine define, string id) : base(define, id)
        {
            RegisterProperty(PropertyGroup.General, mAssetId);
        }

        public override void OnInitialize()
        {
            // The package is added before the asset lookup below. A UIPackageAsset's Unpack reads
            // the package through UIPackage.GetByName and would find nothing without it.
            UIPackage.AddPackage(Name, HetuUtils.loadFromPersistentPath);
            IsInitialized = true;

            // 在初始化的时候 将所有应用的ui图集添加到资源管理器中，方便管理
            var proxy = VeryFacade.Instance.RetrieveProxy("ProjectProxy") as ProjectProxy;
            // Each material unpacked from the asset named after this package is added to the
            // project asset library.
            var materialAsset = proxy.AssetLibrary.GetAsset(MaterialType.Package, Name);
            if (materialAsset != null)
            {
                var list = materialAsset.Unpack();
                foreach (var material in list)
                    proxy.AssetLibrary.AddAsset(material);
            }
        }

        /// <summary>
        /// Removes the package only if this object loaded it and a package with this Name is still
        /// registered.
        /// </summary>
        protected override void OnDestroy()
        {
            if (IsInitialized)
            {
                var package = UIPackage.GetByName(Name);
                if (package != null)
                {
                    UIPackage.RemovePackage(Name);
                }
            }
            base.OnDestroy();
        }
    }

    /// <summary>
    /// Asset library entry for one package resource; resource.Name is used as the package name when
    /// unpacking.
    /// </summary>
    [HetuExtension("UI")]
    public class UIPackageAsset : MaterialAsset
    {
        public const string TAG = "[UIExtension]";

        public readonly ResourceNode resource;
        public MaterialAsset[] assets;

        public UIPackageAsset(BaseConfig config, ResourceNode node) : base(config)
        {
            // 在ide里面ui包的id单独作为类型了
            typeName = "Type_UI";
            resource = node;
        }

        public override string Icon => "ui://Hetu/icon_ui";

        /// <summary>
        /// Builds creation data holding AssetId and asks the manager for a UIPackageObject; the
        /// as-cast yields null if the manager returns another type.
        /// </summary>
        public static UIPackageObject CreateObject(IObjectManager manager, string name, int assetID)
        {
            JsonData json = new JsonData();
            json["AssetId"] = assetID;
            UIPackageObject package = manager.New(typeof(UIPackageObject), name, json) as UIPackageObject;
            return package;
        }

        /// <summary>
        /// Same as CreateObject, but also adds the instance to parent using this asset's config ID.
        /// </summary>
        public override Object Create(Object parent, string name)
        {
            var instance = CreateObject(parent.Manager, name, config.GetAssetID());
            parent.AddChild(instance);
            return instance;
        }

        public override ResourceNode[] GetResources()
        {
            return new List<ResourceNode>
            {
                resource
            }.ToArray();
        }

        /// <summary>
        /// Appends the package's view and icon assets to the base list. They are computed on the
        /// first call and cached in assets, including the empty array used when no package of that
        /// name is loaded, so later calls reuse that result.
        /// </summary>
        public override List<MaterialAsset> Unpack()
        {
            var list = base.Unpack();
            if (assets == null)
            {
                var pkgName = resource.Name;
                var package = UIPackage.GetByName(pkgName);
                if (package != null)
                {
                    var resources = package.GetItems();
                    List<MaterialAsset> materials = new List<MaterialAsset>();
                    foreach (var res in resources)
                    {
                        // Decremented once per package item, including skipped ones, and each
                        // created asset takes the new value. With the generator at 0, the first
                        // item gets -1 and the second -2, and a skipped skin still uses one.
                        --AssetLibrary.LocalIdGenerator;
                        if (res.type == PackageItemType.Component)
                        {
                            // Components whose names start with "SKIN_" are left out of the asset
                            // list.
                            if (res.name.StartsWith("SKIN_"))
                                continue; // 皮肤不需要
                            // Only plain components, buttons, labels and progress bars become view
                            // assets; other component object types are dropped.
                            switch (res.objectType)
                            {
                                case ObjectType.Component:
                                case ObjectType.Button:
                                case ObjectType.Label:
                                case ObjectType.ProgressBar:
                                    {
                                        // The name "Item.Package" is the format UIViewAsset.Create
                                        // and UIView.GetItemUrl split on the dot.
                                        var viewConfig = UIViewConfig.Create(res.name + "." + package.name, AssetLibrary.LocalIdGenerator);
                                        materials.Add(new UIViewAsset(viewConfig, this, res));
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        else if (res.type == PackageItemType.Image)
                        {
                            // Package images become icon assets whose config carries the image's
                            // item URL.
                            var icon = UIViewConfig.CreateIconAsset(AssetLibrary.LocalIdGenerator, package, res);
                            materials.Add(new UIIconAsset(icon));
                        }
                    }

                    assets = materials.ToArray();
                }
                else
                {
                    assets = Array.Empty<MaterialAsset>();
                }
            }

            list.AddRange(assets);
            return list;


        }
    }

    /// <summary>
    /// Asset for one view in a package; instantiating it yields a UIView.
    /// </summary>
    [HetuExtension("UI")]
    public class UIViewAsset : MaterialAsset
    {
        public readonly UIPackageAsset package;
        public readonly PackageItem packageItem;

        public override bool IsSpriteAsset => true;

        public override string GroupName => "UI";

        /// <summary>
        /// The icon comes from the package item's object type through the ObjectType overload of
        /// GetIcon.
        /// </summary>
        public override string Icon => GetIcon(packageItem.objectType);

        public UIViewAsset(BaseConfig config, UIPackageAsset package, PackageItem item) : base(config)
        {
            this.package = package;
            packageItem = item;
        }

        /// <summary>
        /// Splits the config name "btn_ok.Common" into View "btn_ok" and Package "Common", places
        /// the object at (400, 400) and sets Parent instead of calling AddChild.
        /// </summary>
        public override Object Create(Object parent, string name)
        {
            JsonData data = new JsonData();
            var items = config.Name.Split("."); // xxx.Package
            data["Position"] = new Vector2(400, 400).ToJsonData();
            data["Package"] = items[1];
            data["View"] = items[0];
            var instance = parent.Manager.New(typeof(UIView), name, data);
            instance.Parent = parent;
            return instance;
        }

        public override ResourceNode[] GetResources()
        {
            return Array.Empty<ResourceNode>();
        }

        /// <summary>
        /// Maps UIView Type strings to object types. "Component" and any unknown string keep the
        /// component default.
        /// </summary>
        public static string GetIcon(string type)
        {
            ObjectType objType = ObjectType.Component;
            switch (type)
            {
                case UIView.TypeLabel:
                    objType = ObjectType.Label;
                    break;
                case UIView.TypeList:
                    objType = ObjectType.List;
                    break;
                case UIView.TypeProgressBar:
                    objType = ObjectType.ProgressBar;
                    break;
                case UIView.TypeButton:
                    objType = ObjectType.Button;
                    break;
            }
            return GetIcon(objType);
        }

        /// <summary>
        /// Text shares the label icon, and every type not listed gets the generic component icon.
        /// </summary>
        public static string GetIcon( ObjectType type)
        {
            switch (type)
            {
                case ObjectType.Label:
                case ObjectType.Text:
                    return "ui://Hetu/icon_label";
                case ObjectType.ProgressBar:
                    return "ui://Hetu/icon_progress";
                case ObjectType.Button:
                    return "ui://Hetu/icon_button";
                case ObjectType.List:
                    return "ui://Hetu/icon_list";
                default:
                    return "ui://Hetu/icon_com";
            }
        }
    }

    /// <summary>
    /// Icon entries exist for selection in the asset library only; Create always throws because
    /// they cannot become scene objects.
    /// </summary>
    public class UIIconAsset : MaterialAsset
    {
        public const string CategoryName = "UIIcons";

        public override bool IsSpriteAsset => false;

        public UIIconAsset(BaseConfig config) : base(config)
        {
            typeName = "Type_Icon";
        }

        public override Object Create(Object parent, string name)
        {
            throw new NotSupportedException();
        }

        public override ResourceNode[] GetResources()
        {
            return Array.Empty<ResourceNode>();
        }
    }

    public class UIViewConfig : SpriteConfig
    {
        public UIViewConfig(JsonData jsonData) : base(new JsonConfig(jsonData))
        {
        }
        /// <summary>
        /// The asset ID is the "iD" value written by Create.
        /// </summary>
        public override int GetAssetID()
        {
            return ID;
        }

        /// <summary>
        /// Builds the config for a view asset with a UI class ID and an empty resources list.
        /// SetJsonType makes "resources" a real empty array rather than an untyped value.
        /// </summary>
        public static UIViewConfig Create(string name, int ID)
        {
            JsonData json = new JsonData();
            json["name"] = name;
            json["iD"] = ID;
            json["classID"] = UtilsTool.MaterialTypeToServerType(MaterialType.UI);
            json["category"] = "Extensions";
            json["categoryID"] = 0;
            json["visual"] = 0;
            json["icon"] = string.Empty;
            JsonData array = new JsonData();
            array.SetJsonType(JsonType.Array);
            json["resources"] = array;
            UIViewConfig viewConfig = new UIViewConfig(json);
            return viewConfig;
        }

        /// <summary>
        /// Builds a plain AssetConfig for an image, named "Item.Package", with its FairyGUI item
        /// URL as the icon and tagged with the "UI" extension.
        /// </summary>
        public static AssetConfig CreateIconAsset(int ID, UIPackage package, PackageItem item)
        {
            var name = item.name + "." + package.name;
            var icon = UIPackage.GetItemURL(package.name, item.name);
            JsonData json = new JsonData()
            {
                ["name"] = name,
                ["iD"] = ID,
                ["icon"] = icon,
                ["classID"] = UtilsTool.MaterialTypeToServerType(MaterialType.Icon),
                ["extension"] = "UI",
                ["category"] = "Icons",
                ["categoryID"] = "55555",
                ["visual"] = 0,
            };
            return new AssetConfig(new JsonConfig(json));
        }
    }
}
