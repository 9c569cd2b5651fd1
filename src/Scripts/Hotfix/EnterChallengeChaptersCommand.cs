/*
 * Handles entering a challenge unit's chapter list: it picks the unit's first LEARNING_LINK
 * chapter, makes that unit current in the CGS data and sends CMD_START_MORTON for the chapter,
 * then starts the Challengetime timer.
 */
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using PureMVC.Interfaces;
using LitJson;
using Hotfix;

namespace Scripts.Hotfix
{
/// <summary>
/// 进入挑战单元的挑战关列表命令处理器
/// </summary>
public class EnterChallengeChaptersCommand : EnterMortonChaptersCommand
{
    public override void Execute(INotification notification)
    {
        ExecuteAsync(notification);
    }

    private void ExecuteAsync(INotification notification)
    {
        UIModule.CloseModalWait();
        // The modal wait is closed before this check, so it is gone even when a null body ends the
        // command.
        var unitItem = (UnitItemDetailInfo)notification.Body;
        if (unitItem == null)
        {
            return;
        }

        var chapters = unitItem.GetChapters();
        // 找到第一个学习关卡并进入
        MortonUnitChapter firstLearningChapter = null;
        // Only the first LEARNING_LINK chapter counts; without one, an error is logged and nothing
        // starts.
        foreach(var chapter in chapters)
        {
            if(chapter.itemType == ChapterLearningType.LEARNING_LINK)
            {
                firstLearningChapter = chapter;
                break;
            }
        }
        if(firstLearningChapter != null)
        {
            var mainProxy = Facade.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
            var courseLevel = mainProxy.GetCGSData();
            var level = courseLevel.GetLearningLevel();
            // Without a learning level the current unit is left unchanged, but the chapter still
            // starts.
            if (level != null)
            {
                var unit = level.GetUnitById(unitItem.id);
                courseLevel.SetCurrentUnit(unit);
            }
            // The chapter's arrangementId becomes mortonId and its own id the parentId, and the
            // start is always marked unlocked.
            SendNotification("CMD_START_MORTON", new StartMortonCommand.CommandParam{
                mortonId = firstLearningChapter.arrangementId,
                parentId = firstLearningChapter.id,
                unlocked=true,
                parentType = firstLearningChapter.itemType.ToString()
                }
            );
            global::SensorsEventHelper.StartTimer("Challengetime");
            HotLog.Info("start Challenge");
        }
        else
        {
            UnityEngine.Debug.LogErrorFormat("DoEnterLevel error: unit:{0} has no learning chapter.", unitItem.id);
        }
    }
}
}
