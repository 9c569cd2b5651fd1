// Stand-in for FairyGUI's IMeshFactory (the UI library is not here): what builds a display node's mesh (nothing is drawn).
namespace FairyGUI
{
    /// <summary>Builds the mesh of a node.</summary>
    public interface IMeshFactory
    {
    }
}
