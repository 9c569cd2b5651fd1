using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// Photos from the start: the avatar's photo shoot sets the user's head picture
    /// (tests/data/avatarphoto), and a course's take-photo question submits a picture the file
    /// picker gives (tests/data/takephoto).
    /// </summary>
    public class PhotoJobTests
    {
        [Fact]
        public void TheAvatarsPhotoIsUploadedAndSetAsTheHeadPicture()
        {
            const string Custom = "PlayerCustomUI.3DPlayer";
            using (var app = new AppRun("avatarphoto"))
            {
                app.Start();
                app.SignIn();
                app.Do("click HomepageView.Universal/root/tabCom/tabList/#3");
                app.Do("click HomepageView.Universal/root/contentList/n3/Func2");
                app.WaitFor("  " + Custom + " [", 60);

                // The photo page: a shot of the avatar opens the photo, which is set as the head.
                app.Do("click " + Custom + "/list_page/#1");
                app.Do("click " + Custom + "/loader_photo");
                app.WaitFor("PopupPhoto.3DPlayer [");
                app.Do("click PopupPhoto.3DPlayer/PopupPhoto/btn_set_avatar");
                app.WaitFor("head_text [GTextField] \"全身像\"");
                app.Do("click PopupPhotoAvatar.3DPlayer/PopupPhotoAvatar/btn_set_avatar");

                app.WaitForRequest("PUT works.oss.example /avatar/10001/ <");
                app.WaitForRequest("PUT api.eduapp.example /api/users/10001 {\"childAvatar\":\"https://works.example/avatar/10001/\"}");
            }
        }

        [Fact]
        public void ATakePhotoQuestionSubmitsThePictureChosenAsItsAnswer()
        {
            const string Popup = "PopupTakePhoto.Morton/PopupTakePhoto";
            Environment.SetEnvironmentVariable("HOTFIX_OPEN_FILE",
                Path.Combine(CppHardwareIdeJobTests.Root, "tests", "data", "qr", "run-to-hardware.png"));
            try
            {
                using (var app = new AppRun("player-questions"))
                {
                    CppHardwareIdeJobTests.CopyInto(Path.Combine(CppHardwareIdeJobTests.Root, "tests", "data", "takephoto"), app.Data);
                    app.Start();
                    app.SignIn();
                    app.Do("click HomepageView.Universal/root/contentList/n0/recommend/btnStart");
                    app.WaitFor("  PopupTakePhoto.Morton [", 90);

                    app.Do("click " + Popup + "/btnBrowse");
                    // The picker answers with the file on a later frame.
                    Thread.Sleep(2000);
                    app.Do("click " + Popup + "/btnSubmit");

                    string put = app.WaitForRequest("PUT sb2-your_app_id.cos.ap-beijing.myqcloud.com //");
                    string name = put.Split(' ')[2].Split('?')[0].TrimStart('/');
                    Assert.EndsWith(".png", name);
                    app.WaitForRequest("/learning-business-gateway/homework/v1/paper/answer?userId=10001&subjectId=17&classId=0&templateId=301&homeworkId=0&unitId=501&nodeId=2&sceneId=11&calculusKey=cp-hello https://sb2-tx.ossfiles.example//" + name);
                    app.WaitForRequest("{\"eventType\":\"end\",\"sourceId\":1101,\"sourceType\":\"question\"");
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOTFIX_OPEN_FILE", null);
            }
        }
    }
}
