using System;
using System.IO;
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
    }
}
