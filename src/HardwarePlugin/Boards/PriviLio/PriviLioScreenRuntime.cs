/*
 * Drives a board screen: a RawImage found under the given root, with a Text child created over it,
 * in a logical 320x240 coordinate space. Each content call sets a mode string and replaces what
 * the display shows: cleared, solid colour, a static texture, a decoded GIF stream or preset
 * frames with per-frame delays. GIF and preset playback only advance when the owner calls
 * UpdateFrame, which compares realtimeSinceStartup with the current frame delay. In until-done
 * mode, playback stops on the last frame and sets IsGifCompleted. StopGif runs before each content
 * change and releases the decoder and the frame texture it created. Text from the ShowText methods
 * stays over later colours, images and animations; only Clear empties it.
 */
using System;
using System.Collections.Generic;
using GifDecoder;
using UnityEngine;
using UnityEngine.UI;

namespace HardwarePlugin.Boards.PriviLio
{
    public sealed class PriviLioScreenRuntime : IDisposable
    {
        private const string DisplayNodeName = "Display";
        private const string TextLayerNodeName = "TextLayer";
        private const string FontResourcePath = "Fonts/SourceHanSansCN-Medium";
        private const int LogicalWidth = 320;
        private const int LogicalHeight = 240;
        /// <summary>
        /// Font sizes in logical pixels, indexed by the font size level 0 to 2 and scaled by the
        /// display height.
        /// </summary>
        private static readonly int[] FontSizePresets = { 30, 42, 58 };

        private readonly Transform _screenRoot;
        private readonly RawImage _display;
        private Text _text;

        private GifStream _gifStream;
        private Texture2D _gifFrameTexture;
        /// <summary>
        /// The frame delay, the last frame time and the until-done and completed flags are shared
        /// by the GIF path and the preset path.
        /// </summary>
        private float _gifFrameDelaySeconds;
        private float _lastGifFrameTime;
        private bool _gifUntilDone;
        private bool _gifCompleted;

        private int _lastColor;
        private Texture2D[] _presetFrames;
        private float[] _presetDelays;
        private int _presetFrameIndex;
        /// <summary>
        /// Level 1 selects 42 logical pixels by default.
        /// </summary>
        private int _fontSizeLevel = 1;
        private string _lastText = string.Empty;
        /// <summary>
        /// Stays "unbound" when no display was found, because every content method then returns
        /// early.
        /// </summary>
        private string _mode = "unbound";
        private string _lastImageKey = string.Empty;

        public PriviLioScreenRuntime(Transform screenRoot)
        {
            _screenRoot = screenRoot;
            _display = FindDisplay(screenRoot);
            // When no RawImage is found, every content method does nothing. SetFontSize still
            // stores the level, but no text exists to apply it to.
            IsReady = _display != null;
            if (IsReady)
            {
                EnsureTextLayer();
                Clear();
            }
            else
            {
                Debug.LogWarning("[PriviLioScreenRuntime] Display RawImage not found under Screen. Please use PriviLioBoard prefab or add Screen/ScreenCanvas/Display.");
            }
        }

        public bool IsReady { get; }
        public bool IsGifCompleted => _gifCompleted;

        public void Clear()
        {
            // Resets the colour, the image key, any playback and the text, and then shows plain
            // black.
            if (!IsReady) return;
            _mode = "clear";
            _lastColor = 0;
            _lastImageKey = string.Empty;
            StopGif();
            ClearText();
            _display.texture = null;
            _display.color = Color.black;
        }

        public void ShowTextWithPosition(string text, int position)
        {
            if (!IsReady || _text == null) return;
            _mode = "text";
            _lastText = text ?? string.Empty;
            // Stretching the text rect over the whole display undoes any placement made by
            // ShowTextWithCoordinate; the position code then chooses the alignment.
            RectTransform rt = _text.rectTransform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            _text.alignment = PositionToAnchor(position);
            ApplyFontSize();
            _text.text = _lastText;
        }

