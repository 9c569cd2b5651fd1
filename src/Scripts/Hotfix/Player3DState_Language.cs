/*
 * Passes args[0] to the TTS agent's Language call when present, then completes immediately in
 * either case.
 */
using Scripts.Hotfix;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class Player3DState_Language : Player3DState
    {
        public override string Name => "HtLanguage";

        public override void OnEnter(string[] args)
        {
            if (args.Length > 0)
            {
                ttsAgent.Language(args[0]);
            }
            Complete();
        }
    }
}
