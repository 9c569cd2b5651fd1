namespace Scripts.Hotfix
{
    /// <summary>A piece of code to download to a board, for one question of one unit.</summary>
    public class block_info
    {
        /// <summary>The unit (chapter) id; 0 with <see cref="Question_id"/> 0 is the default entry.</summary>
        public int Unit_id;

        /// <summary>The question (courseware) id.</summary>
        public int Question_id;

        /// <summary>The code.</summary>
        public string Strs;

        /// <summary>The board's MAC address.</summary>
        public string Mac;
    }
}