        public void ShowTextWithCoordinate(string text, int x, int y)
        {
            if (!IsReady || _text == null) return;
            _mode = "text";
            _lastText = text ?? string.Empty;
            // Maps logical coordinates to display pixels from the top-left. For a 640x480 display,
            // x=160 and y=60 give px 320 and py 120, so anchoredPosition is (320, -120). The rect
            // keeps the full display size, so text may run past the right and bottom edges.
            Rect rect = _display.rectTransform.rect;
            float width = rect.width;
            float height = rect.height;
            RectTransform rt = _text.rectTransform;
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.sizeDelta = new Vector2(width, height);
            // The float casts avoid integer division; without them, any x below 320 would map to
            // 0.
            float px = x / (float)LogicalWidth * width;
            float py = y / (float)LogicalHeight * height;
            rt.anchoredPosition = new Vector2(px, -py);
            _text.alignment = TextAnchor.UpperLeft;
            ApplyFontSize();
            _text.text = _lastText;
        }

        public void SetFontSize(int level)
        {
            // Out-of-range levels are clamped, so level 5 uses 58 and level -1 uses 30. The level
            // is applied at once and kept for later text.
            _fontSizeLevel = Mathf.Clamp(level, 0, FontSizePresets.Length - 1);
            ApplyFontSize();
        }

        public void SetColor(int rgb)
        {
            if (!IsReady) return;
            _mode = "color";
            // Only the low 24 bits are kept, so 0x12FF8800 is stored as 0xFF8800 and the colour is
            // always opaque.
            _lastColor = rgb & 0xffffff;
            _lastImageKey = string.Empty;
            StopGif();
            // The texture is removed so the colour fills the display as a solid fill.
            _display.texture = null;
            _display.color = FromRgb(_lastColor);
        }

        public bool SetBackgroundImage(Texture texture, string imageKey)
        {
            // The caller keeps ownership of the texture; StopGif destroys only the GIF frame
            // texture it created.
            if (!IsReady || texture == null) return false;
            _mode = "image";
            _lastImageKey = imageKey ?? string.Empty;
            StopGif();
            _display.texture = texture;
            // A white tint shows the texture without a colour cast from a previous SetColor.
            _display.color = Color.white;
            return true;
        }

        public bool SetGif(byte[] gifBytes, string gifKey, bool untilDone)
        {
            if (!IsReady || gifBytes == null || gifBytes.Length == 0) return false;
            // Playback is stopped before parsing, so a failed load leaves no animation running.
            StopGif();
            try
            {
                _gifStream = new GifStream(gifBytes);
                _gifStream.ReadHeader();
                // A single texture sized from the GIF header is reused for every decoded frame.
                _gifFrameTexture = new Texture2D(_gifStream.Header.width, _gifStream.Header.height, TextureFormat.ARGB32, false);
                _gifUntilDone = untilDone;
                _gifCompleted = false;
                _gifFrameDelaySeconds = 0f;
                _lastGifFrameTime = 0f;
                _mode = untilDone ? "gif_until_done" : "gif";
                _lastImageKey = gifKey ?? string.Empty;
                _display.color = Color.white;
                // The first frame is forced so it shows at once, ignoring the zero delay set just
                // above.
                UpdateGifFrame(true);
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[PriviLioScreenRuntime] SetGif failed: " + gifKey + ", error=" + ex.Message);
                StopGif();
                return false;
            }
        }

        public bool PlayPresetFrames(Texture2D[] frames, float[] delays, bool untilDone)
        {
            // Delays are matched one to one with frames and are read as seconds against
            // realtimeSinceStartup. The frame textures stay owned by the caller; StopGif only
            // drops the references.
            if (!IsReady || frames == null || frames.Length == 0 || delays == null || delays.Length != frames.Length) return false;
            StopGif();
            _presetFrames = frames;
            _presetDelays = delays;
            _presetFrameIndex = 0;
            _gifUntilDone = untilDone;
            _gifCompleted = false;
            _gifFrameDelaySeconds = delays[0];
            // Timing starts now, so frame 0 stays on screen for delays[0] seconds.
            _lastGifFrameTime = Time.realtimeSinceStartup;
            _mode = untilDone ? "preset_until_done" : "preset";
            _display.color = Color.white;
            _display.texture = frames[0];
            return true;
        }

