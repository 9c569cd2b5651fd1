using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// Face roll-in from the start: the AI dog's C++ chapter asks for the pupil's face, and the
    /// server has none (tests/data/faceinput). The camera sees a picture with no face in it, which
    /// is uploaded and which the server's face capture refuses. The same IDE's page asks for the
    /// phone trial, whose QR popup waits for the code's conversion.
    /// </summary>
    public class FaceRollInJobTests
    {
        private const string Popup = "PopupFaceRollIn.FaceRollIn/PopupFaceRollIn";

        [Fact]
        public void ARunAsksForTheFaceFirstAndAPictureWithNoFaceIsUploadedAndRefused()
        {
            string page = CppHardwareIdeJobTests.NewPageSide();
            Environment.SetEnvironmentVariable("HOTFIX_CAMERA_PICTURE",
                Path.Combine(AppRun.Root, "tests", "data", "qr", "run-to-hardware.png"));
            try
            {
                using (var app = new AppRun("hardware"))
                {
                    CppHardwareIdeJobTests.OpenChapter(app, page, "faceinput", "aidog", "", "hubIcon [GButton]\n", "DraviLixBleHub");
                    app.WaitForRequest("/dubbing-api/v1/user/user/isBindingAvatar?userId=10001");
                    app.WaitForOutput("[Board aidog] connected", 30);

                    // With no face on record, a run asks for it first and does not go ahead.
                    CppHardwareIdeJobTests.Page(page, 3, "{\"page\":\"ide.html\",\"call\":\"window.RunCodeClick\",\"args\":[]}");
                    app.WaitFor("prompt [GTextField] \"需要先进行人脸录入，智能硬件才能\\n识别到你哦~\"");
                    app.Do("click MsgBoxStyle6.Common/MsgBox/okButton");
                    app.WaitFor("  PopupFaceRollIn.FaceRollIn [");

                    // Starting asks for the agreement; once agreed the camera starts.
                    app.Do("click " + Popup + "/tip/btnStart");
                    app.WaitFor("《人脸信息授权处理协议》");
                    app.Do("click MsgBoxStyle6.Common/MsgBox/okButton");
                    app.WaitForOutput("摄像头启动成功", 30);
                    Assert.Contains("      tip [GComponent] hidden", app.Tree());

                    app.Do("click " + Popup + "/rollin/btnShot");
                    app.Do("click " + Popup + "/rollin/btnConfirm");
                    app.WaitForRequest("PUT uploads.example /face/10001.jpg");
                    app.WaitForOutput("人脸图片非法", 30);

                    // The capture is asked once more before the refusal is taken.
                    Assert.Equal(2, app.Requests.Count(r => r.Contains(" /api/scratch/user/ai_face/capture ")));
                    Assert.Contains("  PopupFaceRollIn.FaceRollIn [", app.Tree());
                    Assert.DoesNotContain("[Board aidog] real time", app.Output);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOTFIX_CAMERA_PICTURE", null);
                CppHardwareIdeJobTests.Remove(page);
            }
        }
            [Fact]
        public void APhoneTrialWaitsOnItsQrPopupAndAConversionErrorShowsTheConvertersMessage()
        {
            string page = CppHardwareIdeJobTests.NewPageSide();
            try
            {
                using (var app = new AppRun("hardware"))
                {
                    CppHardwareIdeJobTests.OpenChapter(app, page, "faceinput", "aidog", "bark();", "hubIcon [GButton]\n", "DraviLixBleHub");
                    app.WaitForOutput("[Board aidog] connected", 30);

                    // The page's phone-trial button: the QR popup waits while the board is let go.
                    CppHardwareIdeJobTests.Page(page, 3, "{\"page\":\"ide.html\",\"answers\":{\"CppToPython\":\"ok\"}}");
                    CppHardwareIdeJobTests.Page(page, 4, "{\"page\":\"ide.html\",\"call\":\"window.MobileScan\",\"args\":[]}");
                    app.WaitFor("  PopupScanToExp.FaceRollIn [");
                    app.WaitForOutput("[Board aidog] closed", 30);
                    app.WaitForRequest("/api/scratch/hardware/code/sensitive {\"code\":\"YmFyaygpOw==\"}");

                    // The page cannot convert the code: its message is shown and the popup closes (the
                    // five texts bind to UIUtil.MsgBox's (view, prompt, ok, cancel, type) form).
                    app.WaitForOutput("CppToPython:YmFyaygpOw==", 30);
                    Thread.Sleep(500);
                    CppHardwareIdeJobTests.Page(page, 5, "{\"page\":\"ide.html\",\"call\":\"window.SetConvertError\",\"args\":[\"bGluZSAxOiB1bmtub3duIGJhcmsoKQ==\"]}");
                    string tree = app.WaitFor("okButton [GButton] \"1\\nline 1: unknown bark()\"");
                    Assert.Contains("MsgBoxStyle3.Common [MsgBoxWindow]", tree);
                    Assert.Contains("prompt [GTextField] \"报错信息\"", tree);
                    Assert.DoesNotContain("PopupScanToExp.FaceRollIn", tree);
                }
            }
            finally
            {
                CppHardwareIdeJobTests.Remove(page);
            }
        }

        /// <summary>
        /// The phone trial whose code converts: the converted work is uploaded, posted to the
        /// server as a trial work, and the QR popup shows the code of the answer's url.
        /// </summary>
        [Fact]
        public void APhoneTrialUploadsTheWorkAndShowsTheQrOfTheServersUrl()
        {
            string page = CppHardwareIdeJobTests.NewPageSide();
            try
            {
                using (var app = new AppRun("hardware"))
                {
                    CppHardwareIdeJobTests.OpenChapter(app, page, "faceinput", "aidog", "bark();", "hubIcon [GButton]\n", "DraviLixBleHub");
                    app.WaitForOutput("[Board aidog] connected", 30);

                    CppHardwareIdeJobTests.Page(page, 3, "{\"page\":\"ide.html\",\"answers\":{\"CppToPython\":\"ok\"}}");
                    CppHardwareIdeJobTests.Page(page, 4, "{\"page\":\"ide.html\",\"call\":\"window.MobileScan\",\"args\":[]}");
                    app.WaitFor("  PopupScanToExp.FaceRollIn [");
                    app.WaitForOutput("CppToPython:YmFyaygpOw==", 30);
                    Thread.Sleep(500);
                    // The page's Python for bark(); ("bark()\n").
                    CppHardwareIdeJobTests.Page(page, 5, "{\"page\":\"ide.html\",\"call\":\"window.SetConvertResult\",\"args\":[\"YmFyaygpCg==\"]}");

                    string upload = app.WaitForRequest(".py?sign=");
                    Assert.Contains("bark()", upload);
                    string work = app.WaitForRequest("/dubbing-api/v1/user/userScratch/add ");
                    Assert.StartsWith("POST ", work);
                    Assert.Contains("/dubbing-api/v1/user/userScratch/add {\"userId\":10001,\"workURL\":\"https://sb2-tx.ossfiles.example//", work);
                    Assert.Contains("\"controlPanelName\":\"aidog\"", work);
                    app.WaitForOutput("PopupScanToExpMediator FillQrCode url:https://m.example/dog/try?workId=7001&workURL=https://sb2-tx.ossfiles.example//", 30);
                    Assert.Contains(".py&needMic=False&needCamera=False&needFaceInput=True&boardName=aidog", app.Output);
                    string tree = app.Tree();
                    Assert.DoesNotContain("PopupScanToExpMediator.FillQrCode", app.Output);
                    Assert.Contains("  PopupScanToExp.FaceRollIn [PopupWindow]\n    PopupScanToExp [GComponent]\n      btnClose [GButton]\n      code [CustomGLoader]", tree);
                    Assert.DoesNotContain("MsgBoxStyle3.Common", tree);
                }
            }
            finally
            {
                CppHardwareIdeJobTests.Remove(page);
            }
        }
}
}
