using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The saved form of a creation-IDE question's code (a study report or a code file). Version
    /// 128 holds the code as Base64 in <see cref="code"/>, zipped when <see cref="zIPSwitch"/> is set.
    /// </summary>
    [Serializable]
    public class CttCreationIDEQuestionViewTemplate
    {
        /// <summary>Format version; 128 is the Base64 form.</summary>
        public int version;

        /// <summary>Whether <see cref="code"/> was zipped before Base64.</summary>
        public bool zIPSwitch;

        /// <summary>The student's code (Base64 in version 128, plain text otherwise).</summary>
        public string code;

        /// <summary>How the restorer reads the buffer; -1 when unknown.</summary>
        public int bufferType = -1;
    }
}
