/*
 * Fetches homework records for one unit and writes a submission count and a summed correction
 * status into that unit's detail info. OnStart builds a search URL and a JSON body with the user
 * id, subject id and unit id list, and passes both to Request. OnResponse parses the reply, and
 * every status change is sent out as a chapter-data refresh notification.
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
    /// 获取章节作业
    /// </summary>
    internal class RequestChaptersHomeworkTask : ViewRequestTask
    {
        UnitItemMoton unitCfg;

        public RequestChaptersHomeworkTask( UnitItemMoton morton )
        {
            unitCfg = morton;
        }

        protected override async FSTask OnStart()
        {
            AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            string urlAddress = string.Format("/einstein-logic/v1/quality/search?current=1&pageSize=1&order=finishTime&sortMode=descend&subjectId={0}", unitCfg.subjectId);
            LitJson.JsonData idata = new JsonData();
            idata.SetJsonType(JsonType.Array);
            // unitIds is sent as a JSON array even though it holds only this unit's id.
            idata.Add(unitCfg.unitId);
            JsonData dataToken = new JsonData()
            {
                ["userId"] = appProxy.UserId,
                ["subjectId"] = unitCfg.subjectId,
                ["unitIds"] = idata,
            };
            Request(urlAddress,  dataToken, "", "", false);
        }

        protected override void OnResponse(ViewRequestResponse response)
        {
            if(response.errorCode == 0)
            {
                MortonHomework homework = new MortonHomework();
                if (homework.TryParse(response.data))
                {
                    // commentFlag is reset and then summed over the items; for example, statuses
                    // 1, 0 and 1 give commentFlag 2 and commitHomeworkCount 3. A nonzero error
                    // code or a failed parse leaves both values as they were.
                    unitCfg.detailInfo.commentFlag = 0;
                    unitCfg.detailInfo.commitHomeworkCount = homework.homeworkItems.Count;
                    for (int i = 0; i < homework.homeworkItems.Count; i++)
                    {
                        MortonHomeworkItem item = homework.homeworkItems[i];
                        unitCfg.detailInfo.commentFlag += item.homeworkCorrectStatus;
                    }
                }
                
            }
        }

        protected override void OnStatusChanged(RequestTask.Status status)
        {
            Facade.SendNotification("EVENT_REFRESH_CHAPTERSDATA", status);
        }
    }
}
