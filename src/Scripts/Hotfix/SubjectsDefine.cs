using System.Collections.Generic;
namespace Scripts.Hotfix
{
    /// <summary>
    /// One subject entry. id is a subject constant from SubjectsDefine, and ccids are the course
    /// IDs that count as formal for that subject.
    /// </summary>
    public class SubjectItemDefine
    {
        public int id;
        public string name;
        public string subTitle;
        public int[] ccids;

        /// <summary>The template that a new learner starts in.</summary>
        public int defaultTemplateId;

        /// <summary>The position, in the template's level list, of the level that a new learner starts in.</summary>
        public int defaultLevelIndex;

        /// <summary>Whether the subject can be learned in this app.</summary>
        public bool isValid = true;

        public SubjectItemDefine(int id, string name, string subTitle, int[] ccids)
        {
            this.id = id;
            this.name = name;
            this.subTitle = subTitle;
            this.ccids = ccids;
        }
    }
    /// <summary>
    /// 课程定义
    /// 如果要添加课程，步骤如下：
    /// 1. 在Subjects数组中添加一個Item, 参考其他Item
    /// 2. 完善了SubjectsDefine、SubjectItemDefine脚本，确保添加的课程能正常显示。
    ///    运行游戏，点击【课程中心】图标，再切换到【测试班】栏下，可以看到添加了一個新的课程
    /// 3. 将新课程的音乐文件放到AssetBundle的SourceAssets/Audio/BGM路径中。如果不加载这个文件，运行到相关课程测试班会有报错。
    /// 4. 将新课程的UI图片（课程的icon,课程体验课课堂题库的背景图片）放到XXXProject/BaseProject/App/Addressables/Core路径中。
    ///    如果这个UI图片资源不添加，在进入对应课程的测试班或者体验课时，界面会显示找不到相应资源。
    /// 5. 如果课程添加了题库，要测试课程题库模块，就还需要将对应课程的题目WebGL工程内容打包，放在App/streamingAssets/QuestionBank中，
    ///    否则，进入课程题库后无法加载对应课程的题目。
    /// 6. 如果要测试班可以升级蓝海 / 紫海 / 黑海的成就，需要添加对应的成就资源：
    ///   - 蓝海成就：App/Addressables/Core/UI/Achievement中的
    ///               Component文件结构中的CCNameContainer、ID=167的CCLogoLoader内容（PC、PAD中都添加）；
    ///               Achievement-823-34_PC.png图片（本内容在XXXApp\Tools\AchievementTools目录下有备份）添加到SourceAssets/UI/Achievement中。
    ///               添加后，若打开游戏后，在【成就墙】界面能看到的蓝海成就没有有课程图标，则可能这个地方的资源没有添加。
    /// </summary>
    public static class SubjectsDefine
    {
        /// <summary>
        /// 不可修改：随着课程id定义，要定义全局的ID标识
        /// </summary>
        public const int SCRATCH = 17; // 图形化应用
        /// <summary>
        /// These IDs are fixed, as the note above says. The same values appear as ids in Subjects
        /// and are sent out by SubjectIds.
        /// </summary>
        public const int PYTHON = 19; // Python
        public const int CPP = 21; // C++
        public const int AIGC = 22;//AIGC
        public const int DA_JUE_YUAN_PEI_XUN = 16; // 大觉院培训课程课程id

        /// <summary>
        /// This value is not part of any ccids list in Subjects.
        /// </summary>
        public const int ActivityCourseCCID = 2;    //活动课课程ccid

        /// <summary>
        /// 一些判断条件
        /// </summary>
        public const int SCRATCH_CLASSIC = 1; // 经典图形化
        public const int PYTHON_CLASSIC = 2; // 经典Python
        public const int CPP_CLASSIC = 3; // 经典C++
        public const int HARDWARE = 11; // 硬件编程

