/*
 * Extension methods on IQuestionGold keep a question's gold-reward and difficulty widgets in step
 * with the global gold settings, and show the gold reward popup after a question ends. The update
 * methods fetch proxies from the facade on each call and act only through the interface's
 * visibility setters and controller pages. CheckAndShowGold gates on the lesson unit and on
 * question support, works out the coin count and first-try flag from the answer record, and then
 * awaits the popup. Both popup methods log exceptions instead of letting them propagate.
 */
using FairyGUI;
using Dravilix.Morton3D.Player;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Object = UnityEngine.Object;
using LitJson;
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
public static partial class QuestionGoldExtensions
{
    /// <summary>
    /// Does nothing when the implementer has no gold label.
    /// </summary>
    public static void SetGoldLabelType(this IQuestionGold gold, string page)
    {
        var label = gold.GetGoldLabel();
        label?.GetController("type").SetSelectedPage(page);
    }

    public static void UpdateGold(this IQuestionGold gold, Question question)
    {
        GoldProxy goldProxy = VeryFacade.Instance.RetrieveProxy("GoldProxy") as GoldProxy;
        // The global gold switch wins: when it is off, the widget is hidden whatever the question
        // supports.
        var open = goldProxy.model.IsGoldOpen;
        if (!open)
        {
            gold.SetGoldVisible(false);
        }
        else
        {
            var isSupport = gold.NeedShowGold(question);
            gold.SetGoldVisible(isSupport);
            if (isSupport)
            {
                gold.UpdateGoldLabelType(question);
                var label = gold.GetGoldLabel();
                if (label != null)
                {
                    var val = gold.GetGoldTargetCount(question);
                    // Fractional targets round up; for example, 2.3 shows as "+3".
                    label.GetChild("cnt").asTextField.text = "+" + ((int)System.Math.Ceiling(val)).ToString();
                }
            }
        }
    }

    public static void UpdateDifficulty(this IQuestionGold gold, Question question)
    {
        if (question != null)
        {
            var difficultyCom = gold.GetDifficultyCom();
            if (difficultyCom != null)
            {
                var controller = difficultyCom.GetController("difficulty");
                var difficulty = question.Difficulty;
                // Controller pages are named "1" to "5", so out-of-range values are clamped first;
                // for example, 0 selects "1" and 7 selects "5".
                difficulty = Mathf.Clamp(difficulty, 1, 5);
                controller.SetSelectedPage(difficulty.ToString());
            }
        }
        
        LessonProxy lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
        AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
        var unitData = appProxy.GetLearningUnit()?.lessonLevelUnitData;
        // The page is set whenever the component exists. The widget is only visible when there is
        // a question, the current learning unit grants gold rewards and the implementer wants
        // difficulty shown.
        gold.SetDifficultyVisible(question != null && lessonProxy.IsGoldRewardUnit(unitData,false)&& gold.NeedShowDifficulty(question));
    }

    public static async FSTask ShowQuestionFinish(this IQuestionGold gold,System.Func<FSTask> delayFunc = null)
    {
        GoldLog.Log("ShowQuestionFinish");
        try
        {
            JsonData eventData = new JsonData();
            eventData["page"] = "question";
            // The popup opens with zero coins and with no received or first-try fields.
            eventData["coinNum"] = 0;
            await VeryFacade.Instance.ShowWindowAsync("PopupGoldReward.QuestionGold",eventData, delayFunc);
            eventData = null;
        }
        catch(System.Exception e)
        {
            GoldLog.LogError("ShowQuestionFinish "+e.ToString());
        }
    }

    //延迟100毫秒 等待gradeAnimation.OnCorrect 的sensorsdata埋点提交成功。该埋点在dispose里，这里需要延迟，如果在dispose里判读不满足，接口可能晚一步，则记录不到数据
    public static async FSTask CheckAndShowGold(this IQuestionGold gold, Question question,IQuestionBehaviorInfo behaviorInfoCreator, System.Func<FSTask> delayFunc = null)
    {
        await FSTask.Delay(100);
        if (question == null)
        {
            return;
        }
        GoldLog.Log("AnimationGrade.IsGoldOpen");
        GoldProxy goldProxy = VeryFacade.Instance.RetrieveProxy("GoldProxy") as GoldProxy;
        LessonProxy lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
        AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
        var unitData = appProxy.GetLearningUnit()?.lessonLevelUnitData;
        // Returns without any popup when the unit does not grant gold rewards or the question is
        // not supported.
        if (!lessonProxy.IsGoldRewardUnit(unitData, false))
        {
            return;
        }
        if (!goldProxy.IsSupportedQuestion(question))
        {
            return;
        }
        try
        {
            behaviorInfoCreator.FillBehaviourInfo(question);
            
            var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            var nodeId = courseProxy.LearningProxy.CurrentNodeId;
            var nodePassed = courseProxy.IsCurrentNodePassed();
            var record = goldProxy.model.HasGoldRecord(nodeId, question.examination.SourceId,question.examination.BusinessKey);
            // A stored record for this node and question, or an already passed node, marks the
            // coins as received; the IsQuestionOpen setting clears that flag.
            var received = record || nodePassed; //获得过金币（当播放到node回调过金币后，会存入已获得记录，之后再来动画回调就不给金币了)）
            if (goldProxy.model.IsQuestionOpen)
            {
                received = false;
            }
            // First try means no errors counted in ErrorCount2 and a right answer; the game data
            // can veto this by reporting isFirstTryCorrect as 0.
            var isFirstTryCorrect = question.ErrorCount2 < 1 && question.IsRight == 1;   
            var gameData = question.gameData as QuestionGameDataGold;
            if (gameData != null && gameData.isFirstTryCorrect == 0)
            {
                isFirstTryCorrect = false;
            }
            var addCount = isFirstTryCorrect ? goldProxy.model.GetMaxGoldCount(question) : goldProxy.model.GetQuestionBaseCount(question);
            // coinNum is the max count for a first try and the base count otherwise, rounded up;
            // for example, a base of 1.5 becomes 2. Any answer that is not right gets 0.
            var quitType = (int)Mathf.Ceil((float)addCount);
            if (question.IsRight != 1)
            {
                quitType = 0;
            }
            // Because && binds before ||, this is true for homework game data, a skipped question
            // or a share node; each of these forces zero coins and clears the first-try flag.
            if (gameData != null && gameData.isHomework || question.IsSkip || courseProxy.IsInShareNode())
            {
                //书写整板场景，不按照规则来
                isFirstTryCorrect = false;
                quitType = 0;
            }
            JsonData eventData = new JsonData();
            eventData["page"] = "question";
            eventData["coinNum"] = quitType;
            eventData["received"] = received;
            var type = "isFirstTry";
            // Find-error questions report the same flag under a different key.
            if (question.QuestionType == "FINDERROR")
            {
                type = "isAllCorrectAtOnce";
            }
            eventData[type] = isFirstTryCorrect;
            GoldLog.Log(eventData.ToJson());
            await VeryFacade.Instance.ShowWindowAsync("PopupGoldReward.QuestionGold",eventData,delayFunc);
            goldProxy = null;
            lessonProxy = null;
            appProxy = null;
            unitData = null;
            courseProxy = null;
            gameData = null;
            eventData = null;
            type = null;
        }
        catch (System.Exception e)
        {
            GoldLog.LogError("CheckAndShowGold " + e.ToString());
        }
    }
}
}
