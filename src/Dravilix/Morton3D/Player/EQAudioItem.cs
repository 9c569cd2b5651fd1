/*
 * Ties one audio URL to a FairyGUI button and keeps the button's "play" transition and "state"
 * controller in step with the sound. Play stops any current sound and then takes one of two paths:
 * through MortonMistakeUtil, where an auto-triggered play first polls until
 * MortonMistakeUtil.isExist reports the URL, or through AudioModule load-then-play. Loading is
 * awaited, so Stop or IsPaused can run before the sound exists; they record flags that Play
 * applies once the sound arrives.
 */
using UnityEngine;
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Dravilix.Morton3D.Player
{
    public class EQAudioItem
    {
        private GButton button;
        private ISoundInstance sound;
        private string url;
        private bool isAuto;
        private Controller stateController;
        public EQAudioItem(GButton btn, string res, bool auto)
        {
            this.button = btn;
            this.url = res;
            this.isAuto = auto;
            this.stateController = btn.GetController("state");
        }

        /// <summary>
        /// False only while Play is awaiting a load; true before the first Play and after each one
        /// finishes.
        /// </summary>
        bool isReady = true;   //加载完成

        bool isCancel = false; //取消

        /// <summary>
        /// Persists across Play calls, so a pause set mid-load or before replaying leaves the new
        /// sound paused and the button idle.
        /// </summary>
        bool isPaused=false;    //是否暂停中

        //播放状态
        public async FSTask Play(bool isByAuto = false)
        {
            // Unlike Stop, this neither sets isCancel nor stops the transition; a leftover
            // isCancel is cleared on the next line.
            this.StopSelf();
            this.isCancel = false;

            if (MortonMistakeUtil.isMistake)
            {
                //播放出错的音频逻辑
                this.isReady = false;

                // Only an auto-triggered play polls. There is no timeout, and the 200 ms delay
                // runs even when the first check succeeds, so the wait is at least 200 ms.
                bool isLoop = false;
                if (isByAuto)
                {
                    isLoop = true;
                }
                while (isLoop)
                {
                    if (MortonMistakeUtil.isExist(this.url))
                    {
                        isLoop = false;
                    }
                    await FSTask.Delay(200);
                }
                this.sound = await AudioUtil.PlaySound(this.url);
                MortonMistakeUtil.AddSounds(this.url);
            }
            else
            {
                //播放正常的音频逻辑
                this.isReady = false;
                await AudioModule.LoadSound(this.url);
                this.sound = AudioModule.PlaySound(this.url, AudioChannel.Sound);
            }

            // Stop() may have been called while loading, when sound was still null, so it only
            // set isCancel. The late sound is stopped here. isCancel is reset at the start of
            // each Play.
            if (this.isCancel && this.sound != null)
            {
                this.sound.Stop();
                this.sound = null;
            }
            this.isReady = true;
            if (isPaused && this.sound != null)
            {
                this.sound.Paused = true;
            }

            // The playing animation and state index 2 are shown only when not paused or stopped.
            // Index 0 is the idle state.
            if (!isPaused && !isCancel)
            {
                this.button.GetTransition("play").Play(-1, 0, null);

                if (this.stateController != null)
                {
                    this.stateController.SetSelectedIndex(2);
                }
            }
        }

        //停止该音频
        public void Stop()
        {
            if (this.sound != null)
            {
                this.sound.Stop();
                this.sound = null;
            }
            else
            {
                // With no sound yet, only the flag can be set; Play checks it after loading and
                // stops the late sound.
                this.isCancel = true;
            }

            if (this.stateController != null)
            {
                this.stateController.SetSelectedIndex(0);
            }
            this.button.GetTransition("play").Stop();

        }

        /// <summary>
        /// Used by Play to clear the previous sound without marking a cancel.
        /// </summary>
        public void StopSelf()
        {
            if (this.sound != null)
            {
                this.sound.Stop();
                this.sound = null;
            }

            if (this.stateController != null)
            {
                this.stateController.SetSelectedIndex(0);
            }
        }

        /// <summary>
        /// Reads false while a load is pending, because sound is still null.
        /// </summary>
        public bool IsPlaying => this.sound == null ? false : this.sound.IsPlaying;

        public bool IsAuto => isAuto; 

        public bool IsReady => isReady; 

        public bool IsPaused {
            get => isPaused;
            set {
                isPaused = value;
                // With no sound, the value is only stored and the button visuals stay as they are;
                // Play applies it after loading.
                if (this.sound != null)
                {
                    this.sound.Paused = isPaused;
                    if(isPaused)
                    {
                        this.button.GetTransition("play").Stop();

                        if (this.stateController != null)
                        {
                            this.stateController.SetSelectedIndex(0);
                        }
                    }
                    else
                    {
                        this.button.GetTransition("play").Play(-1, 0, null);

                        if (this.stateController != null)
                        {
                            this.stateController.SetSelectedIndex(2);
                        }
                    }
                }
                
            }
        }

        public GButton Button => button; 

        public string Url => url; 
    }
}
