using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A variable of a weekly quest that the server keeps for the learner, by name.
    /// </summary>
    public class QuestVariable
    {
        /// <summary>The prefix of a quest variable's full name.</summary>
        public const string Prefix = "quest.";

        /// <summary>The variable's name on the server.</summary>
        public string Name { get; private set; }

        /// <summary>The name it is kept under in a player state ("quest." and the name).</summary>
        public string FullName
        {
            get { return Prefix + Name; }
        }

        public QuestVariable(string name)
        {
            Name = name;
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
