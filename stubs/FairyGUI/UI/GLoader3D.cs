// Stand-in for FairyGUI's GLoader3D (the UI library is not here): holds a 3D or skeleton object
// (a GameObject) inside the UI; nothing is drawn.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>A UI object that wraps an engine object (a Spine or 3D model).</summary>
    public class GLoader3D : GObject
    {
        private string _url;
        public bool autoSize;
        public bool playing = true;
        public int frame;

        public string url
        {
            get { return _url; }
            set { _url = value; }
        }

        public override string icon
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>The wrapped engine object, or null.</summary>
        public GameObject wrapTarget { get; private set; }

        /// <summary>Wraps an engine object (with its size in the UI).</summary>
        public void SetWrapTarget(GameObject gameObject, bool cloneMaterial, int width, int height)
        {
            wrapTarget = gameObject;
            if (autoSize && width > 0 && height > 0)
            {
                SetSize(width, height);
            }
        }

        public override void Dispose()
        {
            wrapTarget = null;
            base.Dispose();
        }
    }
}
