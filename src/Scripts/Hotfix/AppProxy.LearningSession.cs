using System.Collections.Generic;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Members of AppProxy that the course player's learning proxy and the works list call: the
    /// "new" mark of submitted homework, and the time mark set when a course node is clicked.
    /// </summary>
    public partial class AppProxy
    {
        /// <summary>Homework ids that were submitted in this session and not yet seen.</summary>
        private readonly HashSet<int> _newHomeworkIds = new HashSet<int>();

        /// <summary>
        /// Marks a homework as new (after a submission that the server answered with a new id) or
        /// as seen (when the works list shows it).
        /// </summary>
        public void MarkHomeworkNew(int homeworkId, bool isNew)
        {
            if (isNew)
            {
                _newHomeworkIds.Add(homeworkId);
            }
            else
            {
                _newHomeworkIds.Remove(homeworkId);
            }
        }

        /// <summary>True while the homework is marked new.</summary>
        public bool IsHomeworkNew(int homeworkId)
        {
            return _newHomeworkIds.Contains(homeworkId);
        }

        /// <summary>
        /// The millisecond timestamp that SetStartEnterNodeTime stored, or 0 when none is set (or
        /// GetDurationTime has used it up). Unlike GetDurationTime it does not reset the mark.
        /// </summary>
        public long GetStartEnterNodeTime()
        {
            return _curNodeClickTimestamp;
        }

        private MortonClassInfo _morton3DClassInfo;
        private CourseArrangementResult _curArrangement;
        private int _preRestoreNodeId = -1;
        private long _preRestoreChapterId = -1;

        /// <summary>The 3D-course class being learnt (null when none is set).</summary>
        public MortonClassInfo GetMorton3DClassInfo()
        {
            return _morton3DClassInfo;
        }

        /// <summary>The current arrangement of the class (never null; its data is null when none is set).</summary>
        public CourseArrangementResult GetCurArrangement()
        {
            return _curArrangement ?? (_curArrangement = new CourseArrangementResult());
        }

        /// <summary>
        /// The node and chapter to restore the course at (set before the course opens), -1 and -1
        /// when there is none.
        /// </summary>
        public (int, long) GetPreRestoreNodeIdAndChapterId()
        {
            return (_preRestoreNodeId, _preRestoreChapterId);
        }

        /// <summary>
        /// The chapter of the learning unit being learnt: the one to restore at, else the chapter
        /// that is entered automatically; null when there is no learning unit or no such chapter.
        /// </summary>
        public FSTask<MortonUnitChapter> GetUnitChapter()
        {
            UnitItemMoton unit = GetLearningUnit();
            MortonUnitChapter chapter = null;
            if (unit != null && unit.detailInfo != null && _preRestoreChapterId >= 0)
            {
                chapter = unit.detailInfo.GetChapter((int)_preRestoreChapterId);
            }
            return FSTask.FromResult(chapter ?? AutoEnterChapter);
        }

        /// <summary>
        /// The class and unit of the learning unit (zeros when there is none); the join,
        /// arrangement and chapter group come from the arrangement's nodes.
        /// </summary>
        public UserUnitTime GetUserUnitTime()
        {
            UserUnitTime time = new UserUnitTime();
            UnitItemMoton unit = GetLearningUnit();
            if (unit != null)
            {
                time.classId = unit.classId;
                time.unitId = unit.unitId;
            }
            return time;
        }

        private readonly SdkState _sdkState = new SdkState();

        /// <summary>The state of the app's native SDK.</summary>
        public SdkState GetSdkState()
        {
            return _sdkState;
        }

        /// <summary>The ids of the task the user is doing (0: none), sent with quest learning events.</summary>
        public long TaskId { get; set; }
        public long BlockId { get; set; }
        public long SettingId { get; set; }
        public long BudgetId { get; set; }
        public long ActivityId { get; set; }

        /// <summary>Whether the live class's score is sent; false after a learning event could not be reported.</summary>
        public bool LivesSendScore { get; private set; } = true;

        /// <summary>Asks that the live class's score be sent (true) or held back (false).</summary>
        public void RequestLivesSendScore(bool send)
        {
            LivesSendScore = send;
        }

        /// <summary>The subject of the learning unit (0 when there is none), the app id of live actions.</summary>
        public int currentUnitSubjectType
        {
            get
            {
                UnitItemMoton unit = GetLearningUnit();
                return unit != null ? unit.subjectId : 0;
            }
        }

        /// <summary>The notification sent with the server's answer to a committed homework (quest) answer.</summary>
        public const string QuestResultEvent = "EVENT_QUEST_RESULT";

        /// <summary>Tells the views the server's answer to a committed homework (quest) answer.</summary>
        public void QuestResultNotify(Scripts.Application.Proxies.Teach.CommonResponse response)
        {
            SendNotification(QuestResultEvent, response);
        }
    }
}
