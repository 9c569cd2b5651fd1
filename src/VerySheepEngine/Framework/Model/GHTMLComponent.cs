namespace VerySheepEngine.Framework.Model
{
    /// <summary>
    /// A component that shows a web page. Its page keeps its load state in <see cref="pageStatus"/>
    /// ("loaded" once the page has set itself up), the name the code IDEs poll the page for.
    /// </summary>
    public class GHTMLComponent
    {
        /// <summary>The page's load state.</summary>
        public string pageStatus;
    }
}
