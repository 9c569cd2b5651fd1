/*
 * Pairs a screen rectangle with a callback, storing both exactly as they are passed to the
 * constructor.
 */
using ScratchIDE.Proxy;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class ClickAction
    {
        public Rect rect;
        public System.Action action;

        public ClickAction(Rect rect, System.Action action)
        {
            this.rect = rect;
            this.action = action;
        }
    }
}
