// Stand-in for the block IDE's text input views (the block IDE is not here): an input that code
// blocks can be inserted into.
namespace IDEGUI
{
    /// <summary>A text input of the IDE's stage or answer area.</summary>
    public class TextInputView
    {
        /// <summary>The input's text.</summary>
        public string text = string.Empty;

        /// <summary>Appends <paramref name="code"/> to the text; false when there is nothing to insert.</summary>
        public bool DiyInsert(string code, string funName)
        {
            if (string.IsNullOrEmpty(code))
            {
                return false;
            }
            text += code;
            return true;
        }
    }
}
