/*
 * Extends RequestResponse with a nested error code enumeration whose only value is Failed, equal
 * to 1.
 */
using LitJson;

namespace Scripts.Hotfix
{
    public class CourseRequestResponse : RequestResponse
    {
        public enum ErrorCode
        {
            Failed = 1,
        }
    }
}
