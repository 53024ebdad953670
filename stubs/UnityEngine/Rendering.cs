// Stand-in for the Unity engine: textures, materials, shaders, renderers and cameras as inert objects
// that keep their state; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public enum TransparencySortMode
    {
        Default = 0,
        Perspective = 1,
        Orthographic = 2
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGBA4444 = 13,
        DXT1 = 10
    }

    public class Texture : Object
    {
        public int width { get; protected set; }

        public int height { get; protected set; }
    }

    /// <summary>A texture that keeps its pixels; LoadImage reads a PNG's or JPEG's size and keeps its bytes.</summary>
    public sealed class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
            format = textureFormat;
        }

        internal Texture2D() : this(2, 2)
        {
        }

        public TextureFormat format { get; }

        internal byte[] encoded;

        void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[Math.Max(0, w * h)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = color;
            }
        }

        public Color GetPixel(int x, int y) => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];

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
            Resize(w, h);
            encoded = data;
            return true;
        }

        static int BigEndian(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
    }

    public sealed class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
        }

        internal Material()
        {
        }

        public Shader shader { get; set; }

        public Color color { get; set; } = Color.white;

        public Texture mainTexture { get; set; }

        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetFloat(string name, float value) => floats[name] = value;

        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0f;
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

        public Color backgroundColor { get; set; }

        public float depth { get; set; }

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public TransparencySortMode transparencySortMode { get; set; }
    }

    /// <summary>A renderer; its bounds come from localBounds, set by whoever builds its mesh (or from the
    /// mesh of its MeshFilter), placed by the transform.</summary>
    public class Renderer : Component
    {
        Material material0;
        Bounds? local;

        public bool enabled { get; set; } = true;

        public bool isVisible => enabled && gameObject.activeInHierarchy;

        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get => material0;
            set => material0 = value;
        }

        public Material material
        {
            get => material0 ??= new Material { name = gameObject.name };
            set => material0 = value;
        }

        public Material[] sharedMaterials
        {
            get => material0 == null ? new Material[0] : new[] { material0 };
            set => material0 = value.Length > 0 ? value[0] : null;
        }

        public Bounds localBounds
        {
            get => local ?? GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? new Bounds();
            set => local = value;
        }

        public Bounds bounds
        {
            get
            {
                Bounds b = localBounds;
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
        public Bounds bounds { get; set; }

        public Vector3[] vertices { get; set; } = new Vector3[0];

        public Vector2[] uv { get; set; } = new Vector2[0];

        public int[] triangles { get; set; } = new int[0];
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get => sharedMesh ??= new Mesh();
            set => sharedMesh = value;
        }
    }

    /// <summary>A particle system that keeps its playing state; no particle is made, so it is alive
    /// only while playing and looping.</summary>
    public sealed class ParticleSystem : Component
    {
        bool playing;

        public bool loop { get; set; }

        public bool enableEmission { get; set; } = true;

        public bool isPlaying => playing;

        public void Play() => playing = true;

        public void Stop() => playing = false;

        public bool IsAlive() => playing && loop;
    }
}
