/*
 * Builds flat terrain geometry as a square grid cut into equal chunks, with one GameObject and its
 * own mesh per chunk. Generate walks the chunk grid and passes each chunk's origin to CreateMesh.
 * CreateMesh lays out a staggered vertex grid in the y = 0 plane, with UVs that map the whole
 * terrain onto 0..1.
 */
using UnityEngine;

using System.Collections.Generic;

public class GenerateMesh : MonoBehaviour
{
    public static GameObject[] Generate(string id, int dim, int chunkSize)
    {
        // Integer division drops any remainder. Dim 512 with chunkSize 64 gives 8 by 8 chunks,
        // while dim 500 gives 7 by 7 and leaves the last 52 units uncovered.
        int chunkRow = dim / chunkSize;
        int chunkCol = dim / chunkSize;
        GameObject[] terrainObjs = new GameObject[chunkRow * chunkCol];

        // mesh chunks
        for(int count_y = 0; count_y < chunkCol; ++count_y)
        {
            for(int count_x = 0; count_x < chunkRow; ++count_x)
            {
                // create terrain chunks as child objects
                GameObject go = new GameObject(id + " " + count_x + "," + count_y);
                MeshFilter meshFilter = go.AddComponent<MeshFilter>();
                go.AddComponent<MeshRenderer>();

                // unity notation for (MxN)
                Mesh mesh = CreateMesh(dim, chunkSize, chunkSize, count_x * chunkSize, count_y * chunkSize);
                meshFilter.mesh = mesh;
                // Chunks are stored row-major, so chunk (2,1) in an 8-wide grid lands at index 10.
                terrainObjs[count_x + count_y * chunkRow] = go;
            }
        }

        return terrainObjs;
    }

    public static Mesh CreateMesh(int dim, int width, int height, int offset_x, int offset_y)
    {
        Mesh mesh = new Mesh();

        mesh.name = string.Format("ErosionTerrain {0}, {1}", offset_x, offset_y);

        var vertices    = new List<Vector3>((width + 1) * (height + 1));
        var normals     = new List<Vector3>((width + 1) * (height + 1));
        var tangents    = new List<Vector4>((width + 1) * (height + 1));
        var diffuseUV   = new List<Vector2>((width + 1) * (height + 1));

        var up = new Vector3(0, 1, 0);
        var tan = new Vector4(1, 0, 0, -1);

        // Each row emits width + 1 vertices: a fixed left edge, width - 1 interior points shifted
        // by hex_off, and a fixed right edge. Chunk borders therefore stay straight and meet their
        // neighbours.
        for (int y = 0; y <= height; ++y)
        {
            vertices.Add(new Vector3(offset_x, 0, offset_y + y));
            normals.Add(up);
            tangents.Add(tan);
            // Dividing by dim maps a world position onto the whole terrain's 0..1 range; for
            // example, x 256 on a 512 terrain gives u 0.5.
            diffuseUV.Add(new Vector2(offset_x, offset_y + y) / dim);

            // Odd rows shift by half a unit, which gives the staggered layout.
            float xoffset = hex_off[y % 2];
            for (int x = 1; x < width; ++x)
            {
                vertices.Add(new Vector3(offset_x + xoffset + x, 0, offset_y + y));
                normals.Add(up);
                tangents.Add(tan);
                diffuseUV.Add(new Vector2(offset_x + xoffset + x, offset_y + y) / dim); 
            }

            vertices.Add(new Vector3(offset_x + width, 0, offset_y + y));
            normals.Add(up);
            tangents.Add(tan);
            diffuseUV.Add(new Vector2(offset_x + width, offset_y + y) / dim);
        }

        int cStride = width + 1;
        var triangles = new List<int>(width * height * 6);
        for(int y = 0; y < height; ++y)
        {
            for (int x = 0; x < width; ++x)
            {
                // root is the cell's lower-left vertex; with width 64, cell (3,2) has root 3 +
                // 2*65 = 133. The two triangles added for each cell share the diagonal from root
                // to root + cStride + 1.
                int root = x + y * cStride;

                // triangles: left, right, down-right edges
                triangles.Add(root);
                triangles.Add(root + cStride);
                triangles.Add(root + cStride + 1);
                
                triangles.Add(root + cStride + 1);
                triangles.Add(root + 1);
                triangles.Add(root);
            }
        }

        mesh.SetVertices(vertices);
        mesh.SetNormals(normals);
        mesh.SetTangents(tangents);
        mesh.SetUVs(0, diffuseUV);
        mesh.SetTriangles(triangles, 0);
        // This is set after SetTriangles, which recomputes bounds from the flat vertices, so this
        // box is the one kept. It spans dim vertically, and width/2 uses integer division.
        mesh.bounds = new Bounds(new Vector3(offset_x + width/2, dim/2, offset_y + height/2), new Vector3(width, dim, height));

        return mesh;
    }

    /// <summary>
    /// Indexed by row parity in CreateMesh.
    /// </summary>
    static float[] hex_off = new float[] {0, .5f};
};
