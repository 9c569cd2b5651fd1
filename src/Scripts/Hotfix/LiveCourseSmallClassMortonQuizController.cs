/*
 * Three sealed controllers adapt LiveCourseMortonQuizControllerBase to small-class live, replay
 * and big-class live courses, and MediatorViewController supplies empty lifecycle and notification
 * hooks for mediator-driven views. Both live controllers run base registration first and then try
 * to enter the Morton course. The replay controller drops the enable callback, zeroes the three
 * interval timings, and stores its own status flag, reporting each change through a callback.
 */
using FairyGUI;
using Scripts.Hotfix.LiveCourseMorton;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 小班课直播的莫顿Controller
    /// </summary>
    public sealed class LiveCourseSmallClassMortonQuizController : LiveCourseMortonQuizControllerBase
    {
        protected override string logTag { get => "[Live Course Small Class]"; }
        
        public LiveCourseSmallClassMortonQuizController(GComponent view, VeryMediator mediator, System.Action<bool> enableMortonCourse, boolCallBack waitIDESaveRestult, System.Action<LiveCourseIDESaveStatus> onIdeSaveResult, System.Action mortonQuizExitLive) : base(view, mediator, enableMortonCourse, waitIDESaveRestult, onIdeSaveResult, mortonQuizExitLive)
        {
        }
        
        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // Entry is attempted only after base.OnRegister has finished.
            TryEnterMortonCourse();
        }
    }

    /// <summary>
    /// 重播课的的莫顿Controller，这边的逻辑需求都是好像是反的，需要把之前的逻辑修改成其他的
    /// </summary>
    public sealed class ReplayLiveCourseMortonQuizController : LiveCourseMortonQuizControllerBase
    {
        protected override string logTag { get => "[Replay Course Small Class]"; }
        /// <summary>
        /// Writing this public field directly skips onMortonStatusChange; only the isInMortonCourse
        /// setter raises it.
        /// </summary>
        public bool isInMortonCourseStatus = false;

        System.Action<bool> onMortonStatusChange;

        /// <summary>
        /// These three overrides return 0, so replay applies no delay between Morton entries and
        /// stops.
        /// </summary>
        protected override float enterMortonAfterLastEndIntervalTime { get => 0f; }
        protected override float enterMortonIntervalTime { get => 0f; }
        protected override float stopMortonIntervalTime { get => 0f; }

        /// <summary>
        /// Passes null for the enableMortonCourse argument and hands status changes to
        /// onMortonStatusChange instead.
        /// </summary>
        public ReplayLiveCourseMortonQuizController(GComponent view, VeryMediator mediator, boolCallBack waitIDESaveRestult, System.Action<bool> onMortonStatusChange, System.Action<LiveCourseIDESaveStatus> onIdeSaveResult, System.Action mortonQuizExitLive) : base(view, mediator, null, waitIDESaveRestult, onIdeSaveResult, mortonQuizExitLive)
        {
            this.onMortonStatusChange = onMortonStatusChange;
        }

        protected override bool isInMortonCourse
        {
            get => isInMortonCourseStatus;
            // The callback fires on every assignment, even when the value is unchanged, so
            // listeners can receive the same state twice.
            set
            {
                isInMortonCourseStatus = value;
                onMortonStatusChange?.Invoke(isInMortonCourseStatus);
            }
        }
        
        public override void OnRemove()
        {
            base.OnRemove();
            // Assigning the field rather than the property clears the flag after base.OnRemove
            // without firing onMortonStatusChange.
            isInMortonCourseStatus = false;
        }
    }

    /// <summary>
    /// 大班课直播的基本版本号 做为独立一个直播课的template
    /// </summary>
    public sealed class LiveCourseBigClassMortonQuizController : LiveCourseMortonQuizControllerBase
    {
        protected override string logTag { get => "[Live Course Big Class]"; }

        public LiveCourseBigClassMortonQuizController(GComponent view, VeryMediator mediator, System.Action<bool> enableMortonCourse, boolCallBack waitIDESaveRestult, System.Action<LiveCourseIDESaveStatus> onIdeSaveResult, System.Action mortonQuizExitLive) : base(view, mediator, enableMortonCourse, waitIDESaveRestult, onIdeSaveResult, mortonQuizExitLive)
        {
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // Same order as the small-class controller: base registration first, then entry.
            TryEnterMortonCourse();
        }
    }

    public class MediatorViewController
    {
        protected GComponent ViewComponent;
        protected VeryMediator Mediator;
        protected VeryFacade Facade => VeryFacade.Instance;
        /// <summary>
        /// Shared empty array, so default instances register for no notifications.
        /// </summary>
        private static readonly string[] notificationInterests = new string[] { };

        public MediatorViewController(GComponent view, VeryMediator mediator)
        {
            ViewComponent = view;
            Mediator = mediator;
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnRegister(object[] args)
        {
        }

        public virtual void OnRemove()
        {
        }

        /// <summary>
        /// Subclasses override this to opt into notifications; otherwise HandleNotification
        /// receives nothing.
        /// </summary>
        public virtual string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public virtual void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
        }
    }
}
