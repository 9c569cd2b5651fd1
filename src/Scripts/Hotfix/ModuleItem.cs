/*
 * Builds a tree of UI modules that each wrap a FairyGUI component. Activate and Deactivate cascade
 * to the children in list order, and Deactivate first drops the view tasks queued with this module
 * as context. StatusItem turns request-task statuses into pages of a "status" controller and fills
 * content on success. ToolbarItem adds a hover bubble and a click that HomepageProxy can block.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    class ModuleItem
    {
        /// <summary>
        /// List order sets both the cascade order and the search order of Get.
        /// </summary>
        protected List<ModuleItem> modules = new List<ModuleItem>();
        protected GComponent root;
        public virtual GComponent View => root;
        public virtual string Name => string.Empty;

        public ModuleItem(GComponent root)
        {
            this.root = root;
        }

        public virtual void Activate()
        {
            // Children are activated in list order; each override decides whether its own work
            // runs before or after this cascade.
            for (var i = 0; i < modules.Count; i++)
            {
                modules[i].Activate();
            }
        }

        public virtual void Deactivate()
        {
            // Queued tasks are removed before the children deactivate, so tasks whose context is
            // this module are removed from the queue before they run.
            RemoveAllTasks();

            for (var i = 0; i < modules.Count; i++)
            {
                modules[i].Deactivate();
            }
        }

        /// <summary>
        /// Duplicate items are ignored, so a module is never activated twice through one parent.
        /// </summary>
        public virtual void Add(ModuleItem item)
        {
            if (!modules.Contains(item))
            {
                modules.Add(item);
            }
        }

        public virtual void Remove(ModuleItem item)
        {
            if (modules.Contains(item))
            {
                modules.Remove(item);
            }
        }

        /// <summary>
        /// Duplicates are ignored. List.Insert throws if index is negative or greater than Count.
        /// </summary>
        public virtual void AddModuleAt(ModuleItem item, int index)
        {
            if (!modules.Contains(item))
            {
                modules.Insert(index, item);
            }
        }

        /// <summary>
        /// Searches direct children first and only then recurses into each child in order. A direct
        /// match therefore beats a deeper one, and null comes back when nothing matches.
        /// </summary>
        public virtual T Get<T>() where T : ModuleItem
        {
            for (var i = 0; i < modules.Count; i++)
            {
                var module = modules[i];
                if (module is T t)
                {
                    return t;
                }
            }

            for (var i = 0; i < modules.Count; i++)
            {
                var module = modules[i].Get<T>();
                if (module is T t)
                {
                    return t;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Queue failures are logged with a stack trace and not rethrown.
        /// </summary>
        protected void AddTask(ViewRequestTask task)
        {
            try
            {
                ViewTaskQueue.Instance.Add(task, true);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log("e=>" + e + ",ee=>" + new System.Diagnostics.StackTrace());
            }
        }

        protected void RemoveAllTasks()
        {
            try
            {
                ViewTaskQueue.Instance.RemoveFromContext(this);
            }
            catch (Exception ee)
            {
                UnityEngine.Debug.Log("e=>"+ee);
            }
        }
    }

    class StatusItem : ModuleItem
    {
        protected VeryFacade Facade => VeryFacade.Instance;

        protected const string statusLoading = "loading";
        protected const string statusSuccess = "success";
        protected const string statusFailed = "failed";

        protected Controller statusCtrl;
        protected RequestTask.Status status;
        public RequestTask.Status Status => status;

        public StatusItem(GComponent root)
            : base(root)
        {
            // The constructor looks up the "status" controller; when it is missing, the static
            // SetStatus returns without doing anything.
            statusCtrl = root.GetController("status");
        }

        public override void Activate()
        {
            base.Activate();
            // Status resets to Inactivate after the children activate.
            status = RequestTask.Status.Inactivate;
        }

        /// <summary>
        /// Maps Activated, Success and Failed to the loading, success and failed pages. Any other
        /// status leaves the page as it is.
        /// </summary>
        public static void SetStatus(Controller ctrl, IProxy proxy, RequestTask.Status status)
        {
            if (ctrl == null) return;

            switch (status)
            {
                case RequestTask.Status.Activated:
                    ctrl.SetSelectedPage(statusLoading);
                    break;

                case RequestTask.Status.Success:
                    ctrl.SetSelectedPage(statusSuccess);
                    break;

                case RequestTask.Status.Failed:
                    ctrl.SetSelectedPage(statusFailed);
                    break;
            }
        }

        public virtual void SetStatus(IProxy proxy, RequestTask.Status status)
        {
            this.status = status;

            // The component ignores touches while a request is in flight and accepts them again
            // for any other status.
            root.touchable = (status != RequestTask.Status.Activated);

            SetStatus(statusCtrl, proxy, status);

            // Subclasses fill their views only after success, through the SetContent override.
            if (status == RequestTask.Status.Success)
            {
                SetContent(proxy);
            }
        }

        protected virtual void SetContent(IProxy proxy)
        {
        }
    }

    class ToolbarItem : ModuleItem
    {
        public Action OnClick;
        private GComponent bubble;
        private Transition bubbleAnim;
        private Controller newCtrl;
        private GTextField newText;
        private string name;

        public ToolbarItem(GComponent root, string name)
            : base(root)
        {
            this.name = name;

            // The root must have "bubble" and "newText" children and a bubble "show" transition,
            // or the lookups here fail.
            bubble = root.GetChild("bubble").asCom;
            bubbleAnim = bubble.GetTransition("show");
            bubble.visible = false;

            newCtrl = root.GetController("newctrl");
            newText = root.GetChild("newText").asTextField;

            root.GetChild("icon").RegisterClick(() =>
            {
                var homepageProx = VeryFacade.Instance.RetrieveProxy("HomepageProxy") as HomepageProxy;
                // Navigation is checked against this item's name each time, so a blocked name
                // never reaches OnClick.
                if (!homepageProx.model.AllowNavigate(this.name))
                    return;
                
                OnClicked();
            }, "clickhand");
            root.onRollOver.Add(OnRollover__);
            root.onRollOut.Add(OnRollout__);
        }
        
        /// <summary>
        /// Nothing happens without a "newctrl" controller. The counter is written as plain text,
        /// for example 3 becomes "3".
        /// </summary>
        public void SetNew(bool isNew, int counter = 0)
        {
            if (newCtrl != null)
            {
                newCtrl.SetSelectedPage(isNew ? "true" : "false");
                newText.text = string.Format("{0}", counter);
            }
        }
        
        protected virtual void OnRollover()
        {
            bubble.text = name;
            bubbleAnim.Play();
            bubble.visible = true;
        }
        
        protected virtual void OnRollout()
        {
            bubbleAnim.PlayReverse(() => { bubble.visible = false; });
        }

        protected virtual void OnClicked()
        {
            HotLog.LogTrack(nameof(ToolbarItem),"OnClicked " + name);
            OnClick?.Invoke();
        }

        public override void Deactivate()
        {
            // Besides the task cleanup in the base, it plays the bubble animation backwards and
            // hides the bubble when that ends.
            base.Deactivate();
            bubbleAnim.PlayReverse(() => { bubble.visible = false; });
        }

        /// <summary>
        /// Hover is ignored on mobile platforms, so the bubble appears only on desktop-like
        /// platforms.
        /// </summary>
        private void OnRollover__(EventContext context)
        {
            if (UnityEngine.Application.isMobilePlatform)
            {
                return;
            }
            OnRollover();
        }

        private void OnRollout__(EventContext context)
        {
            if (UnityEngine.Application.isMobilePlatform)
            {
                return;
            }
            OnRollout();
        }
    }
}
