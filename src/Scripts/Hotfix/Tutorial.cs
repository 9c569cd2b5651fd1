/*
 * Runs in-app guide tutorials defined in code and remembers in PlayerPrefs which ones each user
 * has finished. Entering a tutorial pushes its id onto a stack; the top entry is the active
 * tutorial, and step progress sits in an in-memory map keyed by tutorial id. The caller enters
 * with EnterTutorial, shows the returned step and calls SetTutorialStepFinished after each step.
 * Once no next step remains, the tutorial is popped and saved as finished. As a Model, Tutorial
 * reports itself as not a network model.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{    
    /// <summary>
    /// Steps are addressed by their position in the list; a step's own id appears only in log
    /// output.
    /// </summary>
    public class TutorialData
    {
        public string id;
        public List<TutorialStep> steps = new List<TutorialStep>();
    }

    public class TutorialStep
    {
        public enum MaskType
        {
            Rect,
            Circle
        }

        public enum StepType
        {
            Default,
            Zoom,
        }
        
        public int id;
        public string text;
        public StepType stepType;
        public MaskType maskType;
        public Vector2 offset;

        public Vector2 zoomSize;

        /// <summary>
        /// A free-form string; the built-in steps use "bottom" and "right".
        /// </summary>
        public string direction;
    }
    
    public class Tutorial : Model
    {
        public const string HomepageCodingGuide = "tutorial_homepage_coding_guide";
        public const string HomepageLessonTabGuide = "tutorial_homepage_lessontab_guide";
        
        private List<TutorialData> tutorials = new List<TutorialData>();
        private Stack<string> tutorialStack = new Stack<string>();
        /// <summary>
        /// Maps a tutorial id to the index of its last finished step; no entry means no step is
        /// finished yet. Entries are never removed or saved, so progress lasts only as long as this
        /// instance and is not reset on re-entry.
        /// </summary>
        private Dictionary<string, int> tutorialCompleteMap = new Dictionary<string, int>();
        /// <summary>
        /// Holds the user id from the most recent push; FinishTutorial builds the saved key from
        /// it.
        /// </summary>
        private long userId;
        
        /// <summary>
        /// Overridden so that a parent's ExistAnyNetwork ignores this model.
        /// </summary>
        public override bool isNetwork => false;

        public bool IsTutorialRunning => tutorialStack.Count > 0;

        /// <summary>
        /// Each built-in tutorial has exactly one step, so the first SetTutorialStepFinished call
        /// completes it.
        /// </summary>
        public Tutorial()
        {
            tutorials.Add(new TutorialData()
            {
                id = HomepageCodingGuide,
                steps = new List<TutorialStep>()
                {
                    new TutorialStep()
                    {
                        id = 0,
                        direction = "bottom",
                        maskType = TutorialStep.MaskType.Rect,
                        text = "从这里快速进入项目",
                        offset = new Vector2(13f, 45f),
                    }
                }
            });

            tutorials.Add(new TutorialData()
            {
                id = HomepageLessonTabGuide,
                steps = new List<TutorialStep>()
                {
                    new TutorialStep()
                    {
                        id = 0,
                        direction = "right",
                        stepType = TutorialStep.StepType.Zoom,
                        zoomSize = new Vector2(160f, 180f),
                        text = "学习内容都在这里",
                        offset = new Vector2(60f, 0)
                    }
                }
            });
        }

        public void DeleteCache(long userId)
        {
            for (int i = 0; i < tutorials.Count; i++)
            {
                // Keys take the form "{userId}_tutorial_{id}", matching what IsTutorialFinished
                // checks and FinishTutorial writes; only tutorials in the built-in list are
                // deleted.
                string key = $"{userId}_tutorial_{tutorials[i].id}";
                PlayerPrefs.DeleteKey(key);
            }

            PlayerPrefs.Save();
        }

        public bool IsTutorialFinished(long userId, string tutorialId)
        {
            string key = $"{userId}_tutorial_{tutorialId}";
            // Only the presence of the key matters, not its stored value.
            return PlayerPrefs.HasKey(key);
        }

        public TutorialStep EnterTutorial(long userId, string tutorialId)
        {
            // 重复推入判断
            bool needPush = true;
            // Re-entering the tutorial already on top neither pushes it again nor updates userId.
            // Entering a different one pushes it on top, so the earlier one becomes active again
            // once it finishes. The finished state in PlayerPrefs is not consulted here.
            if (tutorialStack.Count > 0)
            {
                string tutorialTop = tutorialStack.Peek();
                if (tutorialTop == tutorialId)
                {
                    needPush = false;
                }
            }

            if (needPush)
            {
                HotLog.Debug($"[Tutorial]Push tutorial=>{tutorialId}");
                this.userId = userId;
                tutorialStack.Push(tutorialId);
            }
            
            // Returns the step after the last recorded one, or finishes and pops the tutorial when
            // no step remains.
            TutorialStep step = GetNextTutorialStep();
            if (step == null)
            {
                HotLog.Debug($"[Tutorial]tutorial step not exist, finished tutorial=>{tutorialId}");
                FinishTutorial();
                return null;
            }
            
            HotLog.Debug($"[Tutorial]tutorial=>{tutorialId} enter step=>{step.id}, text=>{step.text}");
            return step;
        }

        /// <summary>
        /// Pops the top tutorial and marks it done under the stored userId; with an empty stack it
        /// only logs.
        /// </summary>
        public void FinishTutorial()
        {
            if (tutorialStack.Count == 0)
            {
                HotLog.Debug($"[Tutorial]finish tutorial is called, but now no tutorial exist!");
                return;
            }

            string tutorialId = tutorialStack.Pop();
            HotLog.Debug($"[Tutorial]finish tutorial=>{tutorialId}");
            PlayerPrefs.SetInt($"{userId}_tutorial_{tutorialId}", 1);
            PlayerPrefs.Save();
        }

        public TutorialData GetTutorialData(string id)
        {
            return tutorials.Find(x => x.id == id);
        }

        /// <summary>
        /// Returns the data of the tutorial on top of the stack, or null when none is running.
        /// </summary>
        public TutorialData GetTutorialData()
        {
            if (tutorialStack.Count == 0)
            {
                return null;
            }
            
            string tutorialId = tutorialStack.Peek();
            return tutorials.Find(x => x.id == tutorialId);
        }

        public TutorialStep GetNextTutorialStep()
        {
            if (tutorialStack.Count == 0)
            {
                return null;
            }

            string tutorialId = tutorialStack.Peek();
            // The top id must be one of the built-in ids, because data is used below without a
            // null check.
            TutorialData data = tutorials.Find(x => x.id == tutorialId);
            int step = 0;
            // With no map entry this returns step 0. After the first SetTutorialStepFinished the
            // map holds 0, so step becomes 1, which is out of range for a one-step list, and null
            // comes back.
            if (tutorialCompleteMap.TryGetValue(tutorialId, out step))
            {
                step++;
                if (step < 0 || step >= data.steps.Count)
                {
                    return null;
                }
                
                return data.steps[step];
            }
            
            return data.steps[0];
        }

        public void SetTutorialStepFinished()
        {
            if (tutorialStack.Count == 0)
            {
                return;
            }
            
            string tutorialId = tutorialStack.Peek();
            // The first completion stores 0, the index of the step just finished; each later
            // completion increments it.
            if (tutorialCompleteMap.ContainsKey(tutorialId))
            {
                tutorialCompleteMap[tutorialId]++;
            }
            else
            {
                tutorialCompleteMap[tutorialId] = 0;
            }
            
            HotLog.Debug($"[Tutorial]finish tutorial step, tutorial=>{tutorialId}, step=>{tutorialCompleteMap[tutorialId]}");

            // When the step just finished was the last one, the tutorial is popped and recorded as
            // finished, while its map entry stays.
            TutorialStep step = GetNextTutorialStep();
            if (step == null)
            {
                FinishTutorial();
            }
        }
    }
}
