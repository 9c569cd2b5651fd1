/*
 * Plays a list of Animator clips one after another, driven each frame through AppModule.onUpdate.
 * Play filters the names against ANIM_NAMES, resets the index to 0 and subscribes. OnUpdate starts
 * the next clip once layer 0's current state has played past its full length. After the last clip
 * it either starts the list again while audio is still running, or cross-fades to idle,
 * unsubscribes and raises OnCompleteCallback. playAnimIndex of -1 marks the sequence as stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class PlayerAnimationSequence
    {
        private Animator animator;
        /// <summary>
        /// Only names in this list reach the Animator; others are silently skipped in Play.
        /// </summary>
        private string[] ANIM_NAMES = { "hello", "dance", "dance2", "diantou", "bixin", "yaobai", "sikao", "fangentou", "daxiaochayao", "shangxincayanlei" };
        private string animName;

        // 存储动画播放队列
        private List<string> animSequenceList = new List<string>();
        /// <summary>
        /// Index of the next clip to start; -1 means inactive, and equal to the list count means
        /// the last clip has been started.
        /// </summary>
        private int playAnimIndex = -1;

        //标记 音频是否自然播放完成 自然完成时默认 播放简单动作
        private bool isAudioFinished;
        //播放完成
        public System.Action OnCompleteCallback;
        public PlayerAnimationSequence(Animator animator)
        {
            this.animator = animator;
        }

        /// <summary>
        /// 设置播放列表
        /// </summary>
        /// <param name="anims"></param>
        public void Play(List<string> anims, bool _isAudioFinished)
        {
            isAudioFinished = _isAudioFinished;

            animSequenceList.Clear();
            foreach (var animName in anims)
            {
                //检查动画是否存在
                if (ANIM_NAMES.Contains(animName))
                {
                    animSequenceList.Add(animName);
                }
            }
            // Starting at 0 means the first clip plays on the first frame where the current
            // state's normalizedTime exceeds 1.
            playAnimIndex = 0;
            AppModule.onUpdate += OnUpdate;
        }


        public void OnUpdate()
        {

            // normalizedTime above 1 means the state on layer 0 has run longer than one full
            // length.
            if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1 && playAnimIndex >= 0)
            {
                //已经是最后一个动画
                if (playAnimIndex == animSequenceList.Count)
                {
                    //如果没有自然结束则继续播放动画
                    if (!isAudioFinished)
                    {
                        //播放待机动画
                        animator.CrossFade("idle", 0.1f);
                        // Resetting to 0 lets the block below start the first clip again in this
                        // same frame, overriding the idle cross-fade.
                        playAnimIndex = 0;
                    }
                    else
                    {
                        // -1 makes the block below skip, so nothing plays after idle.
                        playAnimIndex = -1;
                        //播放待机动画
                        animator.CrossFade("idle", 0.1f);
                        OnComplete();
                    }
                }

                if (playAnimIndex >= 0 && playAnimIndex < animSequenceList.Count)
                {
                    var animName = animSequenceList[playAnimIndex];
                    animator.Play(animName, 0, 0f);
                    playAnimIndex++;
                    Log.Debug($"[PlayerAnimationSequence] animName={animName} {Time.time}");
                }
            }
        }

        public void StopNow()
        {
            // Stops without raising OnCompleteCallback, unlike the natural end in OnComplete.
            playAnimIndex = -1;
            animator.CrossFade("idle", 0.2f);
            // 移除事件订阅防止回调在对象销毁后被调用
            AppModule.onUpdate -= OnUpdate;
        }

        public void OnAudioFinish()
        {
            // Only flips the flag; the current pass still plays out and the end is handled on the
            // next pass boundary in OnUpdate.
            isAudioFinished = true;
        }


        private void OnComplete()
        {
            Log.Debug($"[PlayerAnimationSequence] OnComplete {Time.time}");
            // Cleared so a finished sequence holds no clips until the next Play.
            animSequenceList.Clear();
            AppModule.onUpdate -= OnUpdate;
            OnCompleteCallback?.Invoke();

        }


        // 添加对象销毁时的清理
        public void OnDestroy()
        {
            // 确保移除事件监听
            AppModule.onUpdate -= OnUpdate;
        }
    }
}
