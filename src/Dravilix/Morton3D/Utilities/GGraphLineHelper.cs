using FairyGUI;
using UnityEngine;

namespace Dravilix.Morton3D.Utilities
{
    /// <summary>Draws straight lines as graph objects.</summary>
    public static class GGraphLineHelper
    {
        /// <summary>
        /// Adds to <paramref name="layer"/> a straight line with round ends from (x1, y1) to
        /// (x2, y2), in the layer's coordinates, and gives the graph that draws it.
        /// </summary>
        public static GGraph DrawLine(GComponent layer, float x1, float y1, float x2, float y2, Color color, float width)
        {
            GGraph graph = new GGraph();
            layer.AddChild(graph);
            graph.color = color;
            LineMesh mesh = graph.shape.graphics.GetMeshFactory<LineMesh>();
            mesh.lineWidth = width;
            mesh.roundEdge = true;
            mesh.path.Create(new GPathPoint(new Vector3(x1, y1), GPathPoint.CurveType.Straight),
                new GPathPoint(new Vector3(x2, y2), GPathPoint.CurveType.Straight));
            graph.shape.graphics.SetMeshDirty();
            return graph;
        }
    }
}
