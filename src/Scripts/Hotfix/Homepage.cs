/*
 * Holds home-page state. The constructor seeds five creation-workshop entries and a Tutorial, and
 * public fields keep the active index, the return-from-course flag, the last tracked live class
 * and a missing-class id. AllowNavigate throttles navigation by frame count, and the static
 * FormatWeeklyFinishRemain turns remaining milliseconds into a short Chinese label.
 */
using IDEGUI.Data;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class Homepage : Model
    {
        // 点击课程包推荐按钮的倒计时时间
        public const int RecommendCountDownTime = 30 * 60;

        // 每日完成任务金币加倍倒计时时间
        public const int GoldDoubleCountDownTime = 30 * 60;

        public int activateIndex = 0;

        public bool backFromCourse = false;

        public LiveClassInfo lastTrackedServiceLive;

        public override bool isNetwork => false;

        public int lastNavigateTime = 0;

        public int attendMissingId;

        public Homepage()
        {
            Add(new HomepageCreationModel() { name = "图形化创作", secondName = "图形化创作工坊", desc = "用积木创作出无限可能", type = HomepageCreationModel.Type.Scratch});
            Add(new HomepageCreationModel() { name = "图形化硬件创作", secondName = "图形化硬件创作工坊", desc = "探索智能硬件编程的乐趣", type = HomepageCreationModel.Type.ScratchHardware});
            Add(new HomepageCreationModel() { name = "Python创作", secondName = "Python创作工坊", desc = "用代码编写出无限乐趣", type = HomepageCreationModel.Type.Python});
            Add(new HomepageCreationModel() { name = "Python硬件创作", secondName = "Python硬件创作工坊", desc = "用代码探索科技的奥秘", type = HomepageCreationModel.Type.PythonHardware});
            Add(new HomepageCreationModel() { name = "C++自由创作", secondName = "C++创作工坊", desc = "用语法成就无限梦想", type = HomepageCreationModel.Type.Cpp});
            Add(new Tutorial());
        }

        public bool AllowNavigate(string tag)
        {
            // A rejected call leaves lastNavigateTime unchanged, so the 30-frame window counts
            // from the last accepted call. If a call is accepted at frame 100, a call at frame 120
            // is refused and one at frame 130 passes.
            if (Mathf.Abs(Time.frameCount - lastNavigateTime) < 30)
            {
                HotLog.LogTrack("Homepage", $"Ignore frequency click, tag={tag}!");
                return false;
            }

            lastNavigateTime = Time.frameCount;
            return true;
        }

        public static string FormatWeeklyFinishRemain(long remainMs, bool withSheng = true)
        {
            if (remainMs <= 0)
            {
                return string.Empty;
            }

            var span = System.TimeSpan.FromMilliseconds(remainMs);
            var yun = withSheng ? "剩" : "";
            // Days are used only when strictly over one day. 36 hours gives TotalDays 1.5, which
            // rounds up to 剩2天, while exactly 24 hours falls through to 剩24小时.
            if (span.TotalDays > 1)
            {
                return $"{yun}{(int)System.Math.Ceiling(span.TotalDays)}天";
            }

            if (span.TotalHours >= 1)
            {
                return $"{yun}{(int)System.Math.Ceiling(span.TotalHours)}小时";
            }

            // Under an hour, minutes round up, so 90 seconds shows as 2分钟. Passing withSheng false
            // drops the 剩 prefix.
            return $"{yun}{(int)System.Math.Ceiling(span.TotalMinutes)}分钟";
        }
    }
}
