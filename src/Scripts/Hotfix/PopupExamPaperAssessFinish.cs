/*
 * Mediator for the end-of-assessment popup. Cancel hides the window with result 0 and the analysis
 * button hides it with result 1, for whoever reads Window.result. On register it builds a report
 * link from the user id and the paper's subject and unit, picks the host and path from testing
 * mode and exam sequence, and shows the link as a QR code texture with size argument 160.
 */
using FairyGUI;
using UnityEngine;
using Scripts.Hotfix;
using Scripts.Application;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupExamPaperAssessFinish.Exam", 0)]
    public class PopupExamPaperAssessFinish : VeryMediator
    {
        override public string MediatorName { get => "PopupExamPaperAssessFinish"; }
        private PopupWindow Window => ViewComponent as PopupWindow;

        GLoader mCodeLoader;
        GButton mCancelButton;
        GButton mAnalysisButton;

        ExamPaperData paperData;
        AppProxy mAppProxy;

        public override void OnCreate()
        {
            mCodeLoader = Window.contentPane.GetChild("code").asLoader;
            mCancelButton = Window.contentPane.GetChild("cancelBtn").asButton;
            mAnalysisButton = Window.contentPane.GetChild("analysisBtn").asButton;

            mCancelButton.onClick.Set(() => {
                Window.result = 0;
                Window.Hide();
            });
            mAnalysisButton.onClick.Set(() => {
                Window.result = 1;
                Window.Hide();
            });
        }


        public override void OnRegister(object[] args)
        {
            mAppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            paperData = args[0] as ExamPaperData;
            // Only examSequence 2 keeps sequence 2. Any other value is treated as 1, which selects
            // the first test path.
            int sequence = paperData.unitInfo.examSequence == 2 ? 2 : 1;
            string api = WebAPI.IsTesting ? ".testing" : "";
            string test = sequence == 2 ? "second_test" : "test";
            string analysisurl = $"https://record{api}.learning-report.example/learning_report/bsd/{test}?sequence={sequence}&userId={mAppProxy.UserId}&subjectId={paperData.unitInfo.subjectId}&classId=0&unitId={paperData.unitInfo.unitId}&templateId=0";
            var texture = QRCodeTool.QRCode.Encode(analysisurl, 160);
            mCodeLoader.texture = new NTexture(texture);
        }
    }
}
