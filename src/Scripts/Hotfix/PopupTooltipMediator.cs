/*
 * Runs a full-screen overlay that shows a network-error banner and a short stack of toast tips.
 * ShowTip does not touch the list; it queues timed add and remove operations. Update carries out
 * each due operation, in queue order, on every frame. Operation objects are recycled through a
 * cache list. List items keep their TooltipItem in data, so pooled rows reuse it. OnRemove empties
 * both the queue and the list, so the next showing starts clean.
 */
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using GObject = FairyGUI.GObject;
using Input = UnityEngine.Input;

namespace Scripts.Hotfix
{
    [View("PopupTooltipView.Universal", 0)]
    public class PopupTooltipMediator : VeryMediator
    {
        private PopupWindow Window => ViewComponent as PopupWindow;

        /// <summary>
        /// SHOW_CUSTOM_HINT carries the tip text as a string body; the other three control the
        /// error banner and the window.
        /// </summary>
        private static readonly string[] notificationInterests =
        {
            "EVENT_SHOW_NETWORKERROR",
            "EVENT_CLOSE_POPUPTOOLTIP",
            "EVENT_NETWORK_NORMAL",
            "SHOW_CUSTOM_HINT", // 暂时在这个弹窗里实现项目的Hint功能
        };

        private Transition showNetErrorAnim;
        private Transition hideNetErrorAnim;
        private GList tooltipList;

        /// <summary>
        /// Pending operations, kept in time order because ShowTip appends each one at or after the
        /// previous one's time.
        /// </summary>
        private List<TooltipOperation> tooltipOperations;
        /// <summary>
        /// Finished or discarded operations that GetOrCreate hands out again.
        /// </summary>
        private List<TooltipOperation> cachedOperations;

        /// <summary>
        /// Keeps the show and hide transitions from replaying when the same network state is
        /// reported twice; it also lowers the tip limit from 3 to 2.
        /// </summary>
        private bool networkErrorOn = false;
        private float itemHeight;

