
/*
 * Gathers the data of one answer submission through the nested Builder and packs it into an
 * AnswerBuildParam: the project and capture URLs, the save type, the run and retry counts,
 * correctness, error details, the block count, and extra project JSON with its MD5. Callers start
 * with Builder.NewBuilder, chain setters that each return the same builder, then call Build. The
 * outer constructor is private, so Build is how an instance gets made. Setters only store values,
 * except SetCommitEventType, which can also change the save type, so the order of calls matters.
 * Build reads the builder's current fields, so one builder can produce several results.
 */
namespace Scripts.Hotfix {
    public partial class AnswerBuildParam {
        /// <summary>
        /// Unlike the other properties, this one has a public setter, so the URL can still be
        /// replaced after Build.
        /// </summary>
        public string ProjectUrl { get; set; }
        public string CaptureUrl { get; private set; }
        public int SaveType { get; private set; }
        public int RunTimes { get; private set; }
        public int IsRight { get; private set; }
        public string ErrorInfo { get; private set; }
        public string ErrorType { get; private set; }
        public int BlockCnt { get; private set; }
        public string projectExtendJson { get; private set; }
        public string projectExtendJsonMD5 { get; private set; }
        public CodeCommonInfo codeCommonInfo { get; private set; }
        public Dravilix.Morton3D.Player.EventBuilder.EventType CommitEventType { get; private set; }
        /// <summary>How many times the run was retried before this answer.</summary>
        public int RetryTimes { get; private set; }
        /// <summary>The app's outcome code for the run (an AchievementCodeEnum value).</summary>
        public int AppErrCode { get; private set; }

        #region Builder

        /// <summary>
        /// Private so that only code inside this class, such as the nested Builder, can create
        /// instances and fill the private setters.
        /// </summary>
        private AnswerBuildParam() {
            // 真正构建对象的地方放在 Builder 中
        }

        // Builder 类, 负责对象的建造
        public partial class Builder {
            /// <summary>
            /// These defaults reach the built object unchanged when the matching setter is never
            /// called: -1 for save type and correctness, empty strings for error text and type, and
            /// zero blocks.
            /// </summary>
            private int _saveType = -1, _isRight = -1;
            private string _errorInfo = string.Empty;
            private string _errorType = string.Empty;
            private int _blockCnt = 0;
            private string _projectUrl;
            private string _captureUrl;
            private int _runTimes;
            private Dravilix.Morton3D.Player.EventBuilder.EventType _eventType;
            private string _editableData;
            private string _editableDataMD5;
            private CodeCommonInfo _codeCommonInfo;
            private string _aiSesssionIds;
            private int _retryTimes;
            private int _appErrCode;
            // Values for SetSaveType and SetIsRight (1 right, 0 wrong; -1 is "not set").
            public const int SaveType1 = 1;
            public const int SaveType3 = 3;
            public const int SaveType4 = 4;
            public const int RunTypeRight = 1;
            public const int RunTypeError = 0;

            /// <summary>
            /// These read-only views let callers check what has been set so far before calling
            /// Build.
            /// </summary>
            public string EditableData => _editableData;
            public int IsRight => _isRight;
            public int SaveType => _saveType;
            public string ErrorType => _errorType;
            public int BlockCnt => _blockCnt;
            public string ProjectUrl => _projectUrl;
            /// <summary>
            /// Every SetCommitEventType call sets this to true, even one that passes the same type
            /// again; nothing here resets it.
            /// </summary>
            public bool EventTypeUpdated { get; private set; }

            /// <summary>True once the answer of this builder has been committed.</summary>
            public bool IsCommitted { get; set; }

            /// <summary>The learner's front code sent with the answer.</summary>
            public string FrontData { get; private set; }

            public Builder SetRetryTimes(int retryTimes) {
                _retryTimes = retryTimes;
                return this;
            }

            public Builder SetAppErrCode(int appErrCode) {
                _appErrCode = appErrCode;
                return this;
            }

            public Builder SetFrontData(string frontData) {
                FrontData = frontData;
                return this;
            }

            public Builder SetEditableData(string editableData, string editableDataMD5,
                CodeCommonInfo codeCommon = null) {
                _editableData = editableData;
                _editableDataMD5 = editableDataMD5;
                _codeCommonInfo = codeCommon;
                return this;
            }

