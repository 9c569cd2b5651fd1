/*
 * Renders an HTML div inside a FairyGUI rich text field. A div whose type attribute is "sample"
 * becomes a two-column list of input/output sample pairs read from JSON attributes, and any other
 * div takes no space. Create parses the attributes and fills the list in two passes: the first
 * sizes each row to its taller cell, and the second stretches both cells to that row height. The
 * owner adds, removes and positions only the root component. Release drops the owner and element
 * but keeps the built components, so a pooled instance can be filled again by a later Create.
 */
using FairyGUI;
using FairyGUI.Utils;
using LitJson;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Scripts.Hotfix
{
  public class HtmlDiv : IHtmlObject
  {
    public const string AttributeType = "data-w-e-type";
    public const string AttributeSampleId = "data-sample-id";
    public const string AttributeMarkId = "data-mark-ids";
    public const string AttributeInputSamples = "data-input-samples";
    public const string AttributeOutputSamples = "data-output-samples";
    public const string TypeSample = "sample";
    private GComponent _root;
    private HtmlElement _element;
    private RichTextField _owner;
    private GList _sampleList;
    private JsonData _inputSamples;
    private JsonData _outputSamples;
    /// <summary>
    /// Cleared on every Create.
    /// </summary>
    private Dictionary<int, float> _cellHeightMap = new Dictionary<int, float>();
    /// <summary>
    /// Width of one column: half of the owner's width after the gap, set per Create.
    /// </summary>
    private float _cellWidth;
    private float _cellGap;
    private HtmlDiv.Type _type;

    public float width => this._root.width;

    public float height => this._root.height;

    public DisplayObject displayObject => this._root.displayObject;

    public HtmlElement element => this._element;

    public HtmlDiv.Type type => this._type;

    public HtmlDiv()
    {
      this._root = UIObjectFactory.NewObject(ObjectType.Component).asCom;
      this._cellGap = 24f;
      this._sampleList = UIObjectFactory.NewObject(ObjectType.List).asList;
      // Create installs this renderer again before filling, because each Create ends with the
      // layout renderer in place.
      this._sampleList.itemRenderer = new ListItemRenderer(this.OnFillSampleItem);
      this._sampleList.itemProvider = new ListItemProvider(this.OnProvideSampleItem);
      this._sampleList.autoResizeItem = true;
      this._sampleList.layout = ListLayoutType.SingleColumn;
      // The list follows the root's width, which Create sets to the owner's width.
      this._sampleList.AddRelation((GObject) this._root, RelationType.Width);
      this._root.AddChild((GObject) this._sampleList);
    }

    public void Add() => this._owner.AddChild(this._root.displayObject);

    public void Create(RichTextField owner, HtmlElement element)
    {
      this._owner = owner;
      this._element = element;
      this._root.width = owner.width;
      // Resets per-element state, since a pooled instance keeps whatever the previous element
      // left.
      this._cellHeightMap.Clear();
      this._sampleList.visible = false;
      string divType = element.GetString(HtmlDiv.AttributeType);
      if (divType != null && divType == "sample")
      {
        // For example, an owner width of 600 and a gap of 24 give two columns of 288 each.
        this._cellWidth = (this._owner.width - this._cellGap) / 2f;
        this._type = HtmlDiv.Type.Sample;
        this._sampleList.visible = true;
        this._sampleList.lineGap = element.format.lineSpacing;
        try
        {
          string inputSamplesJson = XMLUtils.DecodeString(element.GetString(HtmlDiv.AttributeInputSamples, "[]"));
          string outputSamplesJson = XMLUtils.DecodeString(element.GetString(HtmlDiv.AttributeOutputSamples, "[]"));
          this._inputSamples = JsonMapper.ToObject(inputSamplesJson);
          this._outputSamples = JsonMapper.ToObject(outputSamplesJson);
        }
        catch (Exception ex)
        {
          HotLog.Debug(string.Format("[HtmlDiv]Error={0}", ex));
          this._inputSamples = JsonMapper.ToObject("[]");
          this._outputSamples = JsonMapper.ToObject("[]");
        }
        // Rows follow the longer side: 3 inputs and 2 outputs give 3 rows, and the third row shows
        // only its input cell.
        int count = Mathf.Max(this._inputSamples.Count, this._outputSamples.Count);
        this._sampleList.itemRenderer = new ListItemRenderer(this.OnFillSampleItem);
        this._sampleList.numItems = count;
        // Setting numItems again with the layout renderer runs a second pass over the same rows,
        // now that each row's height is known.
        this._sampleList.itemRenderer = new ListItemRenderer(this.OnLayoutItem);
        this._sampleList.numItems = count;
        this._sampleList.ResizeToFit();
        // The root takes the fitted list height, so the surrounding text reserves exactly that
        // space.
        this._root.height = this._sampleList.height;
      }
      else
      {
        this._type = HtmlDiv.Type.None;
        // A div of any other type is kept but occupies zero height.
        this._root.height = 0.0f;
      }
    }

    public void Dispose()
    {
      // Nulling _root after disposing makes a repeated Dispose a no-op.
      if (this._root == null)
        return;
      this._root.Dispose();
      this._root = null;
    }

    public void Release()
    {
      this._owner = null;
      this._element = null;
    }

    public void Remove()
    {
      // Returns early when the root was never added or has already been removed.
      if (this._root.displayObject.parent == null)
        return;
      this._owner.RemoveChild(this._root.displayObject);
    }

    public void SetPosition(float x, float y) => this._root.SetXY(x, y);

    public NewlineOutput ProcessNewLines(NewlineContext context) => null;

    public void Recreate(RichTextField owner, HtmlElement element)
    {
    }

    /// <summary>
    /// First pass: fills the titles and texts, places the output cell and sets the row height to
    /// the taller of the two visible cells.
    /// </summary>
    private void OnFillSampleItem(int index, GObject obj)
    {
      JsonData inputSample = index < this._inputSamples.Count ? this._inputSamples[index] : null;
      JsonData outputSample = index < this._outputSamples.Count ? this._outputSamples[index] : null;
      GComponent item = obj.asCom;
      GComponent inputCell = item.GetChild("input").asCom;
      inputCell.visible = inputSample != null;
      float height = 0.0f;
      float outputX = 0.0f;
      if (inputSample != null)
      {
        this.ProcessSampleItem(inputCell, $"输入样例{index + 1}", inputSample.ToString());
        height = inputCell.height;
        // The output column starts after the input cell plus the gap, less 4: an input at x 0 and
        // width 288 puts the output at 0 + 288 + 24 - 4 = 308.
        outputX = inputCell.x + inputCell.width + this._cellGap - 4f;
      }
      GComponent outputCell = item.GetChild("output").asCom;
      outputCell.visible = outputSample != null;
      if (outputSample != null)
      {
        // With no input in this row, outputX stays 0 and the output cell takes the left column.
        outputCell.x = outputX;
        this.ProcessSampleItem(outputCell, $"输出样例{index + 1}", outputSample.ToString());
        height = Mathf.Max(height, outputCell.height);
      }
      obj.height = height;
    }

    /// <summary>
    /// Second pass: gives each visible cell the full row height, so a shorter cell lines up with
    /// its neighbour.
    /// </summary>
    private void OnLayoutItem(int index, GObject obj)
    {
      GComponent item = obj.asCom;
      GComponent inputCell = item.GetChild("input").asCom;
      if (inputCell.visible)
        this.LayoutSampleItem(inputCell, obj.height);
      GComponent outputCell = item.GetChild("output").asCom;
      if (!outputCell.visible)
        return;
      this.LayoutSampleItem(outputCell, obj.height);
    }

    private string OnProvideSampleItem(int index) => UIPackage.GetItemURL("Common", "HtmlSample");

    private void LayoutSampleItem(GComponent component, float height)
    {
      GObject child = component.GetChild("contentGo");
      // The content area fills from its own top down to the row bottom: a row height of 120 with
      // content at y 30 gives a content height of 90.
      child.height = height - child.y;
      component.height = height;
    }

    private void ProcessSampleItem(GComponent component, string title, string content)
    {
      component.width = this._cellWidth;
      component.GetChild("title").text = title;
      GComponent asCom = component.GetChild("contentGo").asCom;
      asCom.text = content;
      // Both the maximum width and the width are truncated to whole units of the column width left
      // after the content's x offset.
      asCom.maxWidth = (int) ((double) this._cellWidth - (double) asCom.x);
      asCom.width = (float) (int) ((double) this._cellWidth - (double) asCom.x);
      // Starts the content at its own inner title height plus 8; the second pass later stretches
      // it to the row height.
      asCom.height = asCom.GetChild("title").height + 8f;
      asCom.scrollPane.mouseWheelEnabled = false;
      asCom.scrollPane.touchEffect = UnityEngine.Application.isMobilePlatform;
      // Wheel scrolling is off, touch dragging is on only on mobile, and the horizontal scroll
      // resets to the left edge so a reused cell starts unscrolled.
      asCom.scrollPane.percX = 0.0f;
    }

    public enum Type
    {
      None,
      Sample,
    }
  }
}
