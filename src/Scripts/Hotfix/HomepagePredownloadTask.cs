/*
 * Prefetches the user's preheat units for all subjects except those in excludes. It fetches the
 * unit list, turns each entry into a UnitItemMoton and downloads the units one after another. It
 * reports Finished only when every download succeeds.
 */
using Scripts;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using System.Collections.Generic;
using LitJson;

namespace Scripts.Hotfix
{
    class HomepagePredownloadTask : ViewRequestTask
    {
        static readonly List<int> excludes = new List<int> { 16, 11 };
        
        public HomepagePredownloadTask(object context) : base(context)
        {
        }

        protected override async VeryFS.Utilities.Async.FSTask OnStart()
        {
            var appPorxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var path = $"/einstein-logic/v1/userPreheatUnit?userId={appPorxy.UserId}" +
                $"&subjectIds={SubjectsDefine.SubjectIds(excludes)}" +
                $"&courseCategoryIds={SubjectsDefine.CCIds(excludes)}";
            var response = await RequestAsync(path, "");
            if (response.errorCode == 0)
            {
                // A null or empty data array yields no items, so the task goes straight to
                // Finished.
                UnitItemMoton[] unitItems = BuildUnitItemMortons(response.data);
                foreach (var item in unitItems)
                {
                    CourseRequestTask task = new CourseRequestTask(item, true);
                    var courseRes = await task.StartDownload();
                    // The first failed download ends the task with its error message, and units
                    // after it are not fetched.
                    if (courseRes.errorCode != 0)
                    {
                        Error(courseRes.errorMessage);
                        return;
                    }
                }

                Finished();
            }
            else
            {
                Error($"HomepagePredownloadTask failed with error code={response.errorCode}");
            }
        }

        /// <summary>
        /// Builds one UnitItemMoton per element of the response array, keeping the array order.
        /// </summary>
        UnitItemMoton[] BuildUnitItemMortons(JsonData json)
        {
            List<UnitItemMoton> unitItems = new List<UnitItemMoton>();
            for (int i = 0; json != null && i < json.Count; i++)
            {
                // Each element is re-serialised to a string and wrapped under the key unitData
                // before TryParse is called. The item is added to the list whatever TryParse
                // returns.
                string unitDataString = json[i].ToJson();

                /// step1: 将unitData构造成新的 josn 对象
                JsonData unitDataJson = new JsonData();
                unitDataJson["unitData"] = unitDataString;
                UnitItemMoton unitItemMoton = new UnitItemMoton();
                unitItemMoton.detailInfo = new UnitItemDetailInfo();
                unitItemMoton.detailInfo.TryParse(unitDataJson);
                unitItems.Add(unitItemMoton);
            }

            return unitItems.ToArray();
        }
    }
}
