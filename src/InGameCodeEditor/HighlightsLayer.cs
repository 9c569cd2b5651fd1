/*
 * Draws highlight shapes as children of one container: each AddHighlights call creates a fresh
 * copy of the stored package item, sizes and places it at the given rect and adds it to root,
 * while BuildRect widens a rect by the padding beforehand.
 */
using FairyGUI;
using UnityEngine;

namespace InGameCodeEditor
{
    public class HighlightsLayer
    {
        private GComponent _root;
        public GComponent root { get => _root; }

        private PackageItem _packageItem;
        private Vector2 _padding;
        
        public HighlightsLayer(Vector2 padding) : this(UIPackage.GetItemByURL(UIPackage.GetItemURL("Morton", "dashedRect")), padding)
        {
        }
        
        public HighlightsLayer(PackageItem item, Vector2 padding)
        {
            _packageItem = item;
            _padding = padding;
            _root = UIObjectFactory.NewObject(ObjectType.Component).asCom;
        }

        public void AddHighlights(Rect rect)
        {
            var mc = _packageItem.owner.CreateObject(_packageItem.name);
            mc.width = rect.width;
            mc.height = rect.height;
            mc.x = rect.position.x;
            mc.y = rect.position.y;
            _root.AddChild(mc);
        }
        
        public Rect BuildRect(Rect rect, bool paddingLeft = true, bool paddingRight = true)
        {
            var paddingX = 0f;
            if(paddingLeft)
                paddingX += _padding.x;
            if(paddingRight)
                paddingX += _padding.x;
            
            // With padding (4,2) and rect (10,20,100,16), both sides give (6,18,108,20); left only
            // gives x 6, width 104; right only keeps x 10, width 104; height always grows by twice
            // padding.y.
            return new Rect(rect.position.x - (paddingLeft ? _padding.x : 0), rect.position.y - _padding.y, rect.width + paddingX, rect.height + _padding.y * 2);

        }

        public void Dispose()
        {
            if (_root != null)
            {
                _root.Dispose();
                _root = null;
            }
        }
    }
}
