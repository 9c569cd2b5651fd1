/*
 * Fetches the recommended lesson through LessonProxy behind a modal wait. On success it makes the
 * result the current NormalLessonRecommend and caches it by the recommended unit's subject and
 * course category.
 */
using System;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;
using PureMVC.Patterns;
using LitJson;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix{
    class NormalLessonRecommendTask: ViewRequestTask
    {
        public NormalLessonRecommendTask(object context) : base(context)
        {
        }

        protected async override FSTask OnStart()
        {
            var lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            UIModule.ShowModalWait();
            data = await lessonProxy.RequestNormalLessonRecommend(false);
            UIModule.CloseModalWait();
            Finished ();
        }

        protected override void OnStatusChanged(Status status) {
            if(status == Status.Success)
            {
                //缓存处理
                var lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                var recommend = data;
                // Remove followed by Set leaves the model holding only the newly fetched
                // recommendation.
                lessonProxy.model.Remove<NormalLessonRecommend>();
                lessonProxy.model.Set<NormalLessonRecommend>(recommend);

                var unit = recommend.unitData.unitUser;
                // Recommendations without a positive unitId are not cached and stay only in the
                // model.
                if(unit.unitId > 0)
                {
                    lessonProxy.model.lessonDataCache.SetLessonRecommend(unit.subjectId, unit.courseCategoryId, recommend);
                }
            }
        }

        public NormalLessonRecommend data;
    }
}
