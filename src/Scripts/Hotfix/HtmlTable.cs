/*
 * Lays out a JSON-described table as a FairyGUI component that a rich text field hosts as an
 * embedded object. Create reads the element's "bodies" data into rows of cells and then fills the
 * row list twice. RenderRowItem measures every cell and records the widest one per column index in
 * _cellWidthDict, and UpdateRowItem then sets each cell to that width so columns align across
 * rows. A background graph in bgColor sits behind the list, and the lineWidth gaps between cells
 * let it show through as grid lines.
 */
using FairyGUI;
using FairyGUI.Utils;
using LitJson;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    class TableRow
    {
        public List<TableColumn> columns = new();
    }

    class TableColumn
    {
        public string title;
        public bool isHead;

        public const string contentStyle = "color:#202328; font-size: 18px;";
        public const string headStyle = "color:#57636F; font-size: 18px;";

        /// <summary>
        /// The head or content default style is laid down first and the cell's own style string is
        /// merged over it, so a cell style only has to name what it changes.
        /// </summary>
        public void FromJson(JsonData jsonData)
        {
            title = jsonData.ReadString("text", "");
            isHead = jsonData.ReadBool("isHead", false);
            style.SetDefaultStyle(isHead ? headStyle : contentStyle);
            style.OverrideStyle(jsonData.ReadString("style", ""));
        }

        public HtmlStyle style = new();
    }

    public class HtmlTable : IHtmlObject
    {
        GComponent _root;
        GList _rowList;
        RichTextField _owner;
        HtmlElement _element;
        HtmlStyle _style;
        /// <summary>
        /// These statics are shared by every table and read during Create and the render callbacks,
        /// so a change affects all tables built afterwards.
        /// </summary>
        public static int lineWidth = 1;
        public static float FixWidthOfColumn0 = 156;
        public static float MinCellWidth = 280;
        public static float MinCellHeight = 48;
        public static float MinHorzGap = 55;
        public static float MinVertGap = 15;
        public static Color bgColor = new Color32(206, 217, 225, 255);
        public static Color headBgColor = new Color32(240, 241, 243, 255);
        public static Color normalBgColor = Color.white;
        GGraph _bg;

        public float width => _root.width;

        public float height => _root.height;

        public DisplayObject displayObject => _root.displayObject;

        public HtmlElement element => _element;

        /// <summary>
        /// The background is added before the row list so the list draws over it; the root ignores
        /// touches.
        /// </summary>
        public HtmlTable()
        {
            _root = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            _root.size = new Vector2(300, 100);
            _root.touchable = false;

            _rowList = UIObjectFactory.NewObject(ObjectType.List).asList;
            _rowList.size = _root.size;
            _rowList.layout = ListLayoutType.SingleColumn;
            _rowList.itemProvider = ProvideRowItem;
            _rowList.itemRenderer = RenderRowItem;

            _bg = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
            _bg.DrawRect(_root.width, _root.height, 0, Color.white, bgColor);
            _bg.AddRelation(_rowList, RelationType.Size);
            _bg.name = "_mark_";

            _root.AddChild(_bg);
            _root.AddChild(_rowList);
        }

        public void Add()
        {
            _owner.AddChild(_root.displayObject);
        }

        List<TableRow> _rows = new List<TableRow>();
        Dictionary<int, float> _cellWidthDict = new();
        /// <summary>
        /// The row list starts at the root width, which is the owner's width minus 4, so
        /// RenderRowItem can split it among the cells.
        /// </summary>
        public void Create(RichTextField owner, HtmlElement element)
        {
            _owner = owner;
            _element = element;
            _root.width = owner.width - 4;
            _style = new HtmlStyle();
            _style.SetDefaultStyle(element.GetString("style"));

            _rows.Clear();

            _rowList.lineGap = lineWidth;
            _rowList.width = _root.width;

            // The first entry of "bodies" is the array of rows, and each row is an array of cell
            // objects; later entries are not read.
            var templates = element.Get("bodies") as JsonData;
            if (templates.Count > 0)
            {
                var row = templates[0];
                for (int i = 0; i < row.Count; ++i)
                {
                    var col = row[i];
                    TableRow _r = new();
                    _rows.Add(_r);
                    for (int j = 0; j < col.Count; ++j)
                    {
                        var cell = col[j];

                        TableColumn _c = new TableColumn();
                        _c.FromJson(cell);

                        _r.columns.Add(_c);
                    }
                }
            }

            // Emptied before the measuring pass, because that pass only raises widths already
            // stored.
            _cellWidthDict.Clear();
            _rowList.itemRenderer = RenderRowItem;
            _rowList.numItems = _rows.Count;

            _rowList.itemRenderer = UpdateRowItem;
            _rowList.numItems = _rows.Count;
            _rowList.ResizeToFit();

            // Takes the first row's fitted width as set by UpdateRowItem; an empty table gets
            // width 0.
            _rowList.width = _rowList.numChildren > 0 ? _rowList.GetChildAt(0).width : 0;
            _rowList.xy = new Vector2(lineWidth, lineWidth);

            // Adds a lineWidth border on the left and right, and one lineWidth per row to the
            // height.
            _bg.size = new Vector2(_rowList.width + lineWidth * 2, _rowList.height + _rows.Count * lineWidth);

            _root.height = _rowList.height + _rows.Count * lineWidth;


            // Applied last, so a width or height in the table's own style rescales the finished
            // root.
            _style.Apply(_root);
        }

        public void Dispose()
        {
            if (_root != null)
            {
                _root.Dispose();
                _root = null;
            }
        }

        public void Release()
        {
            _owner = null;
            _element = null;
        }

        public void Remove()
        {
            if (_root.displayObject.parent != null)
                _owner.RemoveChild(_root.displayObject);
        }

        public void SetPosition(float x, float y)
        {
            _root.SetXY(x, y);
        }

        public NewlineOutput ProcessNewLines(NewlineContext context)
        {
            return null;
        }

        public void Recreate(RichTextField owner, HtmlElement element)
        {

        }

        /// <summary>
        /// Every row uses this item, and the callbacks expect it to have a child list named "list"
        /// whose items have a "fill" graph and a "title" rich text field.
        /// </summary>
        string ProvideRowItem(int index)
        {
            return UIPackage.GetItemURL("Common", "HtmlTableRow");
        }

        /// <summary>
        /// Sets each cell to its column's recorded width, then fits the row to those cells.
        /// </summary>
        void UpdateRowItem(int index, GObject obj)
        {
            var row = _rows[index];

            GList list = obj.asCom.GetChild("list").asList;
            list.itemRenderer = (idx, o) =>
            {
                o.width = _cellWidthDict[idx];
            };
            list.numItems = row.columns.Count;
            list.ResizeToFit();

            obj.width = list.width;
        }

        /// <summary>
        /// Measuring pass: the list width is split among the cells, with column 0 taking
        /// FixWidthOfColumn0 when that is positive. A width of 996 with four columns gives (996 -
        /// 156) / 3 = 280, minus (4 + 1) * 1 = 275 per cell. The row's height becomes that of its
        /// tallest cell.
        /// </summary>
        void RenderRowItem(int index, GObject obj)
        {
            var com = obj.asCom;
            var row = _rows[index];

            float cellWidth = 0;
            var totalSpaces = (row.columns.Count + 1) * lineWidth;
            if (FixWidthOfColumn0 > 0)
            {
                cellWidth = (_rowList.width - FixWidthOfColumn0) / (row.columns.Count - 1);
            }
            else
            {
                cellWidth = (_rowList.width) / row.columns.Count;
            }
            cellWidth -= totalSpaces;

            GList list = obj.asCom.GetChild("list").asList;
            float maxHeight = float.MinValue;
            list.autoResizeItem = true;
            list.layout = ListLayoutType.SingleRow;
            list.columnGap = lineWidth;
            list.itemRenderer = (idx, o) =>
            {
                var s = RenderColumnItem(index, idx, o, cellWidth);
                if (!_cellWidthDict.ContainsKey(idx)) _cellWidthDict.Add(idx, s.x);
                // Keeps the largest width seen for this column index across all rows.
                if (s.x > _cellWidthDict[idx]) _cellWidthDict[idx] = s.x;
                maxHeight = Mathf.Max(maxHeight, s.y);
            };
            list.numItems = row.columns.Count;

            list.height = maxHeight;
            obj.height = maxHeight;
        }

        /// <summary>
        /// Column 0 keeps the fixed width. Other cells take their text width plus MinHorzGap on
        /// each side, at least MinCellWidth, capped at cellWidth, so with cellWidth 275 and
        /// MinCellWidth 280 they stay at 275. Height is the title height plus MinVertGap above and
        /// below, at least MinCellHeight.
        /// </summary>
        Vector2 RenderColumnItem(int row, int index, GObject obj, float cellWidth)
        {
            var com = obj.asCom;
            var col = _rows[row].columns[index];

            bool resizeRichText = false;
            if (FixWidthOfColumn0 > 0f && index == 0)
            {
                com.width = FixWidthOfColumn0;
            }
            else
            {
                resizeRichText = true;
                com.width = cellWidth;
            }

            var bg = com.GetChild("fill").asGraph;
            bg.color = col.isHead ? headBgColor : normalBgColor;

            var title = com.GetChild("title").asRichTextField;
            title.textField.useDLineChars = true;
            title.text = col.title;

            col.style.Apply(title);

            if (resizeRichText)
            {
                float minCellWidth = Mathf.Max(MinCellWidth, title.textWidth + MinHorzGap * 2f);
                com.width = Mathf.Min(cellWidth, minCellWidth);
            }

            com.height = Mathf.Max(title.height + MinVertGap * 2f, MinCellHeight);

            return new Vector2(com.width, com.height);
        }
    }
}
