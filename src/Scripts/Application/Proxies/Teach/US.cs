namespace Scripts.Application.Proxies.Teach
{
    /// <summary>The user's stored data (names of its groups).</summary>
    public static class US
    {
        /// <summary>The groups the user's data is kept in.</summary>
        public static class DATA_GROUP
        {
            public const string HOMEWORK = "homework";
        }
    }
}
