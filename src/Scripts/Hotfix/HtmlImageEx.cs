/*
 * Extends the rich-text image so that it can load remote images and scale them to fit, span the
 * full line, and report clicks. Create takes a texture from the page context when there is one;
 * otherwise it hands the src to the loader, which must be a CustomGLoader, and registers a
 * download callback. When an http image has no size, the callback fits it to the owner's width,
 * keeping its aspect ratio, and asks the text field to lay out again. A click bubbles
 * "onClickLink" with every image of the same text field and the clicked image's index. A static
 * list holds every created instance until Release removes it.
 */
using FairyGUI;
using FairyGUI.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
  public class HtmlImageEx : HtmlImage
  {
    /// <summary>
    /// Shared by all instances in every text field: Create adds the image and Release removes it,
    /// so an instance freed without Release stays listed.
    /// </summary>
    private static List<HtmlImageEx> _imageList = new List<HtmlImageEx>();
    public const string TYPE_BLOCK = "__block__";
    public const string ATTRIBUTE_ALT = "alt";
    private bool _autoSize;
    private bool _isBlock;
    private bool _needUpdate = false;
    private HtmlStyle htmlStyle;

    public string url => this.loader.url;

    public string[] urls => HtmlImageEx._imageList.Select<HtmlImageEx, string>(x => x.url).ToArray<string>();

    public override float width
    {
      get
      {
        // A block image reports the owner's full width, so layout treats it as occupying a whole
        // line.
        if (this._isBlock && this._owner != null)
          return this._owner.width;
        return base.width;
      }
    }

    public override void Create(RichTextField owner, HtmlElement element)
    {
      this._owner = owner;
      this._element = element;
      this.loader.autoSize = false;
      this.loader.onClick.Add(new EventCallback0(this.OnClickImage));
      this.loader.touchable = true;
      this.loader.cursor = "text-link";
      this.loader.fill = FillType.ScaleFree;
      this.loader.size = Vector2.one;
      HtmlImageEx._imageList.Add(this);
      // An image counts as a block when its alt attribute is exactly the block marker.
      this._isBlock = element.GetString(ATTRIBUTE_ALT) == "__block__";
      this._autoSize = false;
      this.htmlStyle = new HtmlStyle();
      this.htmlStyle.SetDefaultStyle(element.GetString("style"));
      int sourceWidth = 0;
      int sourceHeight = 0;
      NTexture imageTexture = owner.htmlPageContext.GetImageTexture(this);
      if (imageTexture != null)
      {
        sourceWidth = imageTexture.width;
        sourceHeight = imageTexture.height;
        this.loader.texture = imageTexture;
        // This texture came from the page context, so the flag marks it as external instead of
        // loaded from the url.
        this._externalTexture = true;
      }
      else
      {
        string src = element.GetString("src");
        if (src != null)
        {
          PackageItem itemByUrl = UIPackage.GetItemByURL(src);
          if (itemByUrl != null)
          {
            sourceWidth = itemByUrl.width;
            sourceHeight = itemByUrl.height;
          }
        }
        int elementWidth = element.GetInt("width", sourceWidth);
        int elementHeight = element.GetInt("height", sourceHeight);
        // Auto-sizing applies only to an http source whose resolved width and height are both
        // zero, meaning no size attributes and no package item size.
        if (!string.IsNullOrEmpty(src) && src.StartsWith("http") && elementWidth == 0 && elementHeight == 0)
          this._autoSize = true;
        // _needUpdate stays false while the url is assigned; if the callback runs during that
        // assignment it sizes the loader but skips the relayout.
        this._needUpdate = false;
        // The cast throws if the loader is not a CustomGLoader.
        CustomGLoader loader = (CustomGLoader)this.loader;
        loader.DownloadCallback = new Action<bool, Texture2D>(HandleImageDownloaded);
        this.loader.url = src;
        this._externalTexture = false;
        this._needUpdate = true;
      }
      if (!this._autoSize)
      {
        int elementWidth = element.GetInt("width", sourceWidth);
        int elementHeight = element.GetInt("height", sourceHeight);
        // A zero size gets a 5 by 10 placeholder, which is the same size used after a failed
        // download.
        if (elementWidth == 0)
          elementWidth = 5;
        if (elementHeight == 0)
          elementHeight = 10;
        this.loader.SetSize(elementWidth, elementHeight);
        this.htmlStyle.Apply(this.loader);
      }
    }

    public override void Release()
    {
      HtmlImageEx._imageList.Remove(this);
      // A new delegate over the same method compares equal, so this removes the handler added in
      // Create.
      this.loader.onClick.Remove(new EventCallback0(this.OnClickImage));
      base.Release();
    }

    private void OnClickImage()
    {
      HotLog.Debug("OnClickImage");
      string[] imageUrls = HtmlImageEx._imageList.Select<HtmlImageEx, string>(x => x.loader.url).ToArray<string>();
      List<HtmlImageEx> htmlImageExList = new List<HtmlImageEx>();
      // Gathers the images of this text field in element order; the index of this image within
      // them becomes sourceIndex.
      foreach (HtmlElement htmlElement in this._owner.textField.htmlElements)
      {
        if (htmlElement.htmlObject is HtmlImageEx htmlObject)
          htmlImageExList.Add(htmlObject);
      }
      this._owner.BubbleEvent("onClickLink", new HtmlImageClickContext()
      {
        sourceIndex = htmlImageExList.IndexOf(this),
        group = htmlImageExList.ToArray()
      });
    }

    private void HandleImageDownloaded(bool success, Texture2D texture)
    {
      // A null owner means the image was released before the download finished, so the result is
      // ignored.
      if (this._owner == null)
        return;
      if (!success)
      {
        this.loader.SetSize(5f, 10f);
        return;
      }
      // Only auto-sized images are resized; a texture with zero height is skipped.
      if (texture.height <= 0 || !this._autoSize)
        return;
      int oldWidth = (int) this.loader.width;
      int oldHeight = (int) this.loader.height;
      float newWidth = this._owner.width;
      float newHeight = this._owner.height;
      if (texture.width > newWidth)
      {
        // A texture wider than the owner is scaled down to the owner's width: an 800x600 texture
        // with an owner 400 wide gives aspect 1.333 and a size of 400x300. A narrower texture
        // keeps its native size.
        float aspect = (float) texture.width / (float) texture.height;
        newWidth = this._owner.width;
        newHeight = this._owner.width / aspect;
      }
      else
      {
        newWidth = texture.width;
        newHeight = texture.height;
      }
      this.loader.width = newWidth;
      this.loader.height = newHeight;
      // The element's style may change the size again, so the comparison below uses the size after
      // styling.
      this.htmlStyle.Apply(this.loader);
      int appliedWidth = (int) this.loader.width;
      int appliedHeight = (int) this.loader.height;
      // Relayout runs only when the integer size actually changed and the download finished after
      // Create.
      if (!this._needUpdate || oldWidth == appliedWidth && oldHeight == appliedHeight)
        return;
      this._owner.textField.UpdateElements();
    }
  }
}
