/*
 * Question code template whose type, display text, content and description all start as empty
 * strings.
 */
namespace Scripts.Hotfix
{
    public class CPPNewCodeTemplate : CodeCommonTemplate
    { 
        public CPPNewCodeTemplate()
        {
            this.codeTemplateType = "";
            this.showText = "";
            this.content = "";
            this.description = "";
        }
    }
}
