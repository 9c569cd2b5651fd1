using System.Collections.Generic;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Heads a list of live classes handed to <see cref="HandlerUtil.handleMsg"/>: it picks the
    /// classes that match it and announces them (<see cref="ClassCenterEvent.FireActiveLiveClasses"/>).
    /// A value of 0 matches anything.
    /// </summary>
    public class LiveFilter : IServerData
    {
        public LiveFilter(int subjectId, int courseCategoryId, int unitId, int liveType, AppProxy owner)
        {
            SubjectId = subjectId;
            CourseCategoryId = courseCategoryId;
            UnitId = unitId;
            LiveType = liveType;
            Owner = owner;
        }

        public int SubjectId { get; private set; }
        public int CourseCategoryId { get; private set; }
        public int UnitId { get; private set; }
        public int LiveType { get; private set; }

        /// <summary>The proxy the classes came from.</summary>
        public AppProxy Owner { get; private set; }

        /// <summary>A filter reads nothing from a reply.</summary>
        public void HandleRequestContent(JsonData data)
        {
        }

        /// <summary>True when <paramref name="info"/> passes the filter.</summary>
        public bool Matches(LiveClassInfo info)
        {
            if (info == null)
            {
                return false;
            }
            int subject = info.courseInfo != null ? info.courseInfo.subject : 0;
            return (SubjectId == 0 || SubjectId == subject)
                && (CourseCategoryId == 0 || CourseCategoryId == info.courseCategoryId)
                && (UnitId == 0 || UnitId == info.unitId)
                && (LiveType == 0 || LiveType == info.liveType);
        }

        /// <summary>Announces the classes of <paramref name="items"/> that pass.</summary>
        public void Apply(IEnumerable<IServerData> items)
        {
            var classes = new List<LiveClassInfo>();
            foreach (IServerData item in items)
            {
                var info = item as LiveClassInfo;
                if (Matches(info))
                {
                    classes.Add(info);
                }
            }
            AppProxy.Event.FireOut(ClassCenterEvent.FireActiveLiveClasses, classes);
        }
    }
}
