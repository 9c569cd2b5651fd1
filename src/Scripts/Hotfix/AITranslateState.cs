/*
 * Lists the states an AI translation can be in, with None as 0.
 */
namespace Scripts.Hotfix
{
    public enum AITranslateState
    {
        None = 0,
        Success = 1,
        Failed = 2,
        TimeOut = 3,
        Canncel = 4
    }
}
