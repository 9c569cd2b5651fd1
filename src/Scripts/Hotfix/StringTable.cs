using System.Collections.Generic;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The app's texts by table and key; a key with no text of its own here gives the app's
    /// translated text of the key (I18NEx), which is the key itself when it has none.
    /// </summary>
    public class StringTable
    {
        public const string DefaultTable = "StringCommon";

        private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

        public string this[string key] => this[DefaultTable, key];

        public string this[string table, string key]
        {
            get { return _texts.TryGetValue(table + "/" + key, out string text) ? text : key.Str(); }
        }
    }
}
