// Stand-in for the Unity engine: textures, materials, shaders, renderers and cameras as inert objects
// that keep their state; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperCenter = 1,
        MiddleCenter = 4
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3
    }

    public enum TransparencySortMode
    {
        Orthographic = 2
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        ARGB32 = 5,
        RGBA4444 = 13,
        DXT1 = 10
    }

    public class Texture : Object
    {
        public int width { get; protected set; }

        public int height { get; protected set; }
    }

    /// <summary>A texture of a size; LoadImage reads a PNG's or JPEG's size and keeps its bytes.</summary>
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// The format and mip flag are ignored, unlike Unity, which stores the texture by them.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        internal Texture2D() : this(2, 2)
        {
        }

        internal byte[] encoded;

        /// <summary>
        /// The pixel is not stored, unlike Unity, which writes it into the texture's pixel data.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
        }

        public void Apply()
        {
        }

        public bool LoadImage(byte[] data)
        {
            int w = 0, h = 0;
            if (data != null && data.Length > 24 && data[0] == 0x89 && data[1] == (byte)'P')
            {
                w = BigEndian(data, 16);
                h = BigEndian(data, 20);
            }
            else if (data != null && data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 9 < data.Length && data[i] == 0xFF;)
                {
                    byte marker = data[i + 1];
                    if (marker >= 0xC0 && marker <= 0xC3)
                    {
                        h = (data[i + 5] << 8) | data[i + 6];
                        w = (data[i + 7] << 8) | data[i + 8];
                        break;
                    }
                    i += 2 + ((data[i + 2] << 8) | data[i + 3]);
                }
            }
            if (w <= 0 || h <= 0)
            {
                return false;
            }
            width = w;
            height = h;
            encoded = data;
            return true;
        }

        static int BigEndian(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader, never null, unlike Unity, which returns null for a shader
        /// it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        internal Material()
        {
        }

        public Shader shader { get; set; }

        public Color color { get; set; } = Color.white;

        public Texture mainTexture { get; set; }

        /// <summary>
        /// The value is dropped, unlike Unity, which keeps it on the material.
        /// </summary>
        public void SetFloat(string name, float value)
        {
        }
    }

    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> cameras = new List<Camera>();

        public Camera()
        {
            cameras.Add(this);
        }

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                cameras.RemoveAll(c => c.destroyed);
                return cameras.Find(c => c.isActiveAndEnabled && c.tag == "MainCamera");
            }
        }

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public TransparencySortMode transparencySortMode { get; set; }
    }

    /// <summary>A component that builds its GameObject's mesh (tk2d's sprites and text meshes): the
    /// mesh's local bounds.</summary>
    internal interface IMeshBuilder
    {
        Bounds MeshBounds { get; }
    }

    /// <summary>A renderer; its bounds are those of the mesh its GameObject builds (else localBounds),
    /// placed by the transform.</summary>
    public class Renderer : Component
    {
        Material material0;

        public bool enabled { get; set; } = true;

        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get => material0;
            set => material0 = value;
        }

        public Material material
        {
            // The shared material itself is returned, so a change reaches every renderer sharing
            // it, unlike Unity, which first copies it for this renderer.
            get => material0 ??= new Material { name = gameObject.name };
            set => material0 = value;
        }

        public Bounds localBounds { get; set; }

        public Bounds bounds
        {
            get
            {
                Bounds b = owner.GetComponent<IMeshBuilder>()?.MeshBounds ?? localBounds;
                Vector3 scale = transform.lossyScale;
                return new Bounds(transform.TransformPoint(b.center),
                    new Vector3(Math.Abs(b.size.x * scale.x), Math.Abs(b.size.y * scale.y), Math.Abs(b.size.z * scale.z)));
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public sealed class Mesh : Object
    {
        public Vector2[] uv { get; set; } = new Vector2[0];
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>A particle system that makes no particles, so none is ever alive.</summary>
    public sealed class ParticleSystem : Component
    {
        public bool enableEmission { get; set; } = true;

        public void Play()
        {
        }

        public void Stop()
        {
        }

        public bool IsAlive() => false;
    }
}
