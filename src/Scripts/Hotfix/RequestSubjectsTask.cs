/*
 * Loads the subject list through the lesson proxy, stores it in the proxy's model, and then picks
 * which subject, ccData entry and direction the model selects. The selection source is chosen in
 * priority order: a pending jump context, else a location unit, else, when the index is marked
 * dirty, the server's lesson recommendation. The resulting indices are range-checked against the
 * loaded subjects before the task finishes.
 */
using Cysharp.Threading.Tasks;
using Dravilix.Morton3D;
using Dravilix.Morton3D.Player;
using LitJson;
using Scripts.Application;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 获取课程列表任务
    /// </summary>
    internal class RequestSubjectsTask : ViewRequestTask
    {
        const string TAG = nameof(RequestSubjectsTask);

        public RequestSubjectsTask( object context) : base(context)
        {
        }

        protected override async FSTask OnStart()
        {
            HotLog.LogTrack(TAG, nameof(OnStart));
            try
            {
                LessonProxy proxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                var model = await proxy.RequestSubjects(true);
                proxy.model.Set(model);

                if (proxy.model.jumpContext != null)
                {
                    var index = model.IndexFromJumpContext(proxy.model.jumpContext);
                    // Each IndexFrom method returns a pair of subject index and ccData index, with
                    // -1 first meaning no match; on no match the earlier indices are kept and only
                    // range-checked below.
                    if (index.Item1 != -1)
                    {
                        proxy.model.subjectIndex = index.Item1;
                        proxy.model.ccDataIndex = index.Item2;
                    }
                }
                else if(proxy.model.locationUnit != null)
                {
                    var index = model.IndexFromLocationUnit(proxy.model.locationUnit);
                    if (index.Item1 != -1)
                    {
                        proxy.model.subjectIndex = index.Item1;
                        proxy.model.ccDataIndex = index.Item2;
                        // Only subject 21 also gets a direction index, taken from the unit's
                        // course category id; it falls back to 0 when the current subject has no
                        // ccData.
                        if (proxy.model.CurrentSubject?.IsSubject(21) ?? false)
                        {
                            int categoryId = proxy.model.locationUnit.courseCategoryId;
                            proxy.model.ccDirectionIndex = proxy.model.CurrentSubjectCCData?.GetCCDirectionIndex(categoryId) ?? 0;
                        }
                    }
                }
                else if(proxy.model.indexDirty)
                {
                    var recommend = await proxy.RequestNormalLessonRecommend(true);
                    if (recommend != null)
                    {
                        var index = model.IndexFromRecommend(recommend);
                        if (index.Item1 != -1)
                        {
                            proxy.model.subjectIndex = index.Item1;
                            proxy.model.ccDataIndex = index.Item2;
                            if (proxy.model.CurrentSubject?.IsSubject(21) ?? false)
                            {
                                int coursecCtegoryId = recommend.unitData.unitUser.courseCategoryId;
                                proxy.model.ccDirectionIndex = proxy.model.CurrentSubjectCCData?.GetCCDirectionIndex(coursecCtegoryId) ?? 0;
                            }
                            // A recommendation match is also saved as the global recommended
                            // selection, including the direction index, which keeps its earlier
                            // value for subjects other than 21.
                            proxy.model.globalRecommendSubjectIndex = proxy.model.subjectIndex;
                            proxy.model.globlRecommendCCDataIndex = proxy.model.ccDataIndex;
                            proxy.model.globlRecommendCCDirectionIndex = proxy.model.ccDirectionIndex;
                        }
                    }
                }
                // Cleared on every path that reaches here, so a later run skips the recommendation
                // request unless indexDirty is set true again.
                proxy.model.indexDirty = false;

                // Out-of-range indices fall back to the first entry: with three subjects,
                // subjectIndex 5 resets both indices to 0. A valid subjectIndex whose ccDataIndex
                // 4 exceeds two ccDatas resets only ccDataIndex.
                if (proxy.model.subjectIndex < 0 || proxy.model.subjectIndex >= model.subjects.Length)
                {
                    proxy.model.subjectIndex = 0;
                    proxy.model.ccDataIndex = 0;
                }
                else
                {
                    var ccDatas = model.subjects[proxy.model.subjectIndex].ccDatas;
                    if (proxy.model.ccDataIndex < 0 || proxy.model.ccDataIndex >= ccDatas.Length)
                    {
                        proxy.model.ccDataIndex = 0;
                    }
                }

                Finished();
            }
            catch (System.Exception e)
            {
                // Exceptions are only logged here, and Finished is not reached.
                Error($"{e}");
            }
        }
    }
}
