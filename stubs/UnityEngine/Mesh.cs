// Stand-in for Unity's UnityEngine.Mesh (the engine is not here): vertices, normals, UVs and
// per-submesh triangles kept in memory; bounds and CombineMeshes are computed for real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Geometry: vertices and triangles.</summary>
    public sealed class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private Vector3[] normalArray = new Vector3[0];
        private Vector2[] uvArray = new Vector2[0];
        private Color[] colorArray = new Color[0];
        private List<int[]> subMeshes = new List<int[]> { new int[0] };

        internal override Object CloneObject()
        {
            Mesh copy = (Mesh)base.CloneObject();
            copy.subMeshes = new List<int[]>(subMeshes);
            return copy;
        }

        public Vector2[] uv
        {
            get { return (Vector2[])uvArray.Clone(); }
            set { uvArray = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        public int vertexCount
        {
            get { return vertexArray.Length; }
        }

        public int subMeshCount
        {
            get { return subMeshes.Count; }
            set
            {
                while (subMeshes.Count < value)
                {
                    subMeshes.Add(new int[0]);
                }
                if (value >= 0 && subMeshes.Count > value)
                {
                    subMeshes.RemoveRange(value, subMeshes.Count - value);
                }
            }
        }

        public Bounds bounds
        {
            get
            {
                if (vertexArray.Length == 0)
                {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                Bounds b = new Bounds(vertexArray[0], Vector3.zero);
                foreach (Vector3 v in vertexArray)
                {
                    b.Encapsulate(v);
                }
                return b;
            }
        }

        public void Clear()
        {
            vertexArray = new Vector3[0];
            normalArray = new Vector3[0];
            uvArray = new Vector2[0];
            colorArray = new Color[0];
            subMeshes = new List<int[]> { new int[0] };
        }

        /// <summary>
        /// Builds this mesh from the given submeshes: their vertices (transformed by each matrix when
        /// asked), UVs and normals are appended, and their triangles become one submesh or one each.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            List<Vector3> verts = new List<Vector3>();
            List<Vector3> norms = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<int[]> subs = new List<int[]>();
            List<int> merged = new List<int>();
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null)
                {
                    continue;
                }
                int offset = verts.Count;
                foreach (Vector3 v in m.vertexArray)
                {
                    // Only the positions go through the matrix; the normals below are copied
                    // unchanged, whereas Unity's CombineMeshes also transforms normals and
                    // tangents when useMatrices is true.
                    verts.Add(useMatrices ? ci.transform.MultiplyPoint3x4(v) : v);
                }
                for (int i = 0; i < m.vertexArray.Length; i++)
                {
                    norms.Add(i < m.normalArray.Length ? m.normalArray[i] : Vector3.zero);
                    uvs.Add(i < m.uvArray.Length ? m.uvArray[i] : Vector2.zero);
                }
                int[] tris = ci.subMeshIndex < m.subMeshes.Count ? m.subMeshes[ci.subMeshIndex] : new int[0];
                int[] shifted = new int[tris.Length];
                for (int i = 0; i < tris.Length; i++)
                {
                    shifted[i] = tris[i] + offset;
                }
                if (mergeSubMeshes)
                {
                    merged.AddRange(shifted);
                }
                else
                {
                    subs.Add(shifted);
                }
            }
            vertexArray = verts.ToArray();
            normalArray = norms.ToArray();
            uvArray = uvs.ToArray();
            // Vertex colours of the inputs are always dropped here, while Unity's CombineMeshes
            // carries them into the combined mesh.
            colorArray = new Color[0];
            subMeshes = mergeSubMeshes ? new List<int[]> { merged.ToArray() } : subs;
            if (subMeshes.Count == 0)
            {
                subMeshes.Add(new int[0]);
            }
        }
    }
}
