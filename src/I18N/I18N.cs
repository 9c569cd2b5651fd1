namespace I18N
{
    /// <summary>The app's named strings.</summary>
    public static class I18N
    {
        /// <summary>Named strings; each member's name is the text (e.g. a request field's key).</summary>
        public enum string_list
        {
            /// <summary>The user id field of a class request.</summary>
            UserID,

            /// <summary>The class hour field of a class request.</summary>
            ClassHour,
        }
    }
}
