/*
 * Renders HtmlElements that carry a data-w-e-type as FairyGUI display objects inside a
 * RichTextField. For type "formula", the LaTeX data-value is cleaned, rendered with CSharpMath
 * onto a SkiaSharp surface and shown in a loader; other types give an empty component.
 * MathFormulaRenderer measures the formula, draws it with padding on a cleared canvas and turns
 * the surface into a Texture2D through PNG, returning a checkerboard texture on failure. Release
 * frees the formula texture and drops owner and element, while Dispose destroys the root
 * component.
 */
using System;
using System.Text.RegularExpressions;
using CSharpMath.SkiaSharp;
using FairyGUI;
using FairyGUI.Utils;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using UnityEngine;


namespace Scripts.Hotfix
{
    public class HtmlSpan : IHtmlObject
    {
        public static int Height = 36;

        public enum Type
        {
            None = 0,
            Formula = 1
        }

        private MathFormulaRenderer _formulaRenderer;
        private GComponent _root;

        private HtmlElement _element;
        private RichTextField _owner;
        private GLoader _loader;
        private Type _type;
        private float _offsetY;

        public float width => _root.width;

        public float height => _root.height;

        public DisplayObject displayObject => _root.displayObject;

        public HtmlElement element => _element;

        public Type type => _type;

        public float offsetY => _offsetY;

        public HtmlSpan()
        {
            // The root component and its single loader child are built once, and each Create
            // reconfigures them for a new element.
            _root = UIObjectFactory.NewObject(ObjectType.Component).asCom;

            _loader = UIObjectFactory.NewObject(ObjectType.Loader).asLoader;
            _root.AddChild(_loader);
        }

        /// <summary>
        /// Needs a prior Create, because it adds the root to _owner.
        /// </summary>
        public void Add()
        {
            _owner.AddChild(_root.displayObject);
        }

        /// <summary>
        /// The root starts at the owner's width. Only formulas replace it with the texture size;
        /// other types keep the hidden loader and the root's current height.
        /// </summary>
        public void Create(RichTextField owner, HtmlElement element)
        {
            _loader.visible = false;
            _owner = owner;
            _element = element;
            _element.InvalidateBaseline();
            _root.width = owner.width;
            _offsetY = 0;
            var type = element.GetString("data-w-e-type", string.Empty);
            switch (type)
            {
                case "formula":
                    _type = Type.Formula;
                    _loader.visible = true;
                    // Formulas use a font two points below the element's text size, floored at 0,
                    // so size 16 renders at 14.
                    var formulaSize = Mathf.Max(0, element.format.size - 2);
                    // The renderer is created on the first formula and only resized and recolored
                    // on later ones.
                    if (_formulaRenderer == null)
                    {
                        _formulaRenderer = new MathFormulaRenderer(
                            formulaSize, Color.black, Color.clear,
                            AlignType.Left, VertAlignType.Middle);
                    }
                    else
                    {
                        _formulaRenderer.fontSize = formulaSize;
                        _formulaRenderer.backgroundColor = Color.clear;
                        _formulaRenderer.texColor = Color.black;
                    }

                    var latexText = FixBrokenLatex(element.GetString("data-value"));
                    Texture2D texture = _formulaRenderer.RenderFormula(latexText);
                    // The NTexture wraps the rendered texture, and Release disposes it.
                    _loader.texture = new NTexture(texture);
                    _root.width = texture.width;
                    _root.height = texture.height;
                    // This works out to descending + padding + 2 − 0.2·height. With height 40,
                    // descending 6 and padding 4: 32 − 40 + 6 + 4 + 2 = 4, so SetPosition shifts
                    // the image down 4 pixels.
                    _offsetY = _root.height * 0.8f - _root.height + _formulaRenderer.descending + _formulaRenderer.padding + 2;
                    break;
                default:
                    _type = Type.None;
                    break;
            }
        }

        public void Dispose()
        {
            if (_root != null)
            {
                _root.Dispose();
                _root = null;
            }
        }

        /// <summary>
        /// Only formula spans own a texture to dispose. Owner and element are cleared for every
        /// type, so Add and Remove need a new Create afterwards.
        /// </summary>
        public void Release()
        {
            switch (_type)
            {
                case Type.Formula:
                    _loader.texture?.Dispose();
                    _loader.texture = null;
                    break;
                default:
                    break;
            }

            _owner = null;
            _element = null;
        }

