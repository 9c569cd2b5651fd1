/*
 * Wraps a GRichTextField so callers set size, format and text through forwarding properties, and
 * opens an image viewer when an image link is clicked. The constructor configures line spacing and
 * character position support and registers the click handler.
 */
using System.Linq;
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class HtmlTextField
    {
        private GRichTextField _host;
        public float width
        {
            get => _host.width;
            set => _host.width = value;
        }

        public float height
        {
            get => _host.height;
            set => _host.height = value;
        }

        public TextFormat textFormat
        {
            get => _host.textFormat;
            set => _host.textFormat = value;
        }

        public AutoSizeType autoSize
        {
            get => _host.autoSize;
            set => _host.autoSize = value;
        }

        public int fontSize
        {
            get => _host.textFormat.size;
            set
            {
                // Reads the format, changes the size and assigns it back so the host applies it
                // through its setter.
                var format = _host.textFormat;
                format.size = value;
                _host.textFormat = format;
            }
        }

        public string text
        {
            get => _host.text;
            set => _host.text = value;
        }

        public HtmlTextField(GRichTextField host, int lineSpacing = 16)
        {
            _host = host;

            host.textFormat.lineSpacing = lineSpacing;
            host.textField.useDLineChars = true;
            host.textField.keepLastlineHeight = false;
            host.textField.EnableCharPositionSupport();

            host.onClickLink.Add(OnClickLink);
        }


        public void SetHtml(string html)
        {
            _host.text = html;
        }

        /// <summary>
        /// Only image clicks are handled. The url of every image in the clicked group is collected,
        /// and the one at sourceIndex is opened, with the full list also passed to the window.
        /// </summary>
        private void OnClickLink(EventContext ctx)
        {
            var data = ctx.data as HtmlImageClickContext;
            if (data != null)
            {
                var lists = data.group.Select(x => x.url).ToArray();
                var url = lists[data.sourceIndex];
                VeryFacade.Instance.ShowWindowAsync("PopupViewImageView.Common", new object[] { lists, url }, true);
            }
        }
    }
}
