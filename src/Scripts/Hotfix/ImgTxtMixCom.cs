/*
 * Lays out a string as centered, wrapping rows of text pieces inside the view's "list" child. The
 * constructor scales the list width and derives _maxWidth. TryToParseData then splits the string
 * with TextSplitter into plain and background-wrapped segments, stores them as MixItemInfo and
 * calls Init. Init rebuilds the list with one "SingleText" or "KeyBlock" object per entry, packs
 * them into fixed-height rows, centers each row and resizes the list to fit. SetData reruns the
 * same parse and layout.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Interfaces;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One piece of content for Init: whether it becomes plain text or a background block, its
    /// text, and the width TextSplitter measured, which Init uses only to decide wrapping.
    /// </summary>
    public class MixItemInfo
    {
        public MixItemType infoType;
        public string info;

        public float width;
    }

    /// <summary>
    /// 图文混排组件
    /// </summary>
    public class ImgTxtMixCom
    {
        private static string TAG = "ImgTxtMixCom";
        GComponent listCom = null;
        public GComponent View { get; set; }
        /// <summary>
        /// Measures with the view's "textTemplate" text field and the current _maxWidth, so the
        /// width must be set first, as the constructor does. _itemsData is replaced on each call,
        /// and segments of any type other than Normal or BgWrapped are dropped.
        /// </summary>
        public void TryToParseData(string data)
        {

            TextSplitter splitter = new TextSplitter(View.GetChild("textTemplate").asTextField, _maxWidth);
            splitter.bgPaddingWidth = KEYBLOCK_PADDING_WIDTH;
            List<TextSegment> segments = splitter.SplitText(data);
            this._itemsData = new List<MixItemInfo>();
            for (int i = 0; i < segments.Count; i++)
            {
                if (segments[i].type == SegmentType.Normal)
                {
                    this._itemsData.Add(new MixItemInfo()
                    {
                        infoType = MixItemType.text,
                        info = segments[i].content,
                        width = segments[i].width,
                    });
                }
                else if (segments[i].type == SegmentType.BgWrapped)
                {
                    this._itemsData.Add(new MixItemInfo()
                    {
                        infoType = MixItemType.imageText,
                        info = segments[i].content,
                        width = segments[i].width,
                    });
                }
            }

            Init();
        }
        public int _maxWidth = 690;
        private List<MixItemInfo> _itemsData;

        public List<GComponent> Elements = new List<GComponent>();


        /// <summary>
        /// Each element is LINE_HEIGHT tall, and every finished row moves currentY down by
        /// LINE_HEIGHT + LINE_SPACING, 45 units.
        /// </summary>
        const float LINE_HEIGHT = 40f;
        const float LINE_SPACING = 5f;
        const float ITEM_H_SPACING = 5f;
        const float KEYBLOCK_PADDING_WIDTH = 30f;
        private float _scaleSize = 0f;

        public ImgTxtMixCom(GComponent view, string dataContent, float scaleSize)
        {
            this.View = view;
            this._scaleSize = scaleSize;
            listCom = this.View.GetChild("list").asCom;
            listCom.width *= _scaleSize;
            // Example: a list 700 wide with scaleSize 1 stays 700, and _maxWidth becomes 700 - 20
            // = 680, leaving a 10-unit margin per side.
            _maxWidth = (int)listCom.width - (int)10 * 2;
            TryToParseData(dataContent);
        }
        public void SetData(string dataContent)
        {
            TryToParseData(dataContent);
        }
        public void Init()
        {
            listCom.RemoveChildren();
            float currentX = 0;
            float currentY = 0;
            float maxContentWidth = _maxWidth;

            // 当前行的组件列表
            List<GObject> currentRowItems = new List<GObject>();
            float currentRowWidth = 0;
            // Centers the pending row after removing the one trailing ITEM_H_SPACING that
            // currentRowWidth carries. Example: widths 100 and 200 give 310 - 5 = 305, so with 680
            // available the row starts at x = 187.5. An empty row returns without moving down, so
            // consecutive line breaks add no blank rows.
            Action layoutCurrentRow = () =>
            {
                if (currentRowItems.Count == 0) return;

                // 计算当前行的总宽度（最后一个组件不需要减去间距）
                float totalRowWidth = currentRowWidth - ITEM_H_SPACING;

                // 计算居中偏移量
                float offsetX = Math.Max(0, (maxContentWidth - totalRowWidth) / 2);

                // 设置每个组件的位置
                float tempX = offsetX;
                foreach (var item in currentRowItems)
                {
                    item.x = tempX;
                    tempX += item.width + ITEM_H_SPACING;
                }

                // 换行
                currentY += LINE_HEIGHT + LINE_SPACING;
                currentX = 0;
                currentRowItems.Clear();
                currentRowWidth = 0;
            };
            foreach (var item in _itemsData)
            {
                // A text segment that is exactly a line break only closes the current row; no
                // element is created for it.
                if (item.infoType == MixItemType.text && item.info == Environment.NewLine)
                {
                    layoutCurrentRow();
                    continue;
                }

                // 如果当前行有元素且加上新元素会超过最大宽度，先布局当前行并换行
                if (currentRowItems.Count > 0 && currentRowWidth + item.width > _maxWidth + ITEM_H_SPACING)
                {
                    // Because currentRowWidth includes a trailing gap, the limit _maxWidth +
                    // ITEM_H_SPACING lets widths plus inner gaps reach exactly _maxWidth. Example:
                    // a row at 610 plus an 80-wide item gives 690 > 685, so the row wraps first.
                    // The first item of a row never wraps.
                    layoutCurrentRow();
                }

                GObject element = null;
                var prefix = "ui://Common/";
                switch (item.infoType)
                {
                    //普通文字
                    case MixItemType.text:
                        {
                            element = UIPackage.CreateObjectFromURL(prefix + "SingleText");
                            var title = element.asCom.GetChild("title").asTextField;
                            title.autoSize = AutoSizeType.Both;
                            title.text = item.info;
                            // The element takes the auto-sized text width, not the measured
                            // item.width, so row centering uses the created sizes.
                            element.width = title.width;
                            break;
                        }
                    //加粗文字有底色
                    case MixItemType.imageText:
                        {
                            element = UIPackage.CreateObjectFromURL(prefix + "KeyBlock");
                            var title = element.asCom.GetChild("title").asTextField;
                            title.autoSize = AutoSizeType.Both;
                            title.text = item.info;
                            element.width = title.width + KEYBLOCK_PADDING_WIDTH;
                            title.y = (LINE_HEIGHT - title.height) / 2;
                            break;
                        }
                    default:
                        continue;
                }

                element.height = LINE_HEIGHT;
                // Wrapping is decided before the element is created, so currentY here is already
                // the row the element ends up in.
                element.y = currentY;

                listCom.AddChild(element);

                // 添加到当前行
                currentRowItems.Add(element);
                currentRowWidth += element.width + ITEM_H_SPACING;
            }

            // 布局最后一行
            layoutCurrentRow();
            // A 1-wide, 30-tall graph goes below the last row, and the list height becomes
            // currentY + 30; with two rows that is 90 + 30 = 120.
            GGraph spacing = new GGraph();
            spacing.SetSize(1, KEYBLOCK_PADDING_WIDTH);
            spacing.y = currentY;
            listCom.AddChild(spacing);
            listCom.SetSize(listCom.width, currentY + KEYBLOCK_PADDING_WIDTH);
        }

        //接受通知
        public static readonly string[] ListNotificationInterests =
       {
          //APP暂停
          "APP_PAUSE"
      };
        public void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification() {1}", ImgTxtMixCom.TAG, notification.Name);
        }

        
        // 事件回调
        public System.Action TaskVideoClick;
    }
}
