// Stand-in for FairyGUI's LineMesh (the UI library is not here): a line along a path; its settings are kept.

namespace FairyGUI
{
    /// <summary>The mesh of a line along a path.</summary>
    public class LineMesh : IMeshFactory
    {
        public GPath path = new GPath();
        public float lineWidth = 2;
        public bool roundEdge;
    }
}
