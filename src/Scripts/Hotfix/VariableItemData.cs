/*
 * A plain, mutable record of key, name, type and value strings, with flags, a depth, a suffix and
 * an index, and no behaviour of its own.
 */
namespace Scripts.Hotfix
{
    public class VariableItemData
    {
        public string Key;
        public string Name;
        public string Type;
        public string Value;
        public bool isexpand;
        public bool IsMonitor;
        public int Deepth;
        public string NameSuffix;
        public bool showNewVarAnim;
        public int index;

        public VariableItemData()
        {
        }
    }
}
