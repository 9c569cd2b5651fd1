using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// The avatar's photo shoot from the start: the photo is uploaded and set as the user's head
    /// picture (tests/data/avatarphoto).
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
    }
}
