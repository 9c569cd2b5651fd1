namespace Scripts.Hotfix.Proxies
{
    /// <summary>
    /// The treasure box count that the learning proxy keeps in the user's cache between server
    /// requests: how many are left and the server's time of the last update, stored as the string
    /// "left,lastUpdateTimestamp".
    /// </summary>
    public class TreasureBoxInfo
    {
        /// <summary>How many treasure boxes are left.</summary>
        public int left;

        /// <summary>The server's time of the last update, in seconds since 1970 (UTC).</summary>
        public int lastUpdateTimestamp;

        /// <summary>Reads "left,lastUpdateTimestamp"; a part that is missing or not a number stays 0.</summary>
        public void FillFromString(string value)
        {
            left = 0;
            lastUpdateTimestamp = 0;
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            string[] parts = value.Split(',');
            if (parts.Length > 0)
            {
                int.TryParse(parts[0].Trim(), out left);
            }
            if (parts.Length > 1)
            {
                int.TryParse(parts[1].Trim(), out lastUpdateTimestamp);
            }
        }

        /// <summary>The cache form, "left,lastUpdateTimestamp".</summary>
        public override string ToString()
        {
            return left + "," + lastUpdateTimestamp;
        }
    }
}
