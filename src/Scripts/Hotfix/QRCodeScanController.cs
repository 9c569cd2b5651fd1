/*
 * Decodes QR codes from WebCamTexture frames with ZXing, running a full decode at most once per
 * configured interval. Callers poll TryDecode repeatedly, and each allowed call copies the current
 * frame into a reused pixel buffer for the reader. After Dispose every TryDecode returns false.
 */
using UnityEngine;
using ZXing;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 二维码扫描控制器，使用Unity WebCamTexture和ZXing
    /// </summary>
    public class QRCodeScanController
    {
        private readonly float scanIntervalSeconds;
        private BarcodeReader barcodeReader;
        private float lastScanTime;
        private Color32[] cameraBuffer;

        public QRCodeScanController(float scanIntervalSeconds)
        {
            this.scanIntervalSeconds = scanIntervalSeconds;
            // Only QR codes are searched, with rotation, inverted-colour and harder search
            // enabled, which trades decode time for finding rotated or light-on-dark codes.
            barcodeReader = new BarcodeReader
            {
                AutoRotate = true,
                TryInverted = true,
                Options = new ZXing.Common.DecodingOptions { PossibleFormats = new[] { BarcodeFormat.QR_CODE }, TryHarder = true }
            };
        }

        public bool TryDecode(WebCamTexture webCamTexture, out string text)
        {
            text = null;
            if (webCamTexture == null || barcodeReader == null)
            {
                return false;
            }

            if (Time.time - lastScanTime < scanIntervalSeconds)
            {
                return false;
            }

            // The timestamp is taken before decoding, so a failed or throwing attempt still uses
            // up the interval. With 0.5 s, calls at 1.0, 1.3 and 1.5 decode only at 1.0 and 1.5.
            // Because lastScanTime starts at 0, calls are skipped until Time.time first reaches
            // the interval.
            lastScanTime = Time.time;

            try
            {
                var width = webCamTexture.width;
                var height = webCamTexture.height;
                if (width <= 0 || height <= 0)
                    return false;

                EnsureBuffer(width * height);
                webCamTexture.GetPixels32(cameraBuffer);
                var result = barcodeReader.Decode(cameraBuffer, width, height);
                if (result != null && !string.IsNullOrEmpty(result.Text))
                {
                    text = result.Text;
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("二维码扫描异常: " + ex.Message);
            }

            return false;
        }

        private void EnsureBuffer(int length)
        {
            // The buffer is reallocated only when the pixel count changes; for example 640x480
            // needs 307200 entries.
            if (cameraBuffer == null || cameraBuffer.Length != length)
            {
                cameraBuffer = new Color32[length];
            }
        }

        public void Dispose()
        {
            barcodeReader = null;
            cameraBuffer = null;
        }
    }
}