            /// <summary>
            /// Turns a null error text into "" for readers, but Build copies the raw field, so
            /// ErrorInfo in the result can still be null after SetErrorInfo(null).
            /// </summary>
            public string GetErrorInfo =>string.IsNullOrEmpty(_errorInfo)?"":_errorInfo;

            public Builder SetRunErrorType(Dravilix.Morton3D.Player.EventBuilder.RunCodeErrorType errorType) {
                // RunCodeErrorType.None becomes an empty string; any other value is stored by its
                // enum name via ToString.
                _errorType = errorType == Dravilix.Morton3D.Player.EventBuilder.RunCodeErrorType.None ? "" : errorType.ToString();
                return this;
            }

            public Builder SetCodeBlockCount(int count) {
                _blockCnt = count;
                return this;
            }

            public Builder SetCodeBlockCount(string codes) {
                // Derives the count from the code text through PythonSoftUtil.GetStringLineCount,
                // replacing any value set by the int overload.
                _blockCnt = PythonSoftUtil.GetStringLineCount(codes);
                return this;
            }



            public Builder SetProjectUrl(string projectUrl) {
                _projectUrl = projectUrl;
                return this;
            }

            public Builder SetCaptureUrl(string captureUrl) {
                _captureUrl = captureUrl;
                return this;
            }

            public Builder SetSaveType(int saveType) {
                _saveType = saveType;
                return this;
            }

            public Builder SetRunTimes(int runTimes) {
                _runTimes = runTimes;
                return this;
            }

            public Builder SetIsRight(int isRight) {
                _isRight = isRight;
                return this;
            }

            public Builder SetErrorInfo(string errorInfo) {
                _errorInfo = errorInfo;
                return this;
            }


            public Builder SetCommitEventType(Dravilix.Morton3D.Player.EventBuilder.EventType eventType) {
                EventTypeUpdated = true;
                _eventType = eventType;
                // An AutoSave commit forces the save type to 1, the same as SaveType1, overwriting
                // an earlier SetSaveType; a SetSaveType call made afterwards wins again. For
                // example, SetSaveType(3) then SetCommitEventType(AutoSave) builds with SaveType
                // 1.
                if (_eventType == Dravilix.Morton3D.Player.EventBuilder.EventType.AutoSave) {
                    _saveType = 1;
                }

                return this;
            }

            public static Builder NewBuilder() {
                return new Builder();
            }

            /// <summary>
            /// Copies the stored fields into a new object, taking codeCommonInfo from
            /// SetEditableData; each call yields a separate instance.
            /// </summary>
            public AnswerBuildParam Build() {
                return new AnswerBuildParam() {
                    ProjectUrl = _projectUrl,
                    CaptureUrl = _captureUrl,
                    SaveType = _saveType,
                    RunTimes = _runTimes,
                    RetryTimes = _retryTimes,
                    AppErrCode = _appErrCode,
                    IsRight = _isRight,
                    ErrorInfo = _errorInfo,
                    CommitEventType = _eventType,
                    projectExtendJson = _editableData,
                    projectExtendJsonMD5 = _editableDataMD5,
                    ErrorType = _errorType,
                    BlockCnt = _blockCnt,
                    codeCommonInfo = _codeCommonInfo
                };
            }
            /// <summary>
            /// Works like Build() except that codeCommonInfo comes from the argument, ignoring any
            /// value given to SetEditableData.
            /// </summary>
            public AnswerBuildParam Build(CodeCommonInfo codeCommonInfo) {
                return new AnswerBuildParam() {
                    ProjectUrl = _projectUrl,
                    CaptureUrl = _captureUrl,
                    SaveType = _saveType,
                    RunTimes = _runTimes,
                    RetryTimes = _retryTimes,
                    AppErrCode = _appErrCode,
                    IsRight = _isRight,
                    ErrorInfo = _errorInfo,
                    CommitEventType = _eventType,
                    projectExtendJson = _editableData,
                    projectExtendJsonMD5 = _editableDataMD5,
                    ErrorType = _errorType,
                    BlockCnt = _blockCnt,
                    codeCommonInfo = codeCommonInfo
                };
            }
        }

        #endregion
    }
}
