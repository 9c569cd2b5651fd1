// Stand-in for the block IDE's Hetu.Block.Instructions.QuestStyleList (the block IDE is not here):
// the list of quest window styles.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Hetu.Block.Instructions
{
    /// <summary>Lists the quest styles: name → component URL. The app adds its own through the visitor.</summary>
    public class QuestStyleList : DropListOperation
    {
        /// <summary>Called with the style table each time it is built, to add styles.</summary>
        public static Action<Dictionary<string, string>> questStyleVisitor;

        /// <summary>Builds the style table (the default style plus what the visitor adds).</summary>
        public static Dictionary<string, string> GetStyles()
        {
            var dict = new Dictionary<string, string>();
            dict.Add("default", string.Empty);
            questStyleVisitor?.Invoke(dict);
            return dict;
        }

        public override DropListItem GetDropListItem(IInstructionStack stack)
        {
            var styles = GetStyles();
            return new DropListItem(styles.Keys.ToArray(), styles.Values.ToArray());
        }
    }
}
