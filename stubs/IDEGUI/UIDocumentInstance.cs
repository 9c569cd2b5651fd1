// Stand-in for the block IDE's UI document (the block IDE is not here): the one document of the
// IDE's own UI and its root element.
namespace IDEGUI
{
    /// <summary>The one document of the IDE's own UI; none exists until <see cref="Instance"/> is read.</summary>
    public class UIDocumentInstance
    {
        /// <summary>The document, or null while none was made.</summary>
        public static UIDocumentInstance InstanceCanBeNull { get; private set; }

        /// <summary>The document, made on first use.</summary>
        public static UIDocumentInstance Instance
        {
            get
            {
                if (InstanceCanBeNull == null)
                {
                    InstanceCanBeNull = new UIDocumentInstance();
                }
                return InstanceCanBeNull;
            }
        }

        /// <summary>The root element of the document, which receives command events.</summary>
        public readonly UIRootElement root = new UIRootElement();
    }
}
