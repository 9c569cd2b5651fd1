namespace Commands
{
    /// <summary>Commands of the QR-code scanner.</summary>
    public static class QRCode
    {
        /// <summary>Names of the QR-code commands; each value is the constant's own name.</summary>
        public static class CommandName
        {
            /// <summary>Routes a scanned code (body: the code's text) to what it opens.</summary>
            public const string CMD_QR_ROUTE = "CMD_QR_ROUTE";
        }
    }
}
