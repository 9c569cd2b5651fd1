/*
 * Three modes, 0 to 2, where 0 means no such setting applies.
 */
namespace Scripts.Hotfix
{
    public enum ChineseAndEnglishVerify
    {
        NONE = 0, // 没有相关配置,不需要处理
        NO_TIP_VERIFY = 1,//字数不足，不进行提示，但需要判断答案对错，直接checkFail
        NO_TIP_ERROR = 2,//字数不足，不进行提示，但需要判断答案对错，直接showError
    }
}
