using System;
using System.IO;
using System.Threading;
using FairyGUI;
using LitJson;
using Scripts.Application.Models;
using Scripts.Hotfix;
using Server;
using VeryFS.Framework.Runtime.MVC;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace Hotfix.Tests
{
    /// <summary>
    /// The phone trial's QR popup (PopupScanToExp.FaceRollIn) and the work post that answers it
    /// (AppProxy.RequestExpWorkQRUrl, UploadWork), against the server stand-in.
    /// </summary>
    public class ScanToExpTests : IDisposable
    {
        private readonly string data = Path.Combine(Path.GetTempPath(), "hotfix-scantoexp-" + Guid.NewGuid().ToString("N"));
        private readonly StandInServer server;
        private readonly string gateway = GlobalSettings.HttpGatewayUrl;
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private readonly FrameContext frames = new FrameContext();
        private readonly AppProxy app;

        public ScanToExpTests()
        {
            Directory.CreateDirectory(Path.Combine(data, "dubbing-api", "v1", "user", "userScratch"));
            server = new StandInServer(data, AppRun.FreePort(), Path.Combine(data, "requests.log"));
            server.Start();
            Environment.SetEnvironmentVariable("HOTFIX_SERVER", server.Url);
            // As the host points the app's gateway at the server stand-in.
            GlobalSettings.HttpGatewayUrl = server.Url;
            SynchronizationContext.SetSynchronizationContext(frames);
            app = TestApp.Register();
            if (!VeryMediator.HasFactory("PopupScanToExp.FaceRollIn"))
            {
                HotViewName.RegisterMediators();
            }
        }

        public void Dispose()
        {
            (GRoot.inst.GetChild("MsgBoxStyle3.Common") as Window)?.HideImmediately();
            (GRoot.inst.GetChild("PopupScanToExp.FaceRollIn") as Window)?.HideImmediately();
            SynchronizationContext.SetSynchronizationContext(context);
            GlobalSettings.HttpGatewayUrl = gateway;
            Environment.SetEnvironmentVariable("HOTFIX_SERVER", null);
            server.Dispose();
            try
            {
                Directory.Delete(data, true);
            }
            catch (IOException)
            {
            }
        }

        private void FramesUntil(Func<bool> done)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(20);
            while (!done() && DateTime.UtcNow < end)
            {
                frames.Frame();
                // As AppModule's frame delivers the queued notifications.
                VeryFacade.Instance.Update();
            }
        }

        /// <summary>
        /// A work the server refuses closes the waiting QR popup, and the server's code and
        /// message are shown (in the button, as the popup's five texts bind to MsgBox's
        /// (view, prompt, ok, cancel, type) form).
        /// </summary>
        [Fact]
        public void AWorkTheServerRefusesClosesTheQrPopupWithTheServersCode()
        {
            File.WriteAllText(Path.Combine(data, "dubbing-api", "v1", "user", "userScratch", "add.json"),
                "{\"code\": 4003, \"message\": \"work refused\"}");
            VeryFacade.Instance.ShowWindowAsync("PopupScanToExp.FaceRollIn", new object[] { "42" });
            FramesUntil(() => (GRoot.inst.GetChild("PopupScanToExp.FaceRollIn") as Window)?.isShowing == true);

            var body = new JsonData();
            body["userId"] = 10001;
            body["workURL"] = "https://works.example/42.py";
            _ = app.RequestExpWorkQRUrl("42", body, false, false, true, "aidog");
            FramesUntil(() => GRoot.inst.GetChild("MsgBoxStyle3.Common") != null);

            var box = GRoot.inst.GetChild("MsgBoxStyle3.Common") as Window;
            Assert.NotNull(box);
            Assert.Equal("错误码:4003,work refused", box.contentPane.GetChild("okButton").text);
            FramesUntil(() => GRoot.inst.GetChild("PopupScanToExp.FaceRollIn") == null);
            Assert.Null(GRoot.inst.GetChild("PopupScanToExp.FaceRollIn"));
        }

        /// <summary>
        /// The server's url comes with its ampersands escaped as text ("\u0026"): they are
        /// turned back before the trial's settings are added, and the popup shows the QR code of
        /// that url.
        /// </summary>
        [Fact]
        public void TheServersEscapedAmpersandsAreTurnedBackInTheUrlTheQrCodeHolds()
        {
            File.WriteAllText(Path.Combine(data, "dubbing-api", "v1", "user", "userScratch", "add.json"),
                "{\"code\": 0, \"data\": {\"workId\": 9, \"miniProgramUrl\": \"https://m.example/try?a=1\\\\u0026b=2\"}}");
            VeryFacade.Instance.ShowWindowAsync("PopupScanToExp.FaceRollIn", new object[] { "43" });
            FramesUntil(() => (GRoot.inst.GetChild("PopupScanToExp.FaceRollIn") as Window)?.isShowing == true);
            GComponent popup = (GRoot.inst.GetChild("PopupScanToExp.FaceRollIn") as Window).contentPane;
            var code = popup.GetChild("code") as GLoader;

            var body = new JsonData();
            body["userId"] = 10001;
            body["workURL"] = "https://works.example/43.py";
            _ = app.RequestExpWorkQRUrl("43", body, false, true, false, "aidog");
            FramesUntil(() => code.texture != null);

            Assert.Equal("success", popup.GetController("state").selectedPage);
            var texture = (UnityEngine.Texture2D)code.texture.nativeTexture;
            UnityEngine.Color32[] pixels = texture.GetPixels32();
            // Texture rows run bottom-up; the reader takes them top-down.
            var gray = new byte[pixels.Length];
            for (int y = 0; y < texture.height; y++)
            {
                for (int x = 0; x < texture.width; x++)
                {
                    gray[y * texture.width + x] = pixels[(texture.height - 1 - y) * texture.width + x].r;
                }
            }
            var source = new RGBLuminanceSource(gray, texture.width, texture.height, RGBLuminanceSource.BitmapFormat.Gray8);
            Result read = new QRCodeReader().decode(new BinaryBitmap(new HybridBinarizer(source)));
            Assert.Equal("https://m.example/try?a=1&b=2&workURL=https://works.example/43.py&needMic=False&needCamera=True&needFaceInput=False&boardName=aidog",
                read.Text);
        }
    }
}
