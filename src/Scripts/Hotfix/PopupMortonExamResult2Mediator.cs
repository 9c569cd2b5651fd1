/*
 * Extends the exam result popup with a gold reward readout. OnRegister first runs the base setup
 * from the same args, then either shows the "received" gold page or computes the gold earned in
 * this exam. It computes the gold by summing the base counts of correctly answered questions,
 * weighting the sum by the CLASS_EXAM rule and rounding up, then animates the total. The three
 * spine loader overrides are empty, so the base class's score-level animations never load in this
 * popup.
 */
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using System;
using System.Collections.Generic;
using Dravilix.Morton3D.Player;
using AudioModule = VeryFS.Framework.Runtime.AudioModule;
using Hetu.IDE;
using LitJson;
using UnityEngine;

namespace Scripts.Hotfix
{
    [View("PopupExamResult2.Morton")]
    public class PopupMortonExamResult2Mediator : PopupMortonExamResultMediator
    {
        public override string MediatorName => "PopupMortonExamResult2Mediator";
        private GTextField _goldCountLabel;
        public override void OnCreate()
        {
            base.OnCreate();
            // goldCnt is optional; when it is missing, _goldCountLabel stays null.
            _goldCountLabel = Window.contentPane.GetChild("goldCnt")?.asTextField;
        }
        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // args needs at least six entries here, one more than the base class reads, with
            // args[5] holding the per-question results; the list is only iterated in the
            // not-received branch.
            var questions = args[5] as List<PopupMortonExamMediator.QuestionItem>;
            var goldProxy = Facade.RetrieveProxy("GoldProxy") as GoldProxy;
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            var learningProxy = courseProxy.LearningProxy;
            var goldModel = goldProxy.model;
            var nodeId = learningProxy.CurrentNodeId;
            var calculusId = learningProxy.CurrentCalculusId;
            var calculusKey = learningProxy.CurrentCalculusKey;
            var isPass = courseProxy.IsCurrentNodePassed();
            var isReceived = goldModel.HasGoldRecord(nodeId, calculusId, calculusKey);

            // When IsQuestionOpen is set, the passed and already-received checks are ignored, so
            // the gold is always recomputed and shown.
            if (goldProxy.model.IsQuestionOpen)
            {
                isPass = false;
                isReceived = false;
            }
            if (isReceived || isPass)
            {
                Window.contentPane.GetController("gold").SetSelectedPage("received");
            }
            else
            {
                var lessonProxy = (LessonProxy) VeryFacade.Instance.RetrieveProxy("LessonProxy");
                var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                var lessonLevelUnitData = appProxy.GetLearningUnit()?.lessonLevelUnitData;
                // Only gold-reward units store this exam's question results in the gold model and
                // save the exam cache; the gold count below is computed either way.
                var isGoldUnit = lessonProxy.IsGoldRewardUnit(lessonLevelUnitData, false);
                if (isGoldUnit)
                {
                    var model = goldProxy.model;
                    model.SetExaminationQuestionResults(learningProxy.ChapterId, nodeId, (learningProxy.ActionObject as Examination), true);
                    model.SaveExamCache();
                }
                //计算这次考试的金币数量
                var goldCount = 0.0;
                // This first pass only finds out whether any answer is wrong, stopping at the
                // first one; that choice sets the weight applied later.
                var hasWrongQuestion = false;
                foreach (var question in questions)
                {
                    if (!question.IsRight)
                    {
                        hasWrongQuestion = true;
                        break;
                    }
                }
                // Example: three correct questions with base counts 2, 2 and 1.5 sum to 5.5; wrong
                // answers add nothing.
                foreach (var question in questions)
                {
                    if (question.IsRight)
                    {
                        var count = goldModel.GetQuestionBaseCount(question.question, false);
                        goldCount += count;
                    }
                }
                //加成
                var behaviorWeights = goldProxy.model.GetQuestionRule("CLASS_EXAM")?.behaviorWeights;
                if (behaviorWeights != null)
                {
                    // All correct uses allCorrectWeight, otherwise baseWeight; e.g. 5.5 × 1.2 =
                    // 6.6. If no CLASS_EXAM rule exists, the sum is left unweighted.
                    goldCount *= !hasWrongQuestion ? behaviorWeights.allCorrectWeight : behaviorWeights.baseWeight;
                }
                
                // Ceiling rounds any fraction up, so 6.6 becomes 7; a total of 0 selects the
                // "none" page and skips the animation.
                var goldInt = (int)Math.Ceiling((goldCount));
                Window.contentPane.GetController("gold").SetSelectedPage(goldInt > 0 ? "gold" : "none");
                //设置金币数量和动画
                if (goldInt > 0)
                {
                    // Counts the label up from 0 to goldInt in "+N" form; the callback plays the
                    // coin sound only when the frame count is a multiple of 3, so at most one
                    // frame in three plays it.
                    UIUtil.PlayNumberChangeAnim(_goldCountLabel, "+{0}", 0, goldInt, 30, null, 
                        () =>
                        {
                            if(Time.frameCount % 3 == 0)
                                AudioModule.PlaySound("audio/goldReward/gold.mp3", AudioChannel.UI);
                        });
                }
            }

        }
        /// <summary>
        /// Empty overrides replace the base animations, so DestroySpine in the base class finds
        /// every spine field null on removal.
        /// </summary>
        protected override void LoadCaidai()
        {
            
        }
        protected override void LoadDravilixChenggong()
        {
            
        }
        protected override void LoadDravilixShibai()
        {
            
        }
        /// <summary>
        /// Writes the total directly, without animation, in the same "+N" form; it needs the
        /// goldCnt child to exist.
        /// </summary>
        private void SetGoldCount(int goldCount)
        {
            _goldCountLabel.text = string.Format("+{0}", goldCount);
        }
    }
}
