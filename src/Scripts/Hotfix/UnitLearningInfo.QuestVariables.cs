using System;

namespace Scripts.Hotfix
{
    public partial class UnitLearningInfo
    {
        /// <summary>Loads quest variables into the running quest's server variables.</summary>
        public sealed class QuestVariablesController
        {
            /// <summary>Sets every member of the JSON object <paramref name="json"/> (saved quest variables) as a variable.</summary>
            public void LoadVariablesFromMiscellaneousDataString(string json)
            {
                PopVariables.CreateOrUpdateServerVariables(json);
            }
        }

        private static readonly QuestVariablesController _variablesController = new QuestVariablesController();

        /// <summary>Loads saved quest variables into the running quest.</summary>
        public static QuestVariablesController VariablesController
        {
            get { return _variablesController; }
        }

        /// <summary>The running quest's value of <paramref name="variable"/> as a whole number, or null when unset.</summary>
        public static int? GetQuestVariable(QuestVariable variable)
        {
            return PopVariables.GetInt(variable);
        }
    }
}
