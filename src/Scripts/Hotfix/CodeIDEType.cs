/*
 * Has no explicit values, so None is 0 and Scratch is 5.
 */
namespace Scripts.Hotfix
{
    /// <summary>
    /// CodeIDE类型
    /// </summary>
    public enum CodeIDEType
    {
        None,
        Python,
        PythonSoft,
        CPP,
        CPPNew,
        Scratch
    }
}
