/*
 * Defines the find-the-error question template and the behaviour-tree action that runs it. The
 * constructor builds mortonInfo from the config's questionItem. On its first tick the action
 * registers leave callbacks with the learning proxy and opens the PopupFindError window with that
 * info. It then reports Suspended until a callback sets Success or Fail. While the view is shown,
 * the template resets its counters and runs the interaction check for the current node and
 * question, stopping it when the view disappears. CommitAnswer replaces the answer object on every
 * commit.
 */
using FairyGUI;
using Dravilix.Morton3D.Runtime;
using LitJson;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player
{
    public class FindErrorTemplate : QuestionTemplate, IFindErrorQuestionElement
    {
        public const string TAG = "[FindErrorTemplate]";

        private FindErrorAnswer mAnswer = new FindErrorAnswer();

        public FindErrorAnswer Answer => mAnswer;

        /// <summary>
        /// Restores a saved answer of type "index": the error found is the uid of its first
        /// dataDetails entry (written only for a right answer; -1 otherwise). Any other shape
        /// returns null.
        /// </summary>
        public override IQuestionAnswer BuildAnswerFromJson(JsonData answerJson)
        {
            // Only the first element of the answer array is read, and any further entries are
            // ignored.
            if (answerJson.ContainsKey("answer") && answerJson["answer"].IsArray && answerJson["answer"].Count > 0)
            {
                var firstAnswer = answerJson["answer"][0];
                if (firstAnswer.ContainsKey("type") && (string)firstAnswer["type"] == "index")
                {
                    int errorIndex = -1;
                    if (firstAnswer.ContainsKey("dataDetails") && firstAnswer["dataDetails"].IsArray &&
                        firstAnswer["dataDetails"].Count > 0 && firstAnswer["dataDetails"][0]["uid"] != null &&
                        firstAnswer["dataDetails"][0]["uid"].IsInt)
                    {
                        errorIndex = (int)firstAnswer["dataDetails"][0]["uid"];
                    }
                    var answer = new FindErrorAnswer();
                    // isRight is read from the top level of the saved JSON, not from dataDetails,
                    // and is 0 when that key is absent.
                    answer.SetAnswer(errorIndex, answerJson.ContainsKey("isRight") ? (int)answerJson["isRight"] : 0);
                    return answer;
                }
            }
            return null;
        }
        
        public float EnterTime { get; set; }

        public int WrongTimes { get; set; }

        public int SuccessTimes { get; set; }
        public int FindWrongNumber { get; set; }
        public int FindNumber { get; set; }
        
        /// <summary>
        /// Stays null when the config has no questionItem, and the render action passes it to the
        /// popup as it is.
        /// </summary>
        public FindErrorMortonInfo mortonInfo =null;

        public FindErrorTemplate(Config.IConfig config) : base(config)
        {
            name = "FindErrorTemplate";
            if (config.Has("questionItem"))
            {
                var questionItem = config.Read("questionItem");
                mortonInfo = FindErrorInfoFactory.Create(questionItem,config);
            }
        }  

        public override void OnQuestionViewAppear()
        {
            base.OnQuestionViewAppear();
            // Real time since startup is the same clock that stay-time conditions subtract
            // EnterTime from.
            EnterTime = UnityEngine.Time.realtimeSinceStartup;
            WrongTimes = 0;
            SuccessTimes = 0;
            FindNumber = 0;
            CourseProxy cp = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            MortonLearningProxy mp = cp.LearningProxy;
            // The check starts only when a current question exists, but StopCheck on disappear
            // always runs.
            if(cp.CurQuestion != null)
            {
                InteractionMessageHelper.Instance.BeginCheck(mp.CurrentNodeId, cp.CurQuestion.id);
            }
        }

        public override void OnQuestionViewDisappear()
        {
            base.OnQuestionViewDisappear();
            InteractionMessageHelper.Instance.StopCheck();
        }

        public void CommitAnswer(int index, int isRight)
        {
            // A new object is made on each commit, so an answer taken earlier through Answer keeps
            // its old values.
            mAnswer = new FindErrorAnswer(); //每次提交新建一个对象一次性
            mAnswer.SetAnswer(index, isRight);
        }

        public override QuestionRenderAction CreateActiono(Question q, int errorCount, IPlayer player)
        {
            // The element name is the template name plus "Element", for example
            // "FindErrorTemplateElement".
            return new FindErrorRenderAction(q, errorCount, name + "Element",player);
        }
    }

    public class FindErrorRenderAction : QuestionRenderAction
    {
        public FindErrorRenderAction(Question question, int errorCount, string name, IPlayer player) : base(question, errorCount, name, player)
        {
        }

        /// <summary>
        /// The window opens only once, on the first tick. Later ticks report whatever status the
        /// enter or leave callbacks set, starting from Suspended.
        /// </summary>
        protected override BTNodeStatus OnExecute()
        {
            if (_tmpstatus == BTNodeStatus.Ready)
            {
                _tmpstatus = BTNodeStatus.Suspended;
                var template = _question.template as FindErrorTemplate;
                IActionObject ao = _player.GetLearningProxy().ActionObject;
                // The first callback sets Success and the second sets Fail, and each calls
                // OnLeaveQuestion first. The learning proxy decides which one runs.
                _player.GetLearningProxy().OnEnterQuestion(_question, () =>
                {
                    _player.GetLearningProxy().OnLeaveQuestion();
                    _tmpstatus = BTNodeStatus.Success;
                }, () =>
                {
                    _player.GetLearningProxy().OnLeaveQuestion();
                    _tmpstatus = BTNodeStatus.Fail;
                });
                var mortonInfo = (_question.template as FindErrorTemplate).mortonInfo;
                // The window is opened without awaiting it, so this first tick returns Suspended
                // straight away.
                VeryFacade.Instance.ShowWindowAsync("PopupFindError.FindError", new object[] {mortonInfo}, false);
            }
            return _tmpstatus;
        }
    }
}
