namespace Scripts.Hotfix
{
    /// <summary>
    /// Explicit numbers keep stored or logged states stable.
    /// </summary>
    public enum AppStatus
    {
        /// <summary>No status yet.</summary>
        None = -1,
        LOADING = 0,
        Login = 1,
        Lobby = 2,
        MyWorksView = 3,
        ExtensionsView = 4,
        CreativeSpaceView = 5,
        FreeCreationView = 6,
        WrongQuestionBook = 7,
        ClassCenter_Unit = 8,
        ClassCenter_Chapter = 9,
        InClass = 10,
        InIDE = 11,
        UnitFinish = 12,
        LiveClassList = 13,
        LivingClass = 14,
        LiveReplay = 15,
        DramenixQuestion = 16,
        DramenixExam = 17,
        /// <summary>Loading another account's user info; requests for the old user wait.</summary>
        LoadingUserInfo = 18
    }
}
