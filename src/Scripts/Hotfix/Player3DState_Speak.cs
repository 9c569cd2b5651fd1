/*
 * Speech state: args[0] is the text to speak and args[1..] are gesture names mapped through
 * animDic to clip names. With text, Speak starts the audio; when it starts, the gestures play in
 * looping mode, and when it ends the sequence is told audio has finished, or Complete runs
 * directly if no gestures were built. With empty text the gestures play once. When gestures play,
 * completion arrives through the sequence's OnCompleteCallback.
 */
using Scripts.Hotfix;
using System.Collections.Generic;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 说话
    /// </summary>
    public class Player3DState_Speak : Player3DState
    {
        protected Dictionary<string, string> animDic = new()
         {
             {"挥手","hello" },
             {"点头","diantou"},
             {"比心","bixin" },
             {"摇摆","yaobai"},
             {"思考","sikao" },
             {"跳舞","dance" },
             { "翻跟头","fangentou"},
         };

        public override string Name => "HtSpeak";

        // 存储动画播放队列
        private List<string> animSequenceList = new List<string>();
        /// <summary>
        /// Kept so PlayAnimSeq, which runs later from the TTS start callback, can still read the
        /// gesture names.
        /// </summary>
        private string[] args;

        public override void OnEnter(string[] args)
        {
            this.args = args;
            if (args.Length > 0)
            {
                // Both TTS callbacks are replaced on every entry, discarding handlers left by
                // earlier states.
                ttsAgent.onAudioComplete = (bool success) =>
                {
                    // This is the state's own list, filled by PlayAnimSeq when audio started; if
                    // it is non-empty the sequence will raise completion itself after finishing
                    // its current pass.
                    if (animSequenceList.Count > 0)
                    {
                        //如果没有自然结束则播放简单动画
                        animationSequence.OnAudioFinish();
                    }
                    else
                    {
                        Complete();
                    }
                };

                ttsAgent.onAudioStart = () =>
                {
                    // false makes the sequence loop its gestures until OnAudioFinish marks the
                    // audio as done.
                    PlayAnimSeq(false);
                };
                //如果需要说话 
                if (!string.IsNullOrEmpty(args[0]))
                {
                    ttsAgent.Speak(args[0]);
                }
                else
                {
                    // No speech, so the gestures play a single pass and then complete.
                    PlayAnimSeq(true);
                }
            }
            else
            {
                Complete();
            }
        }

        private void PlayAnimSeq(bool isAudioFinish)
        {
            // Rebuilt on each call; names missing from animDic are dropped. Example: args
            // {"你好","挥手","未知"} gives ["hello"].
            animSequenceList.Clear();
            //构建动画序列
            if (args.Length > 1)
            {
                for (int i = 1; i < args.Length; i++)
                {
                    if (animDic.ContainsKey(args[i]))
                    {
                        animSequenceList.Add(animDic[args[i]]);
                    }
                }
            }

            //显示简单动画
            if (animSequenceList.Count > 0)
            {
                animationSequence.Play(animSequenceList, isAudioFinish);
                // Assigned after Play, but Play only subscribes to the update event, so the
                // callback is in place before any frame can fire it.
                animationSequence.OnCompleteCallback = () =>
                {
                    Complete();
                };
            }
            else if (isAudioFinish)
            {
                // With no gestures and no pending audio, nothing else would complete the state, so
                // it completes here; in the speaking case the audio callback does it instead.
                Complete();
            }
        }
    }
}
