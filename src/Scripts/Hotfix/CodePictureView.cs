using System.Collections.Generic;
using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The picture panel over a code IDE: it shows one kind of picture (<see cref="PictureType"/>)
    /// with its data, e.g. the error printed by a failed test.
    /// </summary>
    public class CodePictureView
    {
        private readonly GComponent _view;

        /// <summary>The kind shown last, or -1.</summary>
        public int CurrentType { get; private set; } = -1;

        /// <summary>The data shown last.</summary>
        public Dictionary<string, object> CurrentData { get; private set; }

        /// <summary>The stage mode the picture was shown in (e.g. StageProxy.STAGE_ISDEBUG).</summary>
        public string CurrentMode { get; private set; }

        public CodePictureView(GComponent view)
        {
            _view = view;
        }

        /// <summary>Shows the picture of kind <paramref name="type"/> with <paramref name="data"/>.</summary>
        public void SetPictureViewData(int type, Dictionary<string, object> data, string mode)
        {
            CurrentType = type;
            CurrentData = data;
            CurrentMode = mode;
            if (_view == null)
                return;
            _view.visible = true;
            Controller ctrl = _view.GetController("type");
            if (ctrl != null && type >= 0 && type < ctrl.pageCount)
                ctrl.selectedIndex = type;
            if (data != null && data.TryGetValue("printError", out object error))
            {
                GObject text = _view.GetChild("printError");
                if (text != null)
                    text.text = error?.ToString() ?? string.Empty;
            }
            if (data != null && data.TryGetValue("testDes", out object des))
            {
                GObject text = _view.GetChild("testDes");
                if (text != null)
                    text.text = des?.ToString() ?? string.Empty;
            }
        }
    }
}
