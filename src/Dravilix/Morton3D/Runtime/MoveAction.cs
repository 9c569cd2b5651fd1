/*
 * Moves a named GUI element to a target position, either by snapping there or by a linear FairyGUI
 * tween over a duration, and can play a sound effect alongside. The sound starts on the first tick
 * of a run, before the duration check, so it also plays for instant moves. When a tween finishes,
 * the node turns from Running to Success and the sound is stopped.
 */
using FairyGUI;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Dravilix.Morton3D.Runtime
{
    public class MoveAction : StageElementAction
    {
        private readonly Vector2 _pos;
        private Dravilix.Morton3D.Player.Config.OnlineRes _audioRes;
        private ISoundInstance _sound;
        private int _soundPlayedCnt = 0;
        
        
        public MoveAction(string name, Vector2 pos, float duration = -1, Dravilix.Morton3D.Player.Config.OnlineRes audioRes = null) : base(name)
        {
            _duration = duration;
            _pos = pos;
            _audioRes = audioRes;
        }

        private void PlaySoundEffect()
        {
            if (_audioRes == null) return;
            string resPath = _audioRes.GetResourcePath();
            _sound = AudioModule.PlaySound(resPath, AudioChannel.Sfx);
            _soundPlayedCnt++;
        }

        protected override VeryFS.BehaviorTree.Runtime.BTNodeStatus OnExecute()
        {
            var stage = AVGStage.Instance;
                var element = stage.GetElement(_elementName) as GUIElement;
            if (element == null) return BTNodeStatus.Success;

            // _tmpstatus is 0 only before the tween has started in this run, so the later Running
            // ticks do not replay the sound.
            if (_audioRes != null && _tmpstatus == 0)
            {
                PlaySoundEffect();
            }

            if (_duration > 0)
            {
                if (_tmpstatus == 0)
                {
                    _tmpstatus = BTNodeStatus.Running;
                    GTween.To(element.XY, _pos, _duration).SetEase(EaseType.Linear).OnUpdate(
                            tweener => { element.XY = tweener.value.vec2; }
                        )
                        .OnComplete(
                            () =>
                            {
                                _tmpstatus = BTNodeStatus.Success;
                                // _soundPlayedCnt only ever grows, so once any sound has played
                                // this check passes in every later run as well.
                                if (_sound != null && _soundPlayedCnt >= 1)
                                {
                                    _sound.Stop();
                                }
                            }
                        );
                }

                return _tmpstatus;
            }

            element.SetXY(_pos.x, _pos.y);
            return BTNodeStatus.Success;
        }

        protected override void OnReset()
        {
            _tweener?.Kill();
            _tweener = null;
        }
    }
    
}