        public void UpdateFrame()
        {
            // Preset frames take precedence, but SetGif and PlayPresetFrames both call StopGif
            // first, so only one kind of playback is active at a time.
            if (_presetFrames != null)
            {
                if (_gifCompleted) return;
                UpdatePresetFrame();
                return;
            }
            if (_gifStream == null || _gifCompleted) return;
            UpdateGifFrame(false);
        }

        private void UpdatePresetFrame()
        {
            // Advances at most one frame per call. For delays {0.1, 0.2} in until-done mode: frame
            // 1 appears after 0.1s, and 0.2s later the index reaches 2. It then returns to 1 and
            // completion is set, so frame 1 stays shown. In loop mode the index wraps to 0 with
            // delay 0.1. The time is reset to now rather than advanced by the delay, so a late
            // call never makes frames catch up.
            if (Time.realtimeSinceStartup - _lastGifFrameTime < _gifFrameDelaySeconds) return;
            _lastGifFrameTime = Time.realtimeSinceStartup;
            _presetFrameIndex++;
            if (_presetFrameIndex >= _presetFrames.Length)
            {
                if (_gifUntilDone)
                {
                    _presetFrameIndex = _presetFrames.Length - 1;
                    _gifCompleted = true;
                    return;
                }
                _presetFrameIndex = 0;
            }
            _gifFrameDelaySeconds = _presetDelays[_presetFrameIndex];
            _display.texture = _presetFrames[_presetFrameIndex];
        }

        public Dictionary<string, object> Snapshot()
        {
            return new Dictionary<string, object>
            {
                { "hasScreenRoot", _screenRoot != null },
                { "hasDisplay", _display != null },
                { "isReady", IsReady },
                { "mode", _mode },
                { "lastColor", _lastColor },
                { "lastImageKey", _lastImageKey },
                { "gifCompleted", _gifCompleted },
                { "lastText", _lastText },
                { "fontSizeLevel", _fontSizeLevel }
            };
        }

        /// <summary>
        /// Destroys only the text object this class created; the display and its GameObject are
        /// left in place.
        /// </summary>
        public void Dispose()
        {
            if (_display != null)
            {
                _display.texture = null;
            }
            StopGif();
            if (_text != null)
            {
                UnityEngine.Object.Destroy(_text.gameObject);
                _text = null;
            }
        }

        /// <summary>
        /// Each call shows at most one image, skipping comments and other tokens until it reaches
        /// one. When the data ends, until-done playback is marked complete. Otherwise the stream is
        /// restarted and its first image is forced.
        /// </summary>
        private void UpdateGifFrame(bool force)
        {
            if (_gifStream == null || _gifFrameTexture == null) return;
            // A forced call ignores the delay; a normal call waits until the previous frame's
            // delay has passed.
            if (!force && Time.realtimeSinceStartup - _lastGifFrameTime < _gifFrameDelaySeconds) return;
            _lastGifFrameTime = Time.realtimeSinceStartup;

            while (_gifStream.HasMoreData)
            {
                switch (_gifStream.CurrentToken)
                {
                    case GifStream.Token.Image:
                    {
                        GifImage image = _gifStream.ReadImage();
                        _gifFrameDelaySeconds = image.SafeDelaySeconds;
                        _gifFrameTexture.SetPixels32(image.colors);
                        // Apply uploads the new pixels so the display shows this frame.
                        _gifFrameTexture.Apply();
                        _display.texture = _gifFrameTexture;
                        return;
                    }
                    case GifStream.Token.Comment:
                        _gifStream.ReadComment();
                        break;
                    default:
                        _gifStream.SkipToken();
                        break;
                }
            }

            // A forced call that reaches the end also completes. For a GIF with no image blocks,
            // the first forced call from SetGif stops here, and the loop path below recurses only
            // once.
            if (_gifUntilDone || force)
            {
                _gifCompleted = true;
                return;
            }
            _gifStream.Reset(false, true);
            UpdateGifFrame(true);
        }

        private void StopGif()
        {
            // Resets state for both the GIF path and the preset path; _display.texture is left for
            // the next content call to replace.
            _gifStream?.Dispose();
            _gifStream = null;
            if (_gifFrameTexture != null)
            {
                UnityEngine.Object.Destroy(_gifFrameTexture);
                _gifFrameTexture = null;
            }
            _presetFrames = null;
            _presetDelays = null;
            _presetFrameIndex = 0;
            _gifFrameDelaySeconds = 0f;
            _lastGifFrameTime = 0f;
            _gifUntilDone = false;
            _gifCompleted = false;
        }