        public void Remove()
        {
            // Checks the parent, so removing a span that is not currently added does nothing.
            if (_root.displayObject.parent != null)
                _owner.RemoveChild(_root.displayObject);
        }

        public void SetPosition(float x, float y)
        {
            // The vertical offset from Create is added on every positioning.
            _root.SetXY(x, y + _offsetY);
        }

        public NewlineOutput ProcessNewLines(NewlineContext context)
        {
            return null;
        }

        public void Recreate(RichTextField owner, HtmlElement element)
        {
            
        }

        private string FixBrokenLatex(string text)
        {
            // A null or empty value is returned unchanged.
            if (string.IsNullOrEmpty(text))
                return text;


            // Turns each run of three backslashes into two.
            text = text.Replace("\\\\\\", "\\\\");
            // 如果等号左边存在 \，说明是命令，要求前面加空格，若没有，则添加一个空格
            text = Regex.Replace(text, @"(?<=\\[^=]+)=", " =");

            // 兼容处理
            text = Regex.Replace(text, @"\\bigg[lrm]?(?![a-zA-Z])", string.Empty);
            // As with \bigg above, the letter lookahead keeps \big from matching inside \bigg or
            // \bigcup. Only the command is removed, so "\big(" leaves "(".
            text = Regex.Replace(text, @"\\big[lrm]?(?![a-zA-Z])", string.Empty);
            text = Regex.Replace(text, @"\\Bigg[lrm]?(?![a-zA-Z])", string.Empty);
            text = Regex.Replace(text, @"\\Big[lrm]?(?![a-zA-Z])", string.Empty);
            // Arrow and brace accents are removed as plain substrings, leaving their argument as a
            // group, e.g. "\overrightarrow{AB}" becomes "{AB}".
            text = text.Replace("\\overleftarrow", string.Empty);
            text = text.Replace("\\overrightarrow", string.Empty);
            text = text.Replace("\\overbrace", string.Empty);
            text = text.Replace("\\underbrace", string.Empty);
            return text;
        }
    }

    
    /// <summary>
    /// Wraps a CSharpMath MathPainter. The fontSize and texColor setters pass straight through to
    /// the painter, while the background color is kept here and used only to clear the canvas.
    /// </summary>
    internal class MathFormulaRenderer
    {
        private float _descending;
        private MathPainter _mathPainter;
        private Color _backgroundColor;
        private Color _texColor;
        private AlignType _horzAlign;
        private VertAlignType _vertAlign;
        private int _fontSize;

        public int fontSize { get => _fontSize; set { _fontSize = value; _mathPainter.FontSize = value; } }

        public Color texColor { get => _texColor; set { _texColor = value; _mathPainter.TextColor = SkiaUnityExtensions.ToSKColor(value); } }
        public Color backgroundColor { get => _backgroundColor; set => _backgroundColor = value; }
        public AlignType alignment { get => _horzAlign; set => _horzAlign = value; }
        public VertAlignType valignment { get => _vertAlign; set => _vertAlign = value; }

        /// <summary>
        /// Bottom edge of the last measured rectangle (Height + Y), i.e. how far the formula
        /// reaches below the drawing origin, never negative.
        /// </summary>
        public float descending => _descending;
        public int padding => _padding;

        /// <summary>
        /// Margin in pixels added on each side of the rendered texture.
        /// </summary>
        private int _padding = 4;

        public MathFormulaRenderer(int fontSize, Color textColor,
                                  Color backgroundColor, AlignType horzAlign = AlignType.Left,
                                  VertAlignType vertAlign = VertAlignType.Middle)
        {
            // 创建 MathPainter 实例
            _mathPainter = new MathPainter()
            {
                FontSize = fontSize,
                TextColor = SkiaUnityExtensions.ToSKColor(textColor)
            };
            _texColor = textColor;
            _fontSize = fontSize;
            _backgroundColor = backgroundColor;
            _horzAlign = horzAlign;
            _vertAlign = vertAlign;
        }

