/*
 * Binds FairyGUI objects to controller members by path and gives views a show/hide lifecycle. A
 * field or property qualifies if its type is Controller, Transition, GObject or a GObject subclass
 * and it carries UINameAttribute. Such a member is resolved by walking its dotted path from a root
 * component and is assigned through reflection; failures are logged, not thrown. UIBase.OnCreate
 * stores the component, hides it and injects into itself, and later visibility changes call the
 * RegisterEvent and UnregisterEvent hooks. OnCreate must run before Visible, SetVisible or
 * Inject(UIBase), since these read Component.
 */
using System;
using System.Reflection;
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false,
        Inherited = false)]
    public class UINameAttribute : Attribute
    {
        private string path;

        public string Path
        {
            get => path;
            set
            {
                path = value;
                // Splitting on '.' gives the lookup chain: 'panel.list.item' walks to child
                // 'panel', then to its child 'list', and looks up 'item' there. The parameterless
                // constructor leaves Path and Names null until injection fills Path with the
                // member name.
                Names = path.Split('.');
            }
        }

        public string[] Names { get; private set; }

        public UINameAttribute()
        {
        }

        public UINameAttribute(string path)
        {
            Path = path;
        }
    }
    
    public class UIBase
    {
        public GComponent Component { get; private set; }

        public bool Visible
        {
            get => Component.visible;
            set
            {
                // Unchanged values return early, so the event hooks run once per actual change.
                if (Component.visible == value)
                {
                    return;
                }

                Component.visible = value;
                if (Component.visible)
                {
                    RegisterEvent();
                }
                else
                {
                    UnregisterEvent();
                }
            }
        }
        
        public void SetVisible(bool isVisible, bool forceUpdate = false)
        {
            bool oldVisiable = Component.visible;
            
            if (oldVisiable != isVisible)
            {
                Component.visible = isVisible;
            }
            
            // forceUpdate reruns the matching hook even when visibility is unchanged; the base
            // OnEnter and OnExit both pass true.
            if(oldVisiable != isVisible || forceUpdate)
            {
                if (Component.visible)
                {
                    RegisterEvent();
                }
                else
                {
                    UnregisterEvent();
                }
            }
        }

        public virtual void OnCreate(GComponent component)
        {
            Component = component;
            // Visibility is set on the component directly, so UnregisterEvent is not called here.
            Component.visible = false;

            // Injection needs Component set on the line above, because every lookup starts from
            // it.
            Inject(this);
        }

        public virtual void OnEnter(params object[] Datas)
        {
            SetVisible(true, true);
        }

        public virtual void OnExit()
        {
            SetVisible(false, true);
        }

        protected virtual void RegisterEvent()
        {
        }

        protected virtual void UnregisterEvent()
        {
        }

        public virtual void Refresh(params object[] Datas)
        {
        }

        public virtual void RefreshView()
        {
        }
        
        public static void Inject(UIBase ctrl)
        {
            InitFields(ctrl, ctrl.Component);
            InitProperties(ctrl,ctrl.Component);
        }
        
        /// <summary>
        /// 自动获取FaryGUI对象から参照赋值
        /// </summary>
        /// <param name="ctrl">挂载的脚本</param>
        public static void Inject(VeryMediator ctrl)
        {
            // Lookups start from the mediator's view component. The overload below takes any root
            // instead, for members that live under a different component.
            InitFields(ctrl, ctrl.ViewComponent);
            InitProperties(ctrl,ctrl.ViewComponent);
        }

        /// <summary>
        /// 自动获取fgui对象赋值
        /// </summary>
        /// <param name="ctrl"></param>
        public static void Inject(VeryMediator ctrl, GComponent root)
        {
            InitFields(ctrl, root);
            InitProperties(ctrl,root);
        }

        private static bool IsFGUIType(Type type)
        {
            var fullName = type.FullName;
            string baseType = string.Empty;
            // Walks up the base chain until it reaches System.Object or a null base. Finding
            // GObject at any level marks the type as a GObject subclass, as with GButton or GList.
            while (true)
            {                
                if (type.BaseType != null)
                {
                    if (type.BaseType.FullName == "System.Object")
                    {
                        break;
                    }

                    if (type.BaseType.FullName == "FairyGUI.GObject")
                    {
                        baseType = "FairyGUI.GObject";
                        break;
                    }
                    type = type.BaseType;
                }
                else
                {
                    break;
                }
            }
            
            // Controller, Transition and GObject itself are matched by exact full name; subclasses
            // count only through the GObject walk above.
            var isfgrType = false;
            isfgrType = isfgrType || fullName == "FairyGUI.Controller";
            isfgrType = isfgrType || fullName == "FairyGUI.Transition";
            isfgrType = isfgrType || fullName == "FairyGUI.GObject";
            isfgrType = isfgrType || baseType == "FairyGUI.GObject";
            return isfgrType;
        }
        
        private static void InitFields<T>(T ctrl, GComponent component) where T : class
        {
            // Public and non-public instance fields of the runtime type are scanned, though
            // private fields declared in base classes are not returned with these flags. A field
            // is bound only if its type passes IsFGUIType and it carries UINameAttribute.
            var fis = ctrl.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            for (int i = 0; i < fis.Length; i++)
            {
                var fgType = fis[i].FieldType;

                if (!IsFGUIType(fgType))
                    continue;

                var attrs = fis[i].GetCustomAttributes(false);
                UINameAttribute inaattr = null;
                foreach (var attr in attrs)
                {
                    inaattr = attr as UINameAttribute;
                    if (inaattr != null)
                        break;
                }

                if (inaattr != null)
                {
                    // An attribute with no path binds by the member's own name, looked up at the
                    // top level of the root.
                    if (string.IsNullOrEmpty(inaattr.Path))
                        inaattr.Path = fis[i].Name;
                    var targetGameObject = component;
                    for (var j = 0; j < inaattr.Names.Length - 1; j++)
                    {
                        // Every segment but the last must be a child component. A missing child,
                        // or one that is not a component, yields null, which is logged below.
                        targetGameObject = targetGameObject?.GetChild(inaattr.Names[j])?.asCom;
                    }

                    if (targetGameObject != null)
                    {
                        var fgUI = GetValue(targetGameObject, fgType, inaattr.Names[inaattr.Names.Length - 1]);
                        if (fgUI != null)
                        {
                            // SetValue throws if the found object is not assignable to the field's
                            // declared type.
                            fis[i].SetValue(ctrl, fgUI);
                        }
                        else
                        {
                            UnityEngine.Debug.LogError("Inject Failed : " + inaattr.Path);
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("Inject Failed : " + inaattr.Path);
                    }
                }
            }
        }
        private static void InitProperties<T>(T ctrl, GComponent component) where T : class
        {
            // Mirrors InitFields for properties. UIBase's own Component property has no
            // UINameAttribute, so it is skipped.
            var fis = ctrl.GetType().GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            for (var i = 0; i < fis.Length; i++)
            {
                var fgType = fis[i].PropertyType;

                if (!IsFGUIType(fgType))
                    continue;

                var attrs = fis[i].GetCustomAttributes(false);
                UINameAttribute inaattr = null;
                foreach (var attr in attrs)
                {
                    inaattr = attr as UINameAttribute;
                    if (inaattr != null)
                        break;
                }

                if (inaattr != null)
                {
                    if (string.IsNullOrEmpty(inaattr.Path))
                        inaattr.Path = fis[i].Name;
                    var targetGameObject = component;
                    for (var j = 0; j < inaattr.Names.Length - 1; j++)
                    {
                        targetGameObject = targetGameObject?.GetChild(inaattr.Names[j])?.asCom;
                    }

                    if (targetGameObject != null)
                    {
                        var fgUI = GetValue(targetGameObject, fgType, inaattr.Names[inaattr.Names.Length - 1]);
                        if (fgUI != null)
                        {
                            fis[i].SetValue(ctrl, fgUI);
                        }
                        else
                        {
                            UnityEngine.Debug.LogError("Inject Failed : " + inaattr.Path);
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("Inject Failed : " + inaattr.Path);
                    }
                }
            }
        }
        
        /// <summary>
        /// Picks the lookup by the member's declared type: Controller and Transition are looked up
        /// by name on the component, and any other GObject type is looked up as a child. A null
        /// result for a missing name is reported by the caller as an injection failure.
        /// </summary>
        private static object GetValue(GComponent component, Type type, string comName)
        {
            if (type == typeof(Controller))
            {
                return component.GetController(comName);
            }
            else if (type == typeof(Transition))
            {
                return component.GetTransition(comName);
            }
            else if (IsFGUIType(type))
            {
                return component.GetChild(comName);
            }

            return null;
        }
    }
}