        /// <summary>
        /// Creates the text once as a stretched child of the display, on the display's layer. A
        /// missing font only logs a warning, and the text is still created with a null font.
        /// </summary>
        private void EnsureTextLayer()
        {
            if (_text != null || _display == null) return;
            Font font = Resources.Load<Font>(FontResourcePath);
            if (font == null)
            {
                Debug.LogWarning("[PriviLioScreenRuntime] Font not found: " + FontResourcePath);
            }
            GameObject go = new GameObject(TextLayerNodeName, typeof(RectTransform));
            go.layer = _display.gameObject.layer;
            go.transform.SetParent(_display.transform, false);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            _text = go.AddComponent<Text>();
            _text.font = font;
            _text.color = Color.white;
            _text.alignment = TextAnchor.MiddleCenter;
            // Long lines wrap at the display width, while extra lines are allowed to spill below
            // it.
            _text.horizontalOverflow = HorizontalWrapMode.Wrap;
            _text.verticalOverflow = VerticalWrapMode.Overflow;
            // Turning off raycasts keeps the overlay from intercepting UI pointer events.
            _text.raycastTarget = false;
            _text.text = string.Empty;
            ApplyFontSize();
        }

        private void ClearText()
        {
            if (_text != null) _text.text = string.Empty;
            _lastText = string.Empty;
        }

        private void ApplyFontSize()
        {
            if (_text == null) return;
            // The level is clamped again here, so the stored level can never index out of range.
            // For example, a 480-pixel-high display gives scale 2, so level 1 becomes 84.
            int logicalSize = FontSizePresets[Mathf.Clamp(_fontSizeLevel, 0, FontSizePresets.Length - 1)];
            float scale = ScreenScale();
            _text.fontSize = Mathf.Max(1, Mathf.RoundToInt(logicalSize * scale));
        }

        private float ScreenScale()
        {
            if (_display == null) return 1f;
            float displayH = _display.rectTransform.rect.height;
            // Before layout, or with a zero-height rect, the scale falls back to 1 so the logical
            // size is used as is.
            return displayH > 0f ? displayH / LogicalHeight : 1f;
        }

        private static TextAnchor PositionToAnchor(int position)
        {
            // Position 0, or any value not listed, centres the text.
            switch (position)
            {
                case 1: return TextAnchor.UpperCenter;
                case 2: return TextAnchor.LowerCenter;
                case 3: return TextAnchor.UpperLeft;
                case 4: return TextAnchor.UpperRight;
                case 5: return TextAnchor.MiddleLeft;
                case 6: return TextAnchor.MiddleRight;
                case 7: return TextAnchor.LowerLeft;
                case 8: return TextAnchor.LowerRight;
                default: return TextAnchor.MiddleCenter;
            }
        }

        private static RawImage FindDisplay(Transform screenRoot)
        {
            if (screenRoot == null) return null;
            // A node named Display anywhere under the root is preferred, searched depth-first. If
            // none is found, or it has no RawImage, the first RawImage in the hierarchy is used,
            // including inactive ones.
            Transform display = FindChildRecursive(screenRoot, DisplayNodeName);
            if (display != null)
            {
                RawImage image = display.GetComponent<RawImage>();
                if (image != null) return image;
            }
            return screenRoot.GetComponentInChildren<RawImage>(true);
        }

        private static Transform FindChildRecursive(Transform parent, string childName)
        {
            if (parent == null) return null;
            if (parent.name == childName) return parent;
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform found = FindChildRecursive(parent.GetChild(i), childName);
                if (found != null) return found;
            }
            return null;
        }

        private static Color FromRgb(int rgb)
        {
            // For example, 0xFF8800 gives r 1, g 136/255 ≈ 0.533 and b 0, fully opaque.
            float r = ((rgb >> 16) & 0xff) / 255f;
            float g = ((rgb >> 8) & 0xff) / 255f;
            float b = (rgb & 0xff) / 255f;
            return new Color(r, g, b, 1f);
        }
    }
}
