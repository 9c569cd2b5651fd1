/*
 * Lists three types, 0 to 2: Text2Text, IntelligentAgent and Text2Image.
 */
namespace Scripts.Hotfix
{
    public enum ArgcType
    {
        Text2Text = 0,
        IntelligentAgent = 1,
        Text2Image = 2
    }
}
