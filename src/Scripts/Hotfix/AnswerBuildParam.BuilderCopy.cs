namespace Scripts.Hotfix
{
    public partial class AnswerBuildParam
    {
        /// <summary>A new builder that starts from the values of <paramref name="source"/>.</summary>
        public static Builder NewBuilderFrom(Builder source)
        {
            return Builder.CopyOf(source);
        }

        public partial class Builder
        {
            private string _projectMd5;

            /// <summary>The MD5 of the project file set with SetProjectMd5.</summary>
            public string ProjectMD5 => _projectMd5;

            /// <summary>True once CommitForcely asked that the answer be committed whatever its state.</summary>
            public bool IsForceCommit { get; private set; }

            public Builder SetProjectMd5(string md5)
            {
                _projectMd5 = md5;
                return this;
            }

            /// <summary>Sets the extended judge data (a JSON text) sent with the answer.</summary>
            public Builder SetExtendJson(string extendJson)
            {
                _editableData = extendJson;
                return this;
            }

            /// <summary>Sets the MD5 of the extended judge data.</summary>
            public Builder SetExMD5(string md5)
            {
                _editableDataMD5 = md5;
                return this;
            }

            public Builder SetBlockCount(int count)
            {
                _blockCnt = count;
                return this;
            }

            /// <summary>
            /// Marks the answer to be committed even though building it failed, with the given
            /// save kind; it counts as not yet committed.
            /// </summary>
            public Builder CommitForcely(int saveType)
            {
                _saveType = saveType;
                IsForceCommit = true;
                IsCommitted = false;
                return this;
            }

            internal static Builder CopyOf(Builder source)
            {
                var copy = new Builder();
                if (source == null)
                {
                    return copy;
                }

                copy._saveType = source._saveType;
                copy._isRight = source._isRight;
                copy._errorInfo = source._errorInfo;
                copy._errorType = source._errorType;
                copy._blockCnt = source._blockCnt;
                copy._projectUrl = source._projectUrl;
                copy._captureUrl = source._captureUrl;
                copy._runTimes = source._runTimes;
                copy._eventType = source._eventType;
                copy.EventTypeUpdated = source.EventTypeUpdated;
                copy._editableData = source._editableData;
                copy._editableDataMD5 = source._editableDataMD5;
                copy._codeCommonInfo = source._codeCommonInfo;
                copy._aiSesssionIds = source._aiSesssionIds;
                copy._retryTimes = source._retryTimes;
                copy._appErrCode = source._appErrCode;
                copy.FrontData = source.FrontData;
                copy._projectMd5 = source._projectMd5;
                return copy;
            }
        }
    }
}
