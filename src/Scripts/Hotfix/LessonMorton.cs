/*
 * Plain data holders: JumpToLessonContext carries a subject id, a category and an int value, and
 * LessonChapters pairs a unit config with its chapter list.
 */
using System.Collections.Generic;
using IDEGUI.Data;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class JumpToLessonContext
    {
        public int subjectId;
        public SubjectCCData.Category category;
        public int value;
    }

    public class LessonChapters : Model
    {
        public UnitItemMoton unitCfg;
        public List<MortonUnitChapter> chapters;

        public override bool isNetwork => false;
    }
}