        public override string MediatorName => "PopupTooltipMediator";

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVENT_SHOW_NETWORKERROR":
                    if (!networkErrorOn)
                    {
                        networkErrorOn = true;
                        showNetErrorAnim.Play();
                    }
                    break;
                case "EVENT_NETWORK_NORMAL":
                    if (networkErrorOn)
                    {
                        networkErrorOn = false;
                        hideNetErrorAnim.Play();
                    }
                    break;
                case "EVENT_CLOSE_POPUPTOOLTIP":
                    Window.Hide();
                    break;
                case "SHOW_CUSTOM_HINT":
                    // The cast throws if the body is not a string.
                    ShowTip((string)notification.Body);
                    break;
            }
        }

        public override void OnCreate()
        {
            // Full screen with sorting order 1000 so the overlay sits above other windows.
            base.ViewComponent.MakeFullScreen();
            Window.sortingOrder = 1000;
            Window.onShowAnimation = null;
            Window.contentPane.GetChild("btnRetry").onClick.Add(() =>
            {
                networkErrorOn = false;
                hideNetErrorAnim.Play();
                // The retry button hides the banner itself and asks the view task queue to retry.
                ViewTaskQueue.Instance.Retry();
            });
            showNetErrorAnim = Window.contentPane.GetTransition("showNetworkError");
            hideNetErrorAnim = Window.contentPane.GetTransition("hideNetworkError");

            tooltipOperations = new List<TooltipOperation>();
            cachedOperations = new List<TooltipOperation>();
            tooltipList = Window.contentPane.GetChild("tooltips").asList;
            // Reads the height from the template child before that child goes back to the pool,
            // since the list is empty afterwards.
            itemHeight = tooltipList.GetChildAt(0).height;
            tooltipList.RemoveChildrenToPool();
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            AppModule.onUpdate += Update;

            // Enabled only while this mediator is registered; OnRemove turns it off again.
            VeryFacade.UseCustomHint = true;
        }

        public override void OnRemove()
        {
            VeryFacade.UseCustomHint = false;
            AppModule.onUpdate -= Update;
            // Pending operations go back to the cache instead of being dropped, so they can be
            // reused.
            while (tooltipOperations.Count > 0)
            {
                cachedOperations.Add(tooltipOperations[0]);
                tooltipOperations.RemoveAt(0);
            }

            while (tooltipList.numChildren > 0)
            {
                tooltipList.RemoveChildToPool(tooltipList.GetChildAt(0));
            }

            networkErrorOn = false;
            base.OnRemove();
        }

        void Update()
        {
            var now = UnityEngine.Time.time;
            var hasOperation = false;

            // The index advances only when an operation is not yet due, because RemoveAt shifts
            // the next operation into slot i.
            for (int i = 0; i < tooltipOperations.Count;)
            {
                var operation = tooltipOperations[i];
                if (now >= operation.time)
                {
                    if (operation.remove)
                    {
                        // A remove operation always drops the oldest shown tip, the one at child
                        // index 0.
                        RemoveTooltip(tooltipList.GetChildAt(0));
                    }
                    else
                    {
                        var listItem = tooltipList.AddItemFromPool();
                        TooltipItem item = null;
                        if (listItem.data != null)
                        {
                            item = listItem.data as TooltipItem;
                        }
                        // A pooled row that already has a TooltipItem reuses it; a new row gets
                        // one whose OnHide returns that row to the pool.
                        if (item == null)
                        {
                            item = new TooltipItem(listItem.asCom);
                            item.OnHide = () => RemoveTooltip(listItem);
                            listItem.data = item;
                        }

                        // The show transition runs and calls OnHide when it finishes, so each tip
                        // removes itself after its animation.
                        item.Show(operation.tip);
                        hasOperation = true;
                    }

                    tooltipOperations.RemoveAt(i);
                    cachedOperations.Add(operation);
                }
                else
                {
                    i += 1;
                }
            }
            if (hasOperation)
            {
                // Taking the window off the stage and adding it again brings it back to the top
                // when a tip was added.
                ViewComponent.RemoveFromStage();
                ViewComponent.AddToStage(true);
            }
        }

        void ShowTip(string tip)
        {
            // Each new tip is scheduled 0.02 seconds after the last queued one, or now when the
            // queue is empty, so several tips in one frame appear one by one.
            var time = tooltipOperations.Count > 0 ? tooltipOperations[tooltipOperations.Count - 1].time + 0.02f : UnityEngine.Time.time;
            var prevOp = tooltipOperations.Count > 0 ? tooltipOperations[tooltipOperations.Count - 1] : null;
            // A tip equal to the last queued one is ignored, as is one equal to the newest tip on
            // screen.
            if (prevOp != null  && prevOp.tip == tip)
            {
                // 相同的提示跳过
                return;
            }
            if (tooltipList.numChildren > 0)
            {
                var item = tooltipList.GetChildAt(tooltipList.numChildren - 1).data as TooltipItem;
                if (item != null)
                {
                    if (item.Text == tip)
                    {
                        // 列表列中有与当前相同的内容，跳过
                        return;
                    }
                }
            }
            // The limit counts only rows already on screen, not adds still queued. When it is
            // reached, a remove operation goes in at the same time as the add and ahead of it, so
            // the oldest tip leaves first.
            if (tooltipList.numChildren >= (networkErrorOn ? 2 : 3))
            {
                // 展示的tip已达上限时，先隐藏一个tip
                var removeOp = GetOrCreate();
                removeOp.time = time;
                removeOp.remove = true;
                tooltipOperations.Add(removeOp);
            }
            var op = GetOrCreate();
            op.time = time;
            op.remove = false;
            op.tip = tip;
            tooltipOperations.Add(op);
        }

        private void RemoveTooltip(GObject listItem)
        {
            tooltipList.RemoveChildToPool(listItem);
        }

        /// <summary>
        /// Takes from the front of the cache so operations are reused before new ones are
        /// allocated; callers set every field themselves.
        /// </summary>
        TooltipOperation GetOrCreate()
        {
            if (cachedOperations.Count > 0)
            {
                var res = cachedOperations[0];
                cachedOperations.RemoveAt(0);
                return res;
            }

            return new TooltipOperation();
        }
    }

    /// <summary>
    /// One queued step for the tip list: at time, either remove the oldest tip or show tip.
    /// </summary>
    class TooltipOperation
    {
        public float time;
        public bool remove;
        public string tip;
    }
}
