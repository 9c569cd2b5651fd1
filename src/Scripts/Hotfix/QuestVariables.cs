/*
 * Holds one shared, read-only QuestVariable per key, each created once when the class is first
 * used.
 */
using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The weekly quest's variables that the course start reads or sets.
    /// </summary>
    public static class QuestVariables
    {
        /// <summary>
        /// Each string passed matches its field's name, so renaming only one of them makes the two
        /// differ.
        /// </summary>
        public static readonly QuestVariable HasWatchedTutorialOfLevel = new QuestVariable("HasWatchedTutorialOfLevel");
        public static readonly QuestVariable JigsawResult = new QuestVariable("JigsawResult");
        public static readonly QuestVariable ApplicationId = new QuestVariable("ApplicationId");
        public static readonly QuestVariable TenantId = new QuestVariable("TenantId");
        public static readonly QuestVariable CourseId = new QuestVariable("CourseId");
        public static readonly QuestVariable BranchPathNodeId = new QuestVariable("BranchPathNodeId");
    }
}
