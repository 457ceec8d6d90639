/*
 * Builds a sphere mesh by subdividing the six faces of a cube into Tesselation × Tesselation
 * vertex grids and pushing every vertex out to Radius. Generate fills the vertex, normal and UV
 * arrays one face at a time through Tesselate, then builds matching triangle indices with
 * GenerateIndices. Both rely on face f owning the vertices from f·side² up to (f+1)·side².
 * Generate reuses one Mesh and adds a MeshFilter and MeshRenderer if they are missing.
 */
using System;
using UnityEngine;

namespace PlanetSphere
{
    public class GenerateSphere : MonoBehaviour
    {
        public Material Material;
        private Mesh mesh;

        public float Radius = 1.0f;

        /// <summary>
        /// The lower bound of 2 keeps side - 1 non-zero in Tesselate; at 100 the mesh has 6 × 100 ×
        /// 100 = 60000 vertices, inside the 16-bit index range.
        /// </summary>
        [Range(2, 100)]
        public int Tesselation = 16;
        private const int NUM_SIDES = 6;
        private const int INDICES_PER_QUAD = 6;
        private static readonly Vector3[] corners = new Vector3[8] {
            new Vector3(-1,  1, -1).normalized,
            new Vector3( 1,  1, -1).normalized,
            new Vector3(-1, -1, -1).normalized,
            new Vector3( 1, -1, -1).normalized,
            new Vector3(-1,  1,  1).normalized,
            new Vector3( 1,  1,  1).normalized,
            new Vector3(-1, -1,  1).normalized,
            new Vector3( 1, -1,  1).normalized
        };

        // Start is called before the first frame update
        void Start()
        {
        }

        /// <summary>
        /// Writes one face's side × side grid starting at offset: each point on the flat cube face
        /// is normalised to give the normal, then scaled by Radius, so the scale of p0, u0 and v0
        /// cancels out. Edge vertices are duplicated across faces rather than shared.
        /// </summary>
        private void Tesselate(int offset, Vector3[] p, Vector3[] n, Vector2[] uv, Vector3 p0, Vector3 u0, Vector3 v0)
        {
            int side = Tesselation;
            for (int y = 0; y < side; y++)
            {
                float v = (float)y / (side - 1);
                for (int x = 0; x < side; x++)
                {
                    int i = offset + x + y * side;
                    float u = (float)x / (side - 1);
                    p[i] = p0 + u0 * u + v0 * v;
                    n[i] = p[i].normalized;
                    p[i] = n[i] * Radius;

                    // Spherical UV from the normal: atan2 gives longitude in [-π, π] and asin
                    // gives latitude in [-π/2, π/2], both mapped to [0, 1]; (1,0,0) gives (0.5,
                    // 0.5) and (0,1,0) gives v = 1.
                    float uu = 0.5f + Mathf.Atan2(n[i].z, n[i].x) / (2.0f * Mathf.PI);
                    float vv = 0.5f + Mathf.Asin(n[i].y) / Mathf.PI;
                    uv[i] = new Vector2(uu, vv);
                }
            }
        }

        /// <summary>
        /// Emits two triangles per grid cell, six indices each, in the same per-face blocks that
        /// Tesselate fills.
        /// </summary>
        private void GenerateIndices(int[] indices)
        {
            var side = Tesselation;
            var sqSide = side * side;
            var side1 = side - 1;
            var sqSide1 = side1 * side1;
            for (var f = 0; f < NUM_SIDES; f++)
            {
                // With Tesselation 16, face 1 starts at index 1 × 225 × 6 = 1350 and at vertex
                // 256, so its first cell yields (273, 272, 256) and (256, 257, 273).
                var indexOffset = f * sqSide1 * INDICES_PER_QUAD;
                var vertexOffset = f * sqSide;
                for (var y = 0; y < side1; y++)
                {
                    var indexRowOffset = indexOffset + y * side1 * INDICES_PER_QUAD;
                    var vertexRowOffset = vertexOffset + y * side;
                    for (var x = 0; x < side1; x++)
                    {
                        var idx = indexRowOffset + (x * INDICES_PER_QUAD);
                        var vrt = vertexRowOffset + x;
                        indices[idx + 0] = vrt + side + 1;
                        indices[idx + 1] = vrt + side;
                        indices[idx + 2] = vrt;
                        indices[idx + 3] = vrt;
                        indices[idx + 4] = vrt + 1;
                        indices[idx + 5] = vrt + side + 1;
                    }
                }
            }
        }

        private void Generate()
        {
            // Reusing the mesh lets repeated OnValidate calls overwrite one Mesh instead of
            // allocating a new one each time.
            if (mesh == null)
            {
                mesh = new Mesh();
            }
            mesh.name = "Generated Sphere";

            var side = Tesselation;
            var sqSide = side * side;
            var side1 = Tesselation - 1;
            var sqSide1 = side1 * side1;
            Vector3[] vertices = new Vector3[sqSide * NUM_SIDES];
            Vector3[] normals = new Vector3[sqSide * NUM_SIDES];
            Vector2[] texcoords = new Vector2[sqSide * NUM_SIDES];
            // One quad per cell: Tesselation 16 gives 1536 vertices and 15 × 15 × 6 × 6 = 8100
            // indices.
            int[] indices = new int[sqSide1 * NUM_SIDES * INDICES_PER_QUAD];

            // First tesselate all the faces
            Tesselate(sqSide * 0, vertices, normals, texcoords, corners[0] * Radius, (corners[1] - corners[0]) * Radius, (corners[2] - corners[0]) * Radius);
            // Each call's offset must be sqSide times its face number to line up with the
            // vertexOffset that GenerateIndices uses.
            Tesselate(sqSide * 1, vertices, normals, texcoords, corners[4] * Radius, (corners[5] - corners[4]) * Radius, (corners[0] - corners[4]) * Radius);
            Tesselate(sqSide * 2, vertices, normals, texcoords, corners[4] * Radius, (corners[0] - corners[4]) * Radius, (corners[6] - corners[4]) * Radius);
            Tesselate(sqSide * 3, vertices, normals, texcoords, corners[1] * Radius, (corners[5] - corners[1]) * Radius, (corners[3] - corners[1]) * Radius);
            Tesselate(sqSide * 4, vertices, normals, texcoords, corners[2] * Radius, (corners[3] - corners[2]) * Radius, (corners[6] - corners[2]) * Radius);
            Tesselate(sqSide * 5, vertices, normals, texcoords, corners[6] * Radius, (corners[7] - corners[6]) * Radius, (corners[4] - corners[6]) * Radius);

            GenerateIndices(indices);

            // Clearing first drops the old triangles, so a smaller vertex array can be assigned
            // without them pointing past its end; vertices are set before triangles for the same
            // reason.
            mesh.Clear();
            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.uv = texcoords;
            mesh.triangles = indices;

            // Components are added here rather than required, so Generate also works on a bare
            // GameObject.
            if (GetComponent<MeshFilter>() == null)
            {
                gameObject.AddComponent<MeshFilter>();
            }
            if (GetComponent<MeshRenderer>() == null)
            {
                gameObject.AddComponent<MeshRenderer>();
            }
            GetComponent<MeshRenderer>().material = Material;
            GetComponent<MeshFilter>().mesh = mesh;
        }

        /// <summary>
        /// Unity calls this in the editor when the script loads or an inspector value changes, and
        /// it is the only place Generate is triggered.
        /// </summary>
        private void OnValidate()
        {
            Generate();
        }

    }
}
