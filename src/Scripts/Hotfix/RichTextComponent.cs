/*
 * Shows an HtmlComponent at the size it needs, switching to a bordered, scrollable view when the
 * text overflows the space available. A hidden content-area graph holds that available size, and
 * the root carries the frame and the HTML view. UpdateLayout runs on text changes, content-area
 * resizes and HTML size changes. It clamps the HTML height to the smaller of the text height and
 * the available height, then picks margins, width and scrolling based on whether the text
 * overflows.
 */
using System.Linq;
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class RichTextComponent
    {
        private GComponent _root;
        private HtmlComponent _html;
        private GGraph _frame;
        private GGraph _contentArea;

        /// <summary>
        /// Re-entry guard: reassigning the text inside UpdateLayout fires the size-change chain
        /// that calls UpdateLayout again.
        /// </summary>
        private bool _isLayout;

        public string text
        {
            get => _html.text;
            set
            {
                _html.text = value;
                UpdateLayout();
            }
        }
        /// <summary>
        /// Writes go to both the root and the content area, and reads come from the content area,
        /// which stands for the space available.
        /// </summary>
        public Vector2 size { get => _contentArea.size; set { _root.size = value; _contentArea.size = value; } }
        public Vector2 xy { get => _contentArea.xy; set { _root.xy = value; _contentArea.xy = value; } }
        public Vector2 scale { get => _contentArea.scale; set { _contentArea.scale = value; _root.scale = value; } }

        public RichTextComponent(int fontSize, int spacing, float scale = 1f)
        {
            _root = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            _contentArea = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
            // Invisible marker graph; only its size and position are used.
            _contentArea.DrawRect(0, 0, 0, Color.green, Color.green);
            _contentArea.visible = false;
            _html = new HtmlComponent(fontSize, spacing, false, scale);
            _html.AttachTo(_root);
            _html.root.AddRelation(_root, RelationType.Size);
            _frame = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
            _frame.size = _root.size;
            _frame.DrawRect(_frame.width, _frame.height, 1, new Color32(206, 217, 225, 255), Color.clear);
            _root.AddChild(_frame);
            _frame.AddRelation(_root, RelationType.Size);
            _frame.touchable = false;
            _frame.visible = false;
            _contentArea.onSizeChanged.Add(HandleSizeChanged);
            _html.OnSizeChanged += _ =>
            {
                UpdateLayout();
            };
        }
        public void AttachTo(GComponent target, bool autoHeight)
        {
            target.AddChild(_contentArea);
            target.AddChild(_root);
            if (autoHeight)
            {
                // With autoHeight, the available height follows GRoot's height through a Height
                // relation.
                _contentArea.AddRelation(GRoot.inst, RelationType.Height);
            }
        }
        private void HandleSizeChanged(EventContext context)
        {
            UpdateLayout();
        }
        private void UpdateLayout()
        {
            if (!_isLayout)
            {
                _isLayout = true;
                float textHeight = _html.richText.textField.textHeight;
                // Height is the smaller of text and available height. For example, text 500 in an
                // area of 300 gives 300 and turns scrolling on.
                _html.root.height = _html.root.maxHeight = (int)Mathf.Min(textHeight, _contentArea.height);
                _frame.visible = _html.needScroll;
                if (_html.needScroll)
                {
                    // Subtracts 40 for the 20-unit margins on each side and divides by scaleX so
                    // the scaled text fits. For example, a root of 400 at scale 2 gives 180.
                    _html.richText.width = _html.richText.maxWidth = (int)((_root.width - 40) / _html.richText.scaleX);
                    _html.richText.richTextField.width = _html.richText.width;
                    _html.root.margin = new Margin() { left = 20, right = 20, top = 20, bottom = 20 };
                    _html.EnableScrollPane(true);
                }
                else
                {
                    _html.richText.width = _html.richText.maxWidth = (int)(_root.width / _html.richText.scaleX);
                    _html.richText.richTextField.width = _html.richText.width;
                    _html.root.margin = new Margin() { left = 0, right = 0, top = 0, bottom = 0 };
                    _html.EnableScrollPane(false);
                }
                // Reassigns the same text so it is laid out again at the new width. The root
                // height then follows the HTML height.
                _html.text = _html.text;
                _root.height = _html.root.height;
                _isLayout = false;
            }
        }
    }
}