        /// <summary>
        /// 渲染公式并返回 Texture2D
        /// </summary>
        /// <param name="formula">LaTeX 公式字符串</param>
        /// <returns>Unity Texture2D</returns>
        public Texture2D RenderFormula(string formula)
        {
            try
            {
                // 设置 LaTeX 文本
                _mathPainter.LaTeX = formula;

                // 测量尺寸
                var rect = _mathPainter.Measure();
                // A rect with Y −20 and Height 26 gives 6. A rect that ends above the origin
                // clamps to 0.
                _descending = Mathf.Max(0, rect.Height + rect.Y);

                // 计算带边距的实际尺寸
                int width = Mathf.Max(1, Mathf.RoundToInt(rect.Width + _padding * 2));
                // Padding is added on both sides and each size is at least 1 pixel, so a measured
                // width of 50.4 gives 58.
                int height = Mathf.Max(1, Mathf.RoundToInt(rect.Height + _padding * 2));

                // 计算偏移量
                float offsetX = -rect.X + _padding;
                // Shifting by −X and −Y puts the rect's top-left at (padding, padding); Y −20
                // gives offsetY 24.
                float offsetY = -rect.Y + _padding;

                // 创建 Skia Surface
                using (var surface = SKSurface.Create(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul)))
                {
                    var canvas = surface.Canvas;

                    // 设置背景色
                    canvas.Clear(SkiaUnityExtensions.ToSKColor(_backgroundColor));

                    // 绘制公式
                    _mathPainter.Draw(canvas, offsetX, offsetY);

                    // 转换为 Unity Texture2D
                    Texture2D texture = SkiaSurfaceToTexture2D(surface, width, height);

                    return texture;
                }
            }
            catch (Exception ex)
            {
                // Any failure in measuring or drawing returns a 64×64 fallback instead of
                // throwing, so Create always gets a texture to size the span by.
                Debug.LogError($"公式渲染失败: {ex.Message}\n公式: {formula}");
                // 返回一个错误提示纹理
                return CreateFallbackTexture(64, 64);
            }
        }

        /// <summary>
        /// 将 Skia Surface 转换为 Unity Texture2D
        /// </summary>
        private Texture2D SkiaSurfaceToTexture2D(SKSurface surface, int width, int height)
        {
            try
            {
                // 获取图像快照
                using (var image = surface.Snapshot())
                {
                    // 编码为 PNG
                    using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                    {
                        byte[] pngBytes = data.ToArray();
                        // LoadImage takes its final size from the PNG data. The given width and
                        // height matter for the fallback path.
                        Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
                        if (texture.LoadImage(pngBytes))
                        {
                            // The name carries the creation time as a timestamp.
                            texture.name = $"MathFormula_{DateTime.Now:yyyyMMdd_HHmmss}";
                            // 设置纹理参数
                            texture.filterMode = FilterMode.Bilinear;
                            texture.wrapMode = TextureWrapMode.Clamp;

                            return texture;
                        }
                        else
                        {
                            Debug.LogError("无法从 PNG 数据加载纹理");
                            return CreateFallbackTexture(width, height);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"纹理转换失败: {ex.Message}");
                return CreateFallbackTexture(width, height);
            }
        }

        /// <summary>
        /// 创建错误提示纹理
        /// </summary>
        private Texture2D CreateFallbackTexture(int width, int height)
        {
            // Draws 20-pixel checker squares in two translucent reds. Pixel (25, 5) gives 1 + 0 =
            // 1, which is odd, so it takes the darker shade.
            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            Color[] colors = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // 棋盘格样式
                    bool isWhite = ((x / 20) + (y / 20)) % 2 == 0;
                    colors[y * width + x] = isWhite ?
                        new Color(1f, 0.3f, 0.3f, 0.5f) :
                        new Color(0.8f, 0.2f, 0.2f, 0.3f);
                }
            }
            texture.SetPixels(colors);
            texture.Apply();
            texture.name = "FallbackTexture";
            return texture;
        }
    }

    /// <summary>
    /// Unity 与 SkiaSharp 颜色互相转换
    /// </summary>
    public static class SkiaUnityExtensions
    {
        /// <summary>
        /// 从 Unity Color 转换为 SkiaSharp 颜色
        /// </summary>
        public static SKColor ToSKColor(Color color)
        {
            // Each channel is scaled by 255 and truncated, so 0.5 becomes 127.
            return new SKColor(
                (byte)(color.r * 255),
                (byte)(color.g * 255),
                (byte)(color.b * 255),
                (byte)(color.a * 255)
            );
        }

        /// <summary>
        /// 从 SkiaSharp 颜色转换为 Unity Color
        /// </summary>
        public static Color ToUnityColor(this SKColor skColor)
        {
            // Divides by 255, so a round trip of 0.5 comes back as 127/255 ≈ 0.498.
            return new Color(
                skColor.Red / 255f,
                skColor.Green / 255f,
                skColor.Blue / 255f,
                skColor.Alpha / 255f
            );
        }
    }
}
