using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Tells which ways of finishing a question count as passing it.
    /// </summary>
    public static class MortonPassResolver
    {
        /// <summary>
        /// Whether <paramref name="finishType"/> ends the question with a pass: passed, passed
        /// with errors, or succeeded.
        /// </summary>
        public static bool IsEQFinishTypeWithPassOutCome(ScratchViewController.FinishType finishType)
        {
            switch (finishType)
            {
                case ScratchViewController.FinishType.FinishType_Pass:
                case ScratchViewController.FinishType.FinishType_ErrPass:
                case ScratchViewController.FinishType.FinishType_Success:
                    return true;
                default:
                    return false;
            }
        }
    }
}
