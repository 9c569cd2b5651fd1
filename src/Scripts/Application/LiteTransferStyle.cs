namespace Scripts.Application
{
    /// <summary>
    /// Style of the hardware compile/download popup while code is sent to a board (the "style"
    /// of EVT_ONLINE_COMPILE_STYLE). The values are the popup's style pages: 0 loading without
    /// buttons, 1 network (link) failure, 4 error.
    /// </summary>
    public enum LiteTransferStyle : short
    {
        /// <summary>Sending, with progress.</summary>
        Transfering = 0,
        /// <summary>Checking the code's text before sending.</summary>
        CheckingText = 0,
        /// <summary>The link to the board failed during the transfer.</summary>
        TransferFailed = 1,
        /// <summary>The board or the server refused the code.</summary>
        TransferError = 4,
        /// <summary>The code file is too large for the board.</summary>
        FileTooLarge = 4
    }
}
