/*
 * Steps through the current exam's questions one at a time and keeps CourseProxy's current
 * question in step. The constructor fetches AppProxy and CourseProxy and calls InitBasicData. That
 * method pairs each exam question with its content-change entry and prepares and publishes the
 * question at the current index. NextQuestion finishes the current question in the proxy, moves
 * the index forward and prepares the next question. The index is public and can end up past the
 * end of the list, where CurQuestion is null.
 */
using System.Collections.Generic;
using FairyGUI;
using Dravilix.Morton3D.Player;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class OneQMultiAnsController
    {
        public const string TAG = "[OneQMultiAnsController]";

        private class QuestionInfo
        {
            public Question question;
            public string contentChange;
        }

        public class OneQMultiAnsAniType
        {
            //答对正常动画，一般是题目特定动画
            public const string NORMAL_RIGHT = "NORMAL_RIGHT";
            //只读程序左左
            public const string READ_LEFT_ANSWER = "READ_LEFT_ANSWER";
            //只读程序右右
            public const string READ_RIGHT_ANSWER = "READ_RIGHT_ANSWER";
            //只读程序中答案左右)
            public const string READ_ONLY_ANSWER = "READ_ONLY_ANSWER";
        }

        private List<QuestionInfo> questions;
        private AppProxy mAppProxy;
        private Proxies.CourseProxy mCourseProxy;
        
        /// <summary>
        /// Null for any index outside the list, including after NextQuestion steps past the last
        /// question.
        /// </summary>
        private QuestionInfo CurQuestion
        {
            get
            {
                if (curQuestionIndex >= 0 && curQuestionIndex < questions.Count)
                    return questions[curQuestionIndex];

                return null;
            }
        }

        private GComponent rootView = null;
        /// <summary>
        /// InitBasicData does not reset this, so rebuilding the list keeps the current position.
        /// </summary>
        public int curQuestionIndex = 0;
        public bool isNormal = false;
        public OneQMultiAnsController(GComponent _rootView = null)
        {
            rootView = _rootView;
            mAppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy")
                as AppProxy;
            mCourseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy")
                as Proxies.CourseProxy;

            InitBasicData();
        }

        /// <summary>
        /// Rebuilds the question list from the course proxy. If CurExamQuestions is null or empty,
        /// CurQuestion is null and no current question is set.
        /// </summary>
        public void InitBasicData() 
        {
            questions = new List<QuestionInfo>();
            if (mCourseProxy.CurExamQuestions != null)
            {
                var len = mCourseProxy.CurExamQuestions.Length;
                for (int i = 0; i < len; i++)
                {
                    var info = new QuestionInfo();
                    info.question = mCourseProxy.CurExamQuestions[i];
                    // isNormal is only ever set to false here; otherwise it keeps its initial
                    // value.
                    if (info.question.template as ProgramReadingTemplate !=null)
                    {
                        isNormal = false;
                    }
                    // If contentChangePos is shorter than the question list, the later questions
                    // keep a null contentChange; for example, with 3 questions and 2 entries the
                    // third gets null.
                    if (mCourseProxy.CurExam != null && mCourseProxy.CurExam.contentChangePos.Length > i)
                    {
                        info.contentChange = mCourseProxy.CurExam.contentChangePos[i];
                    }
                    questions.Add(info);
                }
            }
            if (CurQuestion != null)
            {
                SetTemplateData();

                mCourseProxy.SetCurQuestion(CurQuestion.question);
                // CurExamQuestionId is set only here, not in NextQuestion.
                mCourseProxy.CurExamQuestionId = CurQuestion.question.id;
            }
        }


        public bool isLastQuestion()
        {
            // With an empty list Count - 1 is -1, so this is false at index 0.
            return curQuestionIndex == questions.Count - 1;
        }

        public void NextQuestion()
        {
            // FinishQuestion(false) runs before the index moves, so it applies to the question
            // being left.
            mCourseProxy.FinishQuestion(false);
            
            // Stepping past the last question leaves the index equal to Count; nothing is prepared
            // and CurQuestion becomes null.
            curQuestionIndex ++;
            if (curQuestionIndex >= 0 && curQuestionIndex < questions.Count)
            {
                SetTemplateData();
                mCourseProxy.SetCurQuestion(CurQuestion.question);
            }
        }
        
        public void SetTemplateData()
        {
            // Both callers check that CurQuestion is non-null before calling this.
            if (CurQuestion.question.template as ProgramReadingTemplate != null)
            {
                var program = CurQuestion.question.template as ProgramReadingTemplate;
                // 在这一步已经初始化了，不需要在题目adpater里在init一次了
                program.InitAnswer(program.answerMode);
                // The counters and the entry time (seconds since startup) are reset so each visit
                // to a question starts fresh.
                program.EnterTime = Time.realtimeSinceStartup;
                program.WrongTimes = 0;
                program.SuccessTimes = 0;
            }
        }

        /// <summary>
        /// 用于题目变换ascii中(3.1和3.2的变换)的 关卡的变换动画
        /// </summary>
        public string GetContentChangeAni()
        {
            // Null when the exam had no content-change entry for this question.
            return CurQuestion.contentChange;
        }
        
        public void Dispose()
        {
        }
    }
    
    
}
