// Stand-in for Unity's meshes, materials, textures and renderer: a plain replacement so the scripts build and run without Unity or a GPU.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBAFloat
    }

    public enum RenderTextureFormat
    {
        ARGBFloat
    }

    public enum RenderTextureReadWrite
    {
        Linear
    }

    public enum CubemapFace
    {
        PositiveX,
        NegativeX,
        PositiveY,
        NegativeY,
        PositiveZ,
        NegativeZ
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds { get; set; }

        public void SetVertices(List<Vector3> v) { vertices = v.ToArray(); }
        public void SetNormals(List<Vector3> n) { normals = n.ToArray(); }
        public void SetTangents(List<Vector4> t) { tangents = t.ToArray(); }
        public void SetUVs(int channel, List<Vector2> u) { uv = u.ToArray(); }
        public void SetTriangles(List<int> t, int submesh) { triangles = t.ToArray(); }

        public void Clear()
        {
            vertices = new Vector3[0];
            normals = new Vector3[0];
            tangents = new Vector4[0];
            uv = new Vector2[0];
            triangles = new int[0];
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class MeshRenderer : Component
    {
        public Material material { get; set; }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Unity's built-in "Standard", or a name that a .shader file shipped beside the program
        /// declares; otherwise null.
        /// </summary>
        public static Shader Find(string name)
        {
            bool declared = name == "Standard" || Directory.EnumerateFiles(AppContext.BaseDirectory, "*.shader", SearchOption.AllDirectories)
                .Any(f => Regex.Match(File.ReadAllText(f), "Shader\\s+\"([^\"]*)\"").Groups[1].Value == name);
            return declared ? new Shader { name = name } : null;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Shader shader { get; }

        public Material(Shader shader)
        {
            this.shader = shader ?? throw new ArgumentNullException(nameof(shader));
        }

        public void SetTexture(string property, Texture texture) { textures[property] = texture; }
        public Texture GetTexture(string property) { return textures.GetValueOrDefault(property); }
    }

    /// <summary>
    /// Texels as floats, row y from 0 at pixels[y * width].
    /// </summary>
    public class Texture : Object
    {
        public int width { get; }
        public int height { get; }
        internal Color[] pixels;

        protected Texture(int width, int height, int layers = 1)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height * layers];
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : base(width, height)
        {
        }

        public void SetPixels(Color[] colors) { colors.CopyTo(pixels, 0); }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public Color GetPixel(int x, int y) { return pixels[x + y * width]; }

        /// <summary>
        /// Copies the texels under source from RenderTexture.active to (destX, destY) on.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Texture from = RenderTexture.active;
            for(int y = 0; y < (int)source.height; ++y)
                Array.Copy(from.pixels, (int)source.x + ((int)source.y + y) * from.width, pixels, destX + (destY + y) * width, (int)source.width);
        }

        /// <summary>
        /// Nothing to upload: the stand-in renderer reads the texels directly.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : base(width, height)
        {
        }

        public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            return new RenderTexture(width, height, depth, format, readWrite);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public class Cubemap : Texture
    {
        /// <summary>
        /// The six faces lie one after another in pixels, in CubemapFace order.
        /// </summary>
        public Cubemap(int size, TextureFormat format, bool mipChain) : base(size, size, 6)
        {
        }

        public void SetPixels(Color[] colors, CubemapFace face) { colors.CopyTo(pixels, (int)face * width * height); }
        public Color GetPixel(CubemapFace face, int x, int y) { return pixels[(int)face * width * height + x + y * width]; }

        public void Apply()
        {
        }
    }

    /// <summary>
    /// The stand-in renderer.
    /// </summary>
    public static class Graphics
    {
        /// <summary>
        /// Copies source to dest, taking the nearest texel when the sizes differ.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            for(int y = 0; y < dest.height; ++y)
                for(int x = 0; x < dest.width; ++x)
                    dest.pixels[x + y * dest.width] = source.pixels[x * source.width / dest.width + y * source.height / dest.height * source.width];
        }

        /// <summary>
        /// Runs the material's shader: for the reduction shaders each dest texel gets the sum, min
        /// or max of the block of source texels it covers, as their fragment programs do.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material material)
        {
            Func<Vector4, Vector4, Vector4> combine;
            switch(material.shader.name)
            {
                case "Hidden/Accumulate4xShader":
                combine = (a, b) => a + b;
                break;
                case "Hidden/Min4xShader":
                combine = Vector4.Min;
                break;
                case "Hidden/Max4xShader":
                combine = Vector4.Max;
                break;
                default:
                throw new NotSupportedException("The stand-in renderer cannot run " + material.shader.name);
            }

            int bw = source.width / dest.width;
            int bh = source.height / dest.height;
            for(int y = 0; y < dest.height; ++y)
                for(int x = 0; x < dest.width; ++x)
                {
                    Vector4 value = source.pixels[x * bw + y * bh * source.width];
                    for(int j = 0; j < bh; ++j)
                        for(int i = 0; i < bw; ++i)
                            if(i + j > 0)
                                value = combine(value, source.pixels[x * bw + i + (y * bh + j) * source.width]);
                    dest.pixels[x + y * dest.width] = value;
                }
        }
    }
}
