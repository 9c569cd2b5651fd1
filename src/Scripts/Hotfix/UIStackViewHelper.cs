using System;
using System.Collections.Generic;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Opens the pop-ups that stack over an IDE screen. The web user pop-up (the AI tips page
    /// shown when a child leaves a creation) is handed to whoever listens to
    /// <see cref="WebUserPopupRequested"/>; the last request is kept in <see cref="LastWebUserPopup"/>.
    /// </summary>
    public static class UIStackViewHelper
    {
        /// <summary>A request to show the web user pop-up.</summary>
        public class WebUserPopupRequest
        {
            public ScratchViewController.ScratchExitAction BackAction;
            public ScratchViewController.FinishType FinishType;
            public string FileName;
            public string FileContent;
            public bool IsSkip;
            public bool Retry;
            public Dictionary<string, string> NameMap;
            public Dictionary<string, string> ImportAsResMap;
            public Dictionary<string, string> ImportAsInt256Map;
        }

        /// <summary>Raised for each pop-up request.</summary>
        public static event Action<WebUserPopupRequest> WebUserPopupRequested;

        /// <summary>The last pop-up requested (null before the first).</summary>
        public static WebUserPopupRequest LastWebUserPopup { get; private set; }

        public static FSTask OpenWebUserPopup(ScratchViewController.ScratchExitAction backAction, ScratchViewController.FinishType finishType,
            string fileName, string fileContent, bool isSkip, bool retry, Dictionary<string, string> nameMap,
            Dictionary<string, string> importAsResMap, Dictionary<string, string> importAsInt256Map)
        {
            LastWebUserPopup = new WebUserPopupRequest
            {
                BackAction = backAction,
                FinishType = finishType,
                FileName = fileName,
                FileContent = fileContent,
                IsSkip = isSkip,
                Retry = retry,
                NameMap = nameMap,
                ImportAsResMap = importAsResMap,
                ImportAsInt256Map = importAsInt256Map,
            };
            WebUserPopupRequested?.Invoke(LastWebUserPopup);
            return FSTask.CompletedTask;
        }
    }
}
