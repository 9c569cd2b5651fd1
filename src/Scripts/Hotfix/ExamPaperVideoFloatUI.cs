/*
 * Creates a floating card from the Exam package and adds it to the parent container of the given
 * object. The card sits at that object's horizontal centre and top edge, with sorting order 10. It
 * shows an image loaded from a URL. Clicking the background runs the background callback; clicking
 * close runs the close callback and then disposes the card. Both callbacks are read at click time,
 * so they can be set after construction.
 */
using System;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class ExamPaperVideoFloatUI
    {
        private GObject root;
        private GObject parent;
        private GLoader _imgLoader;
        private GTextField _txtTitle;
        private GButton _btnClose;
        private GLoader _bgLoader;
        private Action closeClick;
        private Action bgClick;

        public ExamPaperVideoFloatUI(GObject p)
        {
            this.parent = p;
            root = UIPackage.CreateObject("Exam", "ExamPaperVideoFloatUI");
            // The card is added next to p, not inside it, so p's x and y are in the same
            // coordinate space as the card.
            p.asCom.parent.AddChild(root);
            root.sortingOrder = 10;

            // For a parent at x 100 with width 400, the card's left edge goes to 300.
            root.x = parent.x + parent.width / 2;
            root.y = parent.y;
            
            _btnClose = root.asCom.GetChild("closeBtn").asButton;
            _txtTitle = root.asCom.GetChild("title").asTextField;
            _bgLoader = root.asCom.GetChild("bg").asLoader;
            _imgLoader = root.asCom.GetChild("pic").asLoader;
            _btnClose.onClick.Set(() =>
            {
                closeClick?.Invoke();
                // Closing disposes root, so this instance has no view left afterwards.
                Dispose();
            });
            _bgLoader.onClick.Set(() =>
            {
                bgClick?.Invoke();
            });
        }

        public void Dispose()
        {
            root.Dispose();
        }

        public void SetVideoImage(string url)
        {
            _imgLoader.url = url;
        }

        public void SetClickBgCallBack(Action c)
        {
            this.bgClick = c;
        }

        public void SetClickCloseCallBack(Action c)
        {
            this.closeClick = c;
        }

    }
}
