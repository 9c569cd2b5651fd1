/*
 * Mediator for a popup shown before entering an exam paper, styled as "continue" or "start"
 * according to the second register argument. OnCreate binds the window children once and wires the
 * buttons. OnRegister takes the paper data, fills two question-type lists from the paper's
 * progress, sets the title, rate label and button titles, and sizes the window. The continue and
 * start buttons both send the same enter-exam notification with the paper data and hide the
 * window; close only hides it. Each button press also records an analytics event that names the
 * button and the popup style.
 */
using FairyGUI;
using Scripts.Hotfix;
using Scripts.Application;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    [View("PopupContinueExam.Exam", 0)]
    public class PopupContinueExam : VeryMediator
    {
        override public string MediatorName { get { return "PopupContinueExam"; } }
        private PopupWindow Window { get { return ViewComponent as PopupWindow; } }


        GList mListContinue;
        GList mListStart;
        GTextField mTitle;
        GButton mBtnContinue;
        GButton mBtnStart;
        GComponent rightRate;

        ExamPaperData paperData;
        AppProxy mAppProxy;
        bool isContinue;

        Controller uiStyleController;
        public override void OnCreate()
        {
            this.mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            mListContinue = Window.contentPane.GetChild("list_question_continue").asList;
            mListStart = Window.contentPane.GetChild("list_question_start").asList;
            mTitle = Window.contentPane.GetChild("title").asTextField;
            rightRate = Window.contentPane.GetChild("right_rate").asCom;
            mBtnContinue = Window.contentPane.GetChild("btn_continue").asButton;
            mBtnStart = Window.contentPane.GetChild("btn_start").asButton;
            uiStyleController = Window.contentPane.GetController("style");

            mBtnStart.onClick.Add(this.OnStartClick);
            mBtnContinue.onClick.Add(this.OnStartClick);
            Window.contentPane.GetChild("close").onClick.Add(() =>
            {
                Window.Hide();
                TrackButton(true);
            });

        }
        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName,"OnRegister");
            base.OnRegister(args);
            // args[0] must be the paper data and args[1] a bool; these direct casts throw on any
            // other type.
            paperData = (ExamPaperData)args[0];
            isContinue = (bool)args[1];
            // Controller page 1 is the continue style and page 0 the start style.
            uiStyleController.SetSelectedIndex(isContinue ? 1 : 0);
            mListContinue.itemRenderer = OnRenderContinueQuestionItem;
            mListContinue.numItems = paperData.examPaperProgress.questions.Count;
            mListStart.itemRenderer = OnRenderStartQuestionItem;
            mListStart.numItems = paperData.examPaperProgress.questions.Count;
            mTitle.text = paperData.unitInfo.name;

            // Both labels show bestScore. Only the wording differs between assessment units and
            // other units.
            string rateText = IsAssessment(paperData) ? "正确率" : "历史最高正确率";
            rightRate.GetChild("title").asTextField.text = $"{rateText}：{paperData.examPaperAnswerList.bestScore}%";
            string mBtnContinueTitle = IsAssessment(paperData) ? "继续测评" : "继续答题";
            mBtnContinue.title = mBtnContinueTitle;

            // Both buttons get the same title, so the start button also shows the "continue"
            // wording.
            mBtnStart.title = mBtnContinueTitle;

            bool noneProgram = paperData.HasNoneProgram();
            // The rate is shown only when an earlier answer exists and the paper has no
            // programming questions. The window is 525 tall with it and 478 without it.
            rightRate.visible = paperData.examPaperAnswerList.hasAnswer && noneProgram;
            Window.height = rightRate.visible ? 525 : 478;
        }
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName,"OnRemove");
            base.OnRemove();
        }

        private bool IsAssessment(ExamPaperData paperData)
        {
            return paperData.unitInfo.unitType == UnitTypeDefine.Assessment;
        }

        private void OnRenderContinueQuestionItem(int index, GObject item)
        {
            ExamPaperProgress.QuestionData data = paperData.examPaperProgress.questions[index];
            GTextField title = item.asCom.GetChild("title").asTextField;
            GTextField num = item.asCom.GetChild("num").asTextField;
            GLoader progress = item.asCom.GetChild("progress").asLoader;
            // Fraction of this question type already answered. For example, 3 of 12 fills a
            // quarter of the bar.
            float progressNumber = (float)data.hasAnswerCount / (float)data.typeTotalCount;
            progress.fillAmount = progressNumber;
            num.text = $"[size=50]{data.hasAnswerCount}[/size]/[size=30]{data.typeTotalCount}[/size]";
            title.text = data.name;
        }

        private void OnRenderStartQuestionItem(int index, GObject item)
        {
            ExamPaperProgress.QuestionData data = paperData.examPaperProgress.questions[index];
            GTextField title = item.asCom.GetChild("title").asTextField;
            // The count text sits inside a nested component, so the child is looked up by path.
            var num = item.asCom.GetChildByPath("num.num").asTextField;
            num.text = data.typeTotalCount.ToString();
            title.text = data.name;
        }

        void OnStartClick()
        {
            Facade.SendNotification("CMD_ENTER_EXAM_MORTON", paperData);
            Window.Hide();
            TrackButton(false);
        }

        void TrackButton(bool close = false)
        {
            const string mMediatorStatusTextContinueExam = "继续答题弹窗";
            const string mMediatorStatusTextStartExam = "立即答题弹窗";
            const string mbuttonNameClose = "关闭按钮";
            const string mbuttonNameContinue = "继续答题";
            const string mbuttonNameStart = "开始答题";

            // A close press overrides the style; otherwise the button name follows isContinue.
            string buttonName = close ? mbuttonNameClose : isContinue ? mbuttonNameContinue : mbuttonNameStart;
            string mMediatorStatusText = isContinue ? mMediatorStatusTextContinueExam : mMediatorStatusTextStartExam;

            // Starts from the shared paper tracking fields, then sets the button and popup-style
            // keys.
            Dictionary<string, object> trackDic = mAppProxy.FillPaperCommonTrackInfo(paperData);
            trackDic["buttonName"] = buttonName;
            trackDic["statusText"] = mMediatorStatusText;

            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_unit_confirmAnswerPopup_click", trackDic);
        }
    }
}
