namespace Scripts.Hotfix
{
    /// <summary>
    /// The common fields an IDE answer carries to the server, all as text (numbers and on/off
    /// flags included). Built directly or through <see cref="CreateBuilder"/>.
    /// </summary>
    public class AnswerCommonInfo
    {
        public string ActionType;
        public string PythonSoftType;
        public string IsLocalCheck;
        public string IsTextConversion;
        public string IsCollection;
        public int IsOpenedFirstCode;
        public string AttampCount;
        public string ActualCode;
        public string CodeAnalyze;
        public string PracticeType;
        public string ExtraParams;
        public string VariableDump;

        public static Builder CreateBuilder()
        {
            return new Builder();
        }

        /// <summary>Sets the fields one by one; <see cref="Build"/> hands back a copy.</summary>
        public class Builder
        {
            private readonly AnswerCommonInfo _info = new AnswerCommonInfo();

            public Builder SetActionType(string value) { _info.ActionType = value; return this; }
            public Builder SetPythonSoftType(string value) { _info.PythonSoftType = value; return this; }
            public Builder SetIsLocalCheck(string value) { _info.IsLocalCheck = value; return this; }
            public Builder SetIsTextConversion(string value) { _info.IsTextConversion = value; return this; }
            public Builder SetIsCollection(string value) { _info.IsCollection = value; return this; }
            public Builder SetIsOpenedFirstCode(int value) { _info.IsOpenedFirstCode = value; return this; }
            public Builder SetAttampCount(string value) { _info.AttampCount = value; return this; }
            public Builder SetActualCode(string value) { _info.ActualCode = value; return this; }
            public Builder SetCodeAnalyze(string value) { _info.CodeAnalyze = value; return this; }

            public AnswerCommonInfo Build()
            {
                return (AnswerCommonInfo)_info.MemberwiseClone();
            }
        }
    }
}
