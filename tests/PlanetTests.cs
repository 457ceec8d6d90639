/*
 * Tests the planet scene built by Host.Planet: the shape of the sphere mesh, and how holding the
 * button raises the "_Elevation" cubemap on the face under the camera, read back through Peak.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlanetTests
{
    [Fact]
    public void SphereHasSixFacesOfVerticesOnTheRadius()
    {
        Host.Planet();
        Mesh mesh = PlayerLoop.Objects.First(o => o.name == "Planet").GetComponent<MeshFilter>().mesh;
        // Six faces of 16 by 16 vertices, and 15 by 15 quads of two triangles each.
        Assert.Equal(6 * 16 * 16, mesh.vertices.Length);
        Assert.Equal(6 * 15 * 15 * 6, mesh.triangles.Length);
        // Every vertex lies within 4 decimal places of radius 1.
        Assert.All(mesh.vertices, v => Assert.Equal(1, MathF.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z), 4));
        Assert.All(mesh.triangles, i => Assert.InRange(i, 0, mesh.vertices.Length - 1));
    }

    [Fact]
    public void HoldingTheButtonRaisesTheFaceUnderTheCamera()
    {
        Host.Planet();
        Host.Run("down");
        Host.Run("frames 14");
        // The peak after 14 frames must double after 15 more, while the opposite face stays flat.
        float half = Peak(CubemapFace.NegativeZ);
        Host.Run("frames 15");
        Assert.InRange(half, 0.45f, 0.5f);
        Assert.Equal(2 * half, Peak(CubemapFace.NegativeZ), 3);
        Assert.Equal(0, Peak(CubemapFace.PositiveZ));
        Host.Run("up");
        // After release, the peak stays where it was.
        Assert.Equal(2 * half, Peak(CubemapFace.NegativeZ), 3);
    }

    private static float Peak(CubemapFace face)
    {
        Cubemap elevation = (Cubemap)PlayerLoop.Objects.First(o => o.name == "Planet").GetComponent<MeshRenderer>().material.GetTexture("_Elevation");
        // Highest red value over one face; GetPixel offsets the index by face * dim * dim.
        return Enumerable.Range(0, Elevation.dim * Elevation.dim).Max(i => elevation.GetPixel(face, i % Elevation.dim, i / Elevation.dim).r);
    }
}
