using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>The QR scan of the profile tab: the camera's picture is read with ZXing and its code routed.</summary>
    public class QrScanJobTests
    {
        private const string ScanButton = "click HomepageView.Universal/root/contentList/n3/btnScanQR/icon";

        [Fact]
        public void ABlankPictureKeepsScanningAndAPictureOfARunToHardwareCodeIsRouted()
        {
            using (var app = new AppRun("qr"))
            {
                // No picture: the camera sees black, nothing is read, the scan screen stays.
                app.Start();
                app.SignIn();
                app.Do("click HomepageView.Universal/root/tabCom/tabList/#3");
                app.Do(ScanButton);
                app.WaitFor("  ScanQRCodeView.Universal [");
                Thread.Sleep(5000);
                string still = app.Tree();
                Assert.Contains("  ScanQRCodeView.Universal [", still);
                Assert.DoesNotContain("[QR]", app.Output);
                Assert.DoesNotContain(app.Requests, r => r.Contains("/works/w7.json"));
                app.Quit();

                Environment.SetEnvironmentVariable("HOTFIX_CAMERA_PICTURE", Path.Combine(app.Data, "run-to-hardware.png"));
                try
                {
                    app.Start();
                    app.WaitFor("  HomepageView.Universal [", 60);
                    app.Do("click HomepageView.Universal/root/tabCom/tabList/#3");
                    app.Do(ScanButton);

                    // The code names the work to run on the hardware: it is fetched and its screen opened.
                    app.WaitForRequest("GET cdn.example /works/w7.json");
                    string tree = app.WaitFor("  MobileConnectHardwareView.Hardware [");
                    Assert.DoesNotContain("ScanQRCodeView.Universal", tree);
                    Assert.Contains("[QR] Parsed Hardware QR: userId=10001, workId=w7, codeUrl=https://cdn.example/works/w7.json", app.Output);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("HOTFIX_CAMERA_PICTURE", null);
                }
            }
        }

        /// <summary>
        /// A WeChat sign-in whose account has no phone number: the WeChat page sends its code, the
        /// app is told to bind a phone and shows the bind QR code of the answer, then asks whether
        /// it was scanned.
        /// </summary>
        [Fact]
        public void AWeChatSignInWithNoPhoneShowsTheBindQrCode()
        {
            string page = CppHardwareIdeJobTests.NewPageSide();
            CppHardwareIdeJobTests.Page(page, 1,
                "{\"page\": \"wechatv2/index.html\", \"call\": \"window.NotifyCode\", \"args\": [\"wxcode-1\"]}");
            Environment.SetEnvironmentVariable("HOTFIX_BROWSER_PAGE", page);
            try
            {
                using (var app = new AppRun("wechatbind"))
                {
                    app.Start();
                    app.WaitFor("PopupProtocol.Common [PopupWindow]");
                    app.Do("click PopupProtocol.Common/PopupProtocol/agreeButton");
                    app.Do("click Login.Universal/loginInput/checkAgree");
                    app.Do("click Login.Universal/loginInput/btnWechat");

                    Assert.Contains("\"code\":\"wxcode-1\"", app.WaitForRequest("/login/v1/account/oauth/wechat"));
                    string popup = app.WaitFor("  PopupQRCode.Universal [PopupWindow]");
                    Assert.Contains("prompt [GTextField] \"BindPhone\"", popup);
                    Assert.DoesNotContain("HomepageView.Universal", popup);
                    Assert.Contains("qrUrl = https://open.wechat.example/bind?ticket=t-42", app.Output);
                    app.WaitForRequest("/api/v1/user/bind/wx?eventbus_id=bind-42");

                    // The code is asked again while it is not scanned, not once only.
                    DateTime end = DateTime.UtcNow.AddSeconds(10);
                    while (app.Requests.Count(r => r.Contains("/api/v1/user/bind/wx?")) < 3 && DateTime.UtcNow < end)
                    {
                        Thread.Sleep(200);
                    }
                    Assert.True(app.Requests.Count(r => r.Contains("/api/v1/user/bind/wx?")) >= 3);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOTFIX_BROWSER_PAGE", null);
                CppHardwareIdeJobTests.Remove(page);
            }
        }
    }
}
