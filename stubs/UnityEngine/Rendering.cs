// Stand-in for the Unity engine (UnityEngine.dll): meshes, materials, textures and sprites hold
// their data and draw nothing. Image loading decodes through StbImageSharp.
using System;
using System.Collections.Generic;
using System.Linq;
using StbImageSharp;

namespace UnityEngine
{
    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class MeshRenderer : Component
    {
        public Material[] sharedMaterials = new Material[0];

        public Material sharedMaterial
        {
            get => sharedMaterials.FirstOrDefault();
            set => sharedMaterials = new[] { value };
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv;
        public int[] triangles;
        public Vector3[] normals;

        public int vertexCount => vertices.Length;

        // Bounds and tangents serve the renderer, which is not stood in for.
        public void RecalculateBounds()
        {
        }

        public void RecalculateTangents()
        {
        }
    }

    // A material has the properties of its shader, given here by name.
    public class Material : Object
    {
        private readonly Dictionary<string, object> properties;

        public Material(params string[] propertyNames)
        {
            properties = propertyNames.ToDictionary(p => p, p => (object)null);
        }

        public Material(Material source)
        {
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        public bool HasProperty(string property) => properties.ContainsKey(property);

        public void SetTexture(string property, Texture texture) => properties[property] = texture;

        public Texture GetTexture(string property) => properties.GetValueOrDefault(property) as Texture;

        public void SetTextureScale(string property, Vector2 scale) => properties[property + "_Scale"] = scale;

        public void SetTextureOffset(string property, Vector2 offset) => properties[property + "_Offset"] = offset;

        public void SetColor(string property, Color color) => properties[property] = color;
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
        public int anisoLevel;
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Format and mip chain are ignored and no pixel storage is made, unlike Unity, which
        /// allocates pixels of that format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }
    }

    public enum TextureFormat
    {
        RGBA32
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public static class ImageConversion
    {
        // Takes the size of the decoded image; false for data that is no readable image.
        public static bool LoadImage(this Texture2D texture, byte[] data)
        {
            try
            {
                ImageResult image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                texture.width = image.Width;
                texture.height = image.Height;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }
}
