namespace Commands
{
    /// <summary>
    /// Names of the commands that the start-up registers or sends. Each value is the constant's
    /// own name, the same string that <c>HotEvents</c>, <c>Scratch2DEvents</c> and the senders
    /// use, so a command registered under one of these is reached by either.
    /// </summary>
    public static class CommandName
    {
        /// <summary>Opens free creation with a question template.</summary>
        public const string CMD_ENTER_FREE_CREATION = "CMD_ENTER_FREE_CREATION";

        /// <summary>Runs the correction of a 3D creation homework (launch mode).</summary>
        public const string CMD_RUN_SCRACTCH3D_HOMEWORK_CORRECTION = "CMD_RUN_SCRACTCH3D_HOMEWORK_CORRECTION";

        /// <summary>Sent once a scene has been initialized.</summary>
        public const string Command_AfterInitializeScene = "Command_AfterInitializeScene";

        /// <summary>Opens a course directly (launch mode).</summary>
        public const string CMD_PREPARE_COURSE = "CMD_PREPARE_COURSE";

        /// <summary>Opens a Scratch 3 project for preview (launch mode).</summary>
        public const string CMD_PREVIEW_SB3 = "CMD_PREVIEW_SB3";

        /// <summary>Previews a single course object from the editor (launch mode).</summary>
        public const string CMD_PREW_MORTON = "CMD_PREW_MORTON";

        /// <summary>Enters the lobby (body: object[] { bool skipLogin }).</summary>
        public const string CMD_ENTER_LOBBY = "CMD_ENTER_LOBBY";
    }
}
