/*
 * Wraps a rich text field in a scrollable container that can be attached to a target component.
 * The text's size changes flow up to the container when auto-height is on and are always reported
 * through OnSizeChanged. The container's width flows down as the text's wrap width. AttachTo sizes
 * the container to the target and turns scrolling on only when auto-height is off. Clicks on image
 * links open a viewer window with every URL of the clicked group.
 */
using System;
using System.Linq;
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class HtmlComponent
    {
        public Action<HtmlComponent> OnSizeChanged;
        private GComponent _root;
        public GComponent root => _root;
        private GRichTextField _richText;
        public GRichTextField richText => _richText;

        public bool visible { get => _root.visible; set => _root.visible = value; }
        public Vector2 size { get => _root.size; set => _root.size = value; }
        public Vector2 xy { get => _root.xy; set => _root.xy = value; }
        public Vector2 scale { get => _root.scale; set => _root.scale = value; }
        public string text { get => _richText.text; set => _richText.text = value; }
        private bool _autoHeight;
        /// <summary>
        /// Bounds are refreshed first so that contentHeight reflects the latest text before it is
        /// compared with the view height.
        /// </summary>
        public bool needScroll
        {
            get
            {
                _root.EnsureBoundsCorrect();
                return _root.scrollPane.contentHeight > _root.scrollPane.viewHeight;
            }
        }
        public HtmlComponent(int fontSize, int spacing, bool autoHeight = true, float scale = 1f)
        {
            _root = UIPackage.CreateObject("Morton", "EmptyContainer").asCom;
            _root.name = nameof(HtmlComponent);
            _autoHeight = autoHeight;
            _richText = UIObjectFactory.NewObject(ObjectType.RichText).asRichTextField;
            _richText.autoSize = AutoSizeType.Height;
            _richText.textFormat.lineSpacing = spacing;
            _richText.textFormat.size = fontSize;
            _richText.scale = Vector2.one * scale;
            _richText.color = ToolSet.ConvertFromHtmlColor("#333333");
            _richText.textField.useDLineChars = true;
            _richText.textField.keepLastlineHeight = false;
            _richText.textField.EnableCharPositionSupport();
            _richText.onClickLink.Add(OnClickLink);
            // With auto-height, the container grows to fit the text. OnSizeChanged fires either
            // way so that listeners can lay out again.
            _richText.onSizeChanged.Add(() =>
            {
                if (_autoHeight)
                {
                    _root.height = _richText.height;
                }
                OnSizeChanged?.Invoke(this);
            });
            // Keeps the text's wrap width equal to the container's width.
            _root.onSizeChanged.Add(() =>
            {
                _richText.maxWidth = (int)_root.width;
            });
            _root.AddChild(_richText);
            _richText.size = _root.size;
            if (_autoHeight)
            {
                _richText.AddRelation(_root, RelationType.Width);
            }
            else
            {
                _richText.AddRelation(_root, RelationType.Width);
            }
            // While the content overflows, wheel events stop here so that outer panels do not
            // scroll along with this one.
            _root.rootContainer.onMouseWheel.Add((ctx) =>
            {
                if (needScroll)
                {
                    ctx.StopPropagation();
                }
            });
        }

        public void AttachTo(GComponent target)
        {
            EnableScrollPane(!_autoHeight);
            _root.size = target.size;
            target.AddChild(_root);
        }

        public void EnableScrollPane(bool enable)
        {
            _root.scrollPane.touchEffect = enable;
            _root.scrollPane.mouseWheelEnabled = enable;
        }
        /// <summary>
        /// Only image-group clicks are handled, and the URL at sourceIndex is passed as the
        /// starting image. Any other link data is ignored.
        /// </summary>
        void OnClickLink(EventContext ctx)
        {
            if (ctx.data is HtmlImageClickContext htmlImageClickContext)
            {
                var urls = htmlImageClickContext.group.Select(x => x.url).ToArray();
                var url = urls[htmlImageClickContext.sourceIndex];

                VeryFacade.Instance.ShowWindowAsync("PopupViewImageView.Common", new object[] { urls, url }, true);
            }
        }
    }
}
