/*
 * Paints a per-face elevation buffer for a cube-mapped sphere and uploads it to a float cubemap
 * every frame. Start allocates the cubemap and fills the six Map buffers with opaque black. While
 * the left mouse button is held, Update adds a red falloff spot around the direction from this
 * object to the main camera. It then copies each buffer into its cubemap face and binds the result
 * to the renderer's material as _Elevation.
 */
using System;
using UnityEngine;

public class Elevation : MonoBehaviour
{
    /// <summary>
    /// Indexed by (int)CubeFace, so the entry order must follow the enum; Splat writes to faces by
    /// that same index.
    /// </summary>
    public Map[] ElevationMap = new Map[] { new Map(), new Map(), new Map(), new Map(), new Map(), new Map() };
    public const int dim = 512;
    public Cubemap cubemap;
    /// <summary>
    /// Corners of the ±1 cube pushed onto the unit sphere; each face grid is spanned between four
    /// of them and re-normalised per texel.
    /// </summary>
    private static Vector3[] corners = new Vector3[8] {
            new Vector3(-1,  1, -1).normalized,
            new Vector3( 1,  1, -1).normalized,
            new Vector3(-1, -1, -1).normalized,
            new Vector3( 1, -1, -1).normalized,
            new Vector3(-1,  1,  1).normalized,
            new Vector3( 1,  1,  1).normalized,
            new Vector3(-1, -1,  1).normalized,
            new Vector3( 1, -1,  1).normalized
    };

    private enum CubeFace
    {
        NegX,
        NegY,
        NegZ,
        PosX,
        PosY,
        PosZ,
        NumFaces
    }

    /// <summary>
    /// Pairs with elevationFaces by position: Update uploads ElevationMap[elevationFaces[i]] into
    /// cubemapFaces[i].
    /// </summary>
    private CubemapFace[] cubemapFaces = new CubemapFace[6] {
        CubemapFace.NegativeX,
        CubemapFace.NegativeY,
        CubemapFace.NegativeZ,
        CubemapFace.PositiveX,
        CubemapFace.PositiveY,
        CubemapFace.PositiveZ
    };

    private CubeFace[] elevationFaces = new CubeFace[6] {
        CubeFace.NegX,
        CubeFace.NegY,
        CubeFace.NegZ,
        CubeFace.PosX,
        CubeFace.PosY,
        CubeFace.PosZ
    };


    // Start is called before the first frame update
    void Start()
    {
        cubemap = new Cubemap(dim, TextureFormat.RGBAFloat, false);
        foreach (var i in elevationFaces)
        {
            var m = ElevationMap[(int)i];
            for (int y = 0; y < dim; y++)
            {
                for (int x = 0; x < dim; x++)
                {
                    // Set overwrites, so every texel starts as (0,0,0,1) rather than the array's
                    // default (0,0,0,0).
                    m.Set(x, y, Color.black);
                }
            }
        }
        cubemap.Apply();
    }

    public class Map
    {
        /// <summary>
        /// Holds dim * dim entries, one per texel, in row-major order.
        /// </summary>
        public Color[] state = new Color[dim * dim];

        public Map() { }

        public void Set(int x, int y, Color v)
        {
            // Row-major with no bounds clamping: an x past dim - 1 lands in the next row instead
            // of throwing.
            state[x + (y * dim)] = v;
        }

        public void Acc(int x, int y, Color v)
        {
            // Adds rather than replaces, so overlapping or repeated splats build up.
            state[x + (y * dim)] += v;
        }
    }

    /// <summary>
    /// Projects every texel of one face onto the unit sphere and adds amount with linear falloff
    /// where it lies within radius of n; n should be unit length so the distance is a chord on that
    /// sphere.
    /// </summary>
    private void Splat(int face, Vector3 p0, Vector3 e0, Vector3 e1, Vector3 n, Color amount, float radius)
    {
        for (int y = 0; y < dim; y++)
        {
            var v = (float)y / (dim - 1);
            for (int x = 0; x < dim; x++)
            {
                // Dividing by dim - 1 puts x = 0 and x = 511 exactly on the face edges, so
                // neighbouring faces sample the same border points.
                var u = (float)x / (dim - 1);
                var p = Vector3.Normalize(p0 + e0 * u + e1 * v);
                var dist = Vector3.Distance(p, n);
                if (dist < radius)
                {
                    // Linear falloff: with radius 0.2, a texel 0.1 away gets weight 1 - 0.5 = 0.5,
                    // and one at 0.2 or more gets nothing.
                    dist = dist / radius;

                    ElevationMap[face].Acc(x, y, amount * (1.0f - dist));
                }
            }
        }
    }

    /// <summary>
    /// Touches only the faces whose half-space the normal points into; a zero component skips both
    /// faces on that axis, so (1,0,0) updates PosX alone.
    /// </summary>
    private void Splat(Vector3 normal, Color amount, float radius)
    {
        if (normal.x < 0)
        {
            Splat(0, corners[0], corners[4] - corners[0], corners[2] - corners[0], normal, amount, radius);
        }
        if (normal.y < 0)
        {
            Splat(1, corners[6], corners[7] - corners[6], corners[2] - corners[6], normal, amount, radius);
        }
        if (normal.z < 0)
        {
            Splat(2, corners[1], corners[0] - corners[1], corners[3] - corners[1], normal, amount, radius);
        }
        if (normal.x > 0)
        {
            Splat(3, corners[5], corners[1] - corners[5], corners[7] - corners[5], normal, amount, radius);
        }
        if (normal.y > 0)
        {
            Splat(4, corners[0], corners[1] - corners[0], corners[4] - corners[0], normal, amount, radius);
        }
        if (normal.z > 0)
        {
            Splat(5, corners[4], corners[5] - corners[4], corners[6] - corners[4], normal, amount, radius);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButton(0))
        {
            // Only red accumulates, at one unit per second at the spot's centre; holding for 0.5 s
            // adds 0.5 there.
            Splat(Vector3.Normalize(Camera.main.transform.position - transform.position), new Color(1, 0, 0, 0) * Time.deltaTime, 0.2f);
        }
        for (int i = 0; i < (int)CubeFace.NumFaces; i++)
        {
            var face = (int)elevationFaces[i];
            var cubeFace = cubemapFaces[i];
            // Whole faces are uploaded every frame, whether or not anything was painted.
            cubemap.SetPixels(ElevationMap[face].state, cubeFace);
        }
        cubemap.Apply();
        var meshRenderer = GetComponent<MeshRenderer>();
        meshRenderer.material.SetTexture("_Elevation", cubemap);
    }
}
