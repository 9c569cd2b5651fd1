using System;
using System.Collections.Generic;
using System.Threading;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Members of the C++ IDE controller that its pieces use but that no piece declares.
    /// </summary>
    public partial class CppNewCodeViewController
    {
        /// <summary>The player-side proxy of the C++ course (request URLs of the code services).</summary>
        private CppNewPlayerProxy _cppNewPlayerProxy = new CppNewPlayerProxy();

        /// <summary>Screen class type of the current lesson, sent with homework drafts.</summary>
        private int _currentScreenClassType;

        /// <summary>True while the submission was started by hand rather than by the lesson flow.</summary>
        private bool isManulWork;

        /// <summary>
        /// Called when a homework submission ends: (success, message kind, message index).
        /// </summary>
        private Action<bool, string, int> _submitHomeWorkCommitDelegate;

        /// <summary>The bridge to the web IDE page (submit label, work commit).</summary>
        private CppNewIdeBridge _cppNewIdeBridge = new CppNewIdeBridge();

        private CancellationTokenSource _codeDataPollingTokenSource;

        /// <summary>
        /// Stops the code-data polling loop, if one runs.
        /// </summary>
        private void StopCodeDataPolling()
        {
            if (_codeDataPollingTokenSource == null)
            {
                return;
            }
            _codeDataPollingTokenSource.Cancel();
            _codeDataPollingTokenSource.Dispose();
            _codeDataPollingTokenSource = null;
        }

        /// <summary>
        /// Local explanation of a C++ error when the translate service fails: the error's own text
        /// as info, no advice. Null when there is no text.
        /// </summary>
        private FSTask<CppErrorExplain> GetParserResultByCPPErrorType(CPPNewErrorInfo errorInfo)
        {
            CppErrorExplain explain = null;
            string text = errorInfo == null ? null : errorInfo.ErrorContent;
            if (!string.IsNullOrEmpty(text))
            {
                explain = new CppErrorExplain { Info = text, Adv = string.Empty };
            }
            return FSTask.FromResult(explain);
        }
    }
}
