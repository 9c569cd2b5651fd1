/*
 * Creates and recycles the objects behind rich-text HTML elements, keeping one queue per type for
 * the six element types handled here. Building an instance swaps the global HtmlParser for
 * HtmlParserExtension. CreateObject takes a pooled object when the queue is not empty and a
 * _poolManager transform exists, or builds a new one. It then runs Create and points the display
 * object's home at the owner. FreeObject releases a healthy object and parks it under
 * _poolManager, or disposes it when there is no pool manager or its display object is already
 * disposed. Any other element type goes to the base class.
 */
using FairyGUI;
using FairyGUI.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Scripts.Hotfix
{
  public class HtmlPageContextExtension : HtmlPageContext
  {
    private Queue<IHtmlObject> _tablePool;
    private Queue<IHtmlObject> _spanPool;
    private Queue<IHtmlObject> _codePool;
    private Queue<IHtmlObject> _imageExPool;
    private Queue<IHtmlObject> _divPool;
    private Queue<IHtmlObject> _videoPool;

    public HtmlPageContextExtension()
    {
      // Assigns a static parser, so every later HTML parse uses the extension and not only the
      // parses for this context.
      HtmlParser.inst = new HtmlParserExtension();
      this._tablePool = new Queue<IHtmlObject>();
      this._spanPool = new Queue<IHtmlObject>();
      this._codePool = new Queue<IHtmlObject>();
      this._imageExPool = new Queue<IHtmlObject>();
      this._divPool = new Queue<IHtmlObject>();
      this._videoPool = new Queue<IHtmlObject>();
    }

    public override IHtmlObject CreateObject(RichTextField owner, HtmlElement element)
    {
      IHtmlObject htmlObject = null;
      bool fromPool = false;
      switch (element.type)
      {
        case HtmlElementType.Table:
          // Pooled objects are reused only while _poolManager exists, matching FreeObject, which
          // queues objects only in that case.
          if (this._tablePool.Count > 0 && _poolManager != null)
          {
            htmlObject = this._tablePool.Dequeue();
            fromPool = true;
            break;
          }
          htmlObject = new HtmlTable();
          break;
        case HtmlElementType.Image:
          if (this._imageExPool.Count > 0 && _poolManager != null)
          {
            htmlObject = this._imageExPool.Dequeue();
            fromPool = true;
            break;
          }
          htmlObject = new HtmlImageEx();
          break;
        case HtmlElementType.Span:
          if (this._spanPool.Count > 0 && _poolManager != null)
          {
            htmlObject = this._spanPool.Dequeue();
            fromPool = true;
            break;
          }
          htmlObject = new HtmlSpan();
          break;
        case HtmlElementType.Code:
          if (this._codePool.Count > 0 && _poolManager != null)
          {
            htmlObject = this._codePool.Dequeue();
            fromPool = true;
            break;
          }
          htmlObject = new HtmlCode();
          break;
        case HtmlElementType.Div:
          if (this._divPool.Count > 0 && _poolManager != null)
          {
            htmlObject = this._divPool.Dequeue();
            fromPool = true;
            break;
          }
          htmlObject = new HtmlDiv();
          break;
        case HtmlElementType.Video:
          if (this._videoPool.Count > 0 && _poolManager != null)
          {
            htmlObject = this._videoPool.Dequeue();
            fromPool = true;
            break;
          }
          htmlObject = new HtmlVideo();
          break;
      }
      if (htmlObject != null)
      {
        if (fromPool && htmlObject.displayObject != null && htmlObject.displayObject.isDisposed)
        {
          htmlObject.Dispose();
          return this.CreateObject(owner, element);
        }
        htmlObject.Create(owner, element);
        if (htmlObject.displayObject != null)
          htmlObject.displayObject.home = owner.cachedTransform;
        return htmlObject;
      }
      // Element types without a case here fall through with a null object and are built by the
      // base class.
      return base.CreateObject(owner, element);
    }

    public override void FreeObject(IHtmlObject obj)
    {
      if (obj is HtmlTable || obj is HtmlImageEx || obj is HtmlSpan || obj is HtmlCode || obj is HtmlDiv || obj is HtmlVideo)
      {
        if (_poolManager == null)
        {
          // An HtmlImageEx is released before disposal so it leaves the shared image list and
          // drops its click handler.
          if (obj is HtmlImageEx)
            obj.Release();
          obj.Dispose();
        }
        else
        {
          if (obj.displayObject != null && obj.displayObject.isDisposed)
          {
            if (obj is HtmlImageEx)
              obj.Release();
            obj.Dispose();
          }
          else
          {
            // Release drops owner and element references before queueing, so Create can fill the
            // object again for a new element.
            obj.Release();
            if (obj is HtmlTable)
              this._tablePool.Enqueue(obj);
            else if (obj is HtmlImageEx)
              this._imageExPool.Enqueue(obj);
            else if (obj is HtmlSpan)
              this._spanPool.Enqueue(obj);
            else if (obj is HtmlCode)
              this._codePool.Enqueue(obj);
            else if (obj is HtmlDiv)
              this._divPool.Enqueue(obj);
            else if (obj is HtmlVideo)
              this._videoPool.Enqueue(obj);
            // Reparents the display object under the pool transform, without keeping world
            // position, so it leaves the text field's hierarchy while it waits in the queue.
            if (obj.displayObject != null)
              obj.displayObject.cachedTransform.SetParent(_poolManager, false);
          }
        }
      }
      else
        base.FreeObject(obj);
    }
  }
}
