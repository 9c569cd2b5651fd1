/*
 * Handles a task-finished notification whose body is a JSON result. It reads optional score
 * fields, falling back to defaults, and replaces the elapsed time with the challenge timer held by
 * the Scratch2D proxy. It then reports a business-record learning event, raises the stored best
 * score if the new total beats it, and unlocks the next item. Finally it opens the result popup
 * with a ChallengeResult. Execute starts ExecuteAsync without awaiting it, so every failure is
 * handled inside ExecuteAsync's catch.
 */
using System;
using Cysharp.Threading.Tasks;
using Dravilix.Morton3D.Player;
using LitJson;
using PureMVC.Interfaces;
using UnityEngine;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class GoToNextTaskCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            // This is fire-and-forget: Execute returns before the popup opens, and any exception
            // is handled in ExecuteAsync rather than reaching the caller.
            ExecuteAsync(notification);
        }
        async void ExecuteAsync(INotification notification)
        {
            try
            {
                // If the body is not JsonData, infoJson is null and the next line throws; the
                // catch below then logs only the message, and no popup is shown.
                JsonData infoJson = notification.Body as JsonData;
                Debug.LogFormat("task result info : {0}", infoJson.ToJson());
                int starScore = 0;
                int timePlus = 0;
                int blockPlus = 0;
                string starType = "0";   // "0" 0星， "1" 1星， ， "2" 2星， "3" 3星
                int costSec = 0;
                int blockCnt = 0;
                bool[] missionCompleteFlag = new bool[3];

                // Each field is read only when its key exists and has the expected JSON type,
                // otherwise its default stays. For example, starScore sent as the string "5" is
                // ignored and yields 0.
                if (infoJson.ContainsKey("starScore") && infoJson["starScore"].IsInt)
                {
                    starScore = (int)infoJson["starScore"];
                }
                if (infoJson.ContainsKey("timePlus") && infoJson["timePlus"].IsInt)
                {
                    timePlus = (int)infoJson["timePlus"];
                }
                if (infoJson.ContainsKey("blockPlus") && infoJson["blockPlus"].IsInt)
                {
                    blockPlus = (int)infoJson["blockPlus"];
                }
                if (infoJson.ContainsKey("starType") && infoJson["starType"].IsString)
                {
                    starType = (string)infoJson["starType"];
                }
                if (infoJson.ContainsKey("costSec") && infoJson["costSec"].IsInt)
                {
                    costSec = (int)infoJson["costSec"];
                }
                if (infoJson.ContainsKey("blockCnt") && infoJson["blockCnt"].IsInt)
                {
                    blockCnt = (int)infoJson["blockCnt"];
                }
                // The flags are set only when the string has exactly three characters. "101" gives
                // {true, false, true}; any other length leaves all three false, and any character
                // other than '1' counts as false.
                if (infoJson.ContainsKey("taskCompleteInfo") && infoJson["taskCompleteInfo"].IsString)
                {
                    string completeInfo = (string)infoJson["taskCompleteInfo"];
                    if (completeInfo.Length == 3)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            missionCompleteFlag[i] = completeInfo[i] == '1';
                        }
                    }
                }

                Scratch2DProxy scratchProxy = Facade.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;

                //更新闯关赛成绩信息
                CGSData cgsData = scratchProxy.GetCGSData();
                // This overwrites whatever costSec came in the JSON. The cast applies before the
                // multiplication, so any fraction in ChallengeTime is dropped first: 12.7 would
                // give 12000, not 12700.
                costSec = (int)cgsData.ChallengeTime * 1000; //costSec换成总耗时，单位为豪秒

                CourseProxy proxy = (CourseProxy)Facade.RetrieveProxy("CourseProxy");
                JsonData eventDetail = new JsonData();
                eventDetail["type"] = "game";
                // The reported score is the sum of the three parts, e.g. 60 + 20 + 10 = 90. The
                // best-score comparison below uses the same sum.
                eventDetail["score"] = starScore + timePlus + blockPlus;
                eventDetail["stars"] = starType;
                eventDetail["costSec"] = costSec;
                eventDetail["blockCnt"] = blockCnt;
                eventDetail["businessKey"] = proxy.LearningProxy.UnitId.ToString();
                JsonData eventJson = EventBuilder.BuildEventJson(EventBuilder.EventType.BusinessRecord,
                    EventBuilder.MortonObjectType.CalculusBoard, proxy.LearningProxy.CurrentCalculusId,
                    EventBuilder.MortonObjectType.Scene, proxy.LearningProxy.CurrentNodeId, eventDetail);
                // The event is reported before the local record is updated, and its costSec is the
                // timer-derived millisecond value, not the JSON one.
                proxy.LearningProxy.ReportLearningEvent(eventJson, false, null);

                ChallengeResult scoreResult = new ChallengeResult();
                scoreResult.starScore = starScore;
                scoreResult.timePlusScore = timePlus;
                scoreResult.blockPlusScore = blockPlus;
                scoreResult.starType = starType;
                scoreResult.timeCost = costSec;
                scoreResult.blockNum = blockCnt;
                scoreResult.missionCompleteFlag = missionCompleteFlag;

                UnitItemMoton curUnit = cgsData.GetLearningUnit();
                CGSItemData oldScoreData =
                    cgsData.GetItemDataByUnitId(curUnit.levelId, curUnit.unitId);
                // The stored score is overwritten only when an entry already exists and the new
                // total is strictly greater. A tie keeps the old starType, and a missing entry
                // stores nothing.
                if (oldScoreData != null && oldScoreData.score < starScore + timePlus + blockPlus)
                    cgsData.SetItemScoreAndStarType(curUnit.levelId, curUnit.unitId, starScore + timePlus + blockPlus,
                        starType);

                // The next item is unlocked whether or not the score improved.
                cgsData.UnlockNextItem(curUnit.levelId);

                // The popup receives scoreResult as its only argument.
                Facade.ShowWindowAsync("PopupTaskResultView.ChuangGuanSai", new object[] { scoreResult }, true);

            }
            catch (Exception e)
            {
                // Only the exception message is logged; no window is shown on failure.
                HotLog.Error(e.Message);
            }
        }
    }

}