        /// <summary>
        /// Class terms asked for in the mall's buy sites when soft Python is filtered out. The
        /// server's term ids are not known here, so the list is empty: no term filter is sent.
        /// </summary>
        public static readonly int[] ClassTermProgram = new int[0];

        /// <summary>
        /// Class terms asked for in the mall's buy sites otherwise. Empty for the same reason as
        /// <see cref="ClassTermProgram"/>.
        /// </summary>
        public static readonly int[] ClassTermPython = new int[0];

        /// <summary>
        /// Returns the first entry with a matching id, or null for an unknown subject, so callers
        /// must check for null.
        /// </summary>
        public static SubjectItemDefine GetSubjectDefine(int subjectId)
        {
            foreach (var item in Subjects)
            {
                if (item.id == subjectId) return item;
            }

            return null;
        }
        
        /// <summary>
        /// Only the first entry with this id is checked, and the loop breaks there. An unknown
        /// subject returns false.
        /// </summary>
        public static bool IsFormalCourse(int subjectId, int ccid)
        {
            foreach (var item in Subjects)
            {
                if (item.id == subjectId)
                {
                    foreach (var cc in item.ccids)
                        if (cc == ccid)
                            return true;
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// True when any entry in Subjects has this id.
        /// </summary>
        public static bool CheckSupport(int subjectId)
        {
            bool supported = false;
            for (int i = 0; i < Subjects.Count; i++) {
                var item = Subjects[i];
                if (subjectId == item.id) {
                    supported = true;
                    break;
                }
            }

            return supported;
        }

        /// <summary>
        /// Joins ids in list order, skipping excluded ones. Example: excludes {19} gives
        /// "17,11,16,21,22". If every id is excluded, the result is "".
        /// </summary>
        public static string SubjectIds(List<int> excludes = null)
        {
            string str = "";
            foreach (var item in Subjects)
            {
                if (excludes != null && excludes.Contains(item.id))
                    continue;
                
                if (str.Length == 0)
                    str += item.id.ToString();
                else
                    str += "," + item.id.ToString();
            }

            return str;
        }

        /// <summary>
        /// Joins the ccids of all non-excluded subjects with duplicates removed, keeping the order
        /// each ID first appears. Example: excluding 17, 19, 16 and 21 gives "10,12".
        /// </summary>
        public static string CCIds(List<int> excludes = null)
        {
            string str = "";
            List<int> tempIds = new List<int>();
            foreach (var item in Subjects)
            {
                if(excludes != null && excludes.Contains(item.id))
                    continue;
                foreach (var cc in item.ccids)
                {
                    if (!tempIds.Contains(cc))
                    {
                        tempIds.Add(cc);
                    }
                }
            }

            foreach (var cc in tempIds)
            {
                if (str.Length == 0)
                    str += cc.ToString();
                else
                    str += "," + cc.ToString();
            }

            return str;
        }

        /// <summary>
        /// The order of this list fixes the order of SubjectIds and CCIds output. The field is
        /// public and not readonly, so it can be replaced or changed at run time.
        /// </summary>
        public static List<SubjectItemDefine> Subjects = new List<SubjectItemDefine>
        {
            new SubjectItemDefine(SCRATCH, "图形化应用", "计算思维编程", new int[] { 10, 3, 4, 17, 18, 21, 22, 23, 24, 25, 26, 27, 28, 29 }),
            new SubjectItemDefine(HARDWARE, "硬件编程", "", new int[] { 10, 12 }),
            new SubjectItemDefine(PYTHON, "Python", "人工智能", new int[] { 10, 3, 4, 17, 18, 21, 22, 23, 24, 25, 26, 27, 28, 29 }),
            new SubjectItemDefine(DA_JUE_YUAN_PEI_XUN, "大觉院培训课程", "", new int[] { 1 }),
            new SubjectItemDefine(CPP, "C++", "C++编程", new int[] { 1, 3, 4, 7, 8, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29}),
            new SubjectItemDefine(AIGC,"AIGC","AIGC", new int[]{10})
        };
    }
}
