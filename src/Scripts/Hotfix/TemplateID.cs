namespace Scripts.Hotfix
{
    /// <summary>
    /// Course templates of the C++ subject's hardware categories (course category 22, 23 and 24).
    /// The server's template ids are not known here; the members keep their natural order.
    /// </summary>
    public enum TemplateID
    {
        ARDuino,
        Handle,
        ArtificialCore
    }
}
