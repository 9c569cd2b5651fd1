namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// Names of the notifications the course player's question views send; each is its own name
    /// as a string, so a listener registered under the same constant meets the sender.
    /// </summary>
    public static class NotificationConstants
    {
        /// <summary>The stage's right/wrong state of the question changed.</summary>
        public const string STAGE_ISRIGHT_STATE_CHANGE = "STAGE_ISRIGHT_STATE_CHANGE";
        /// <summary>Asks for the code recorded for the current question.</summary>
        public const string QUESTION_GET_RECORD_CODE = "QUESTION_GET_RECORD_CODE";
        /// <summary>All files of a submission are uploaded to the object store.</summary>
        public const string OSS_FILES_UPLOAD_COMPLETED = "OSS_FILES_UPLOAD_COMPLETED";
        /// <summary>The code similarity check answered.</summary>
        public const string CHECK_SIMILARITY_RESULT = "CHECK_SIMILARITY_RESULT";
        /// <summary>The server took the learning report.</summary>
        public const string SERVER_REPORT_DONE = "SERVER_REPORT_DONE";

        /// <summary>Steps of answering a question.</summary>
        public static class QuestionActions
        {
            /// <summary>Sent just before the "right" state of a question is shown.</summary>
            public const string QUESTION_BEFORE_RIGHT_STATE_SHOW = "QUESTION_BEFORE_RIGHT_STATE_SHOW";
        }
    }
}
