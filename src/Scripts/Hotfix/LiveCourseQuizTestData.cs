/*
 * Converts a five-slot message into typed fields and back. The array constructor reads type,
 * nodeId, userId, teacherId and url by position, and ToObjecArray writes them in that same order,
 * so the two must change together.
 */
namespace Scripts.Hotfix
{
    public class LiveCourseQuizTestData
    {
        public int type;
        public int nodeId;
        public string userId = "";
        public string teacherId = "";
        public string url = "";
        public LiveCourseQuizTestData()
        {
            
        }
        
        /// <summary>
        /// obj[0] = 课程类型
        /// obj[1] = 勒马去测验章节id
        /// obj[2] = 学生id 
        /// obj[3] = 教师id 
        /// obj[4] = 教师端url(不带参数 用于学生端接收消息)
        /// </summary>
        public LiveCourseQuizTestData(object[] data)
        {
            // An array that is null or not exactly five long leaves every field at its default:
            // zero for the ints and empty strings for the rest.
            if (data == null||data.Length!=5)
            {
                
            }
            else
            {
                // Each cast unboxes or casts in place, so an element of another type throws
                // InvalidCastException instead of being converted.
                type = (int)data[0];
                nodeId = (int)data[1];
                userId = (string)data[2];
                teacherId = (string)data[3];
                url = (string)data[4];
            }
        }


        public object[] ToObjecArray()
        {
            return new object[]
            {
                type,
                nodeId,
                userId,
                teacherId,
                url
            };
        }
    }
}
