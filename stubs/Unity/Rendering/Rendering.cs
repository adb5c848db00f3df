// Stand-in for Unity's rendering data (UnityEngine, UnityEngine.Rendering): shaders, materials
// that copy, textures that keep their pixels, sprites, meshes that combine with their matrices and
// give bounds, renderers, line renderers and lights. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum SpriteMeshType { FullRect, Tight }
    public enum LightType { Spot, Directional, Point, Area }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        private static bool _builtin;

        private Shader(string name) { this.name = name; }

        internal static void Builtin()
        {
            if (_builtin) return;
            _builtin = true;
            foreach (string name in new[] { "Standard", "Sprites/Default", "UI/Default", "Custom/Piece" }) new Shader(name);
        }

        public static Shader Find(string name)
        {
            foreach (Shader shader in Resources.FindObjectsOfTypeAll<Shader>())
                if (shader.name == name) return shader;
            return null;
        }

        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                if (!Ids.TryGetValue(name, out int id)) Ids[name] = id = Ids.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var pair in source._properties) _properties[pair.Key] = pair.Value;
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetFloat(string property, float value) => _properties[property] = value;
        public float GetFloat(string property) => _properties.TryGetValue(property, out object v) && v is float f ? f : 0f;
        public void SetColor(string property, Color value) => _properties[property] = value;
        public Color GetColor(string property) => _properties.TryGetValue(property, out object v) && v is Color c ? c : Color.white;
        public void SetTexture(string property, Texture value) => _properties[property] = value;
        public Texture GetTexture(string property) => _properties.TryGetValue(property, out object v) ? v as Texture : null;
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        private static Texture2D _white;
        private Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// Ignores textureFormat and mipChain: the pixels are kept as plain colors and no mip
        /// levels exist. Unity stores the format and builds a mip chain when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }


        public static Texture2D whiteTexture
        {
            get
            {
                if (_white) return _white;
                _white = new Texture2D(4, 4) { name = "UnityWhite" };
                _white.SetPixels(Array.ConvertAll(new Color[16], _ => Color.white));
                return _white;
            }
        }

        public void SetPixels(Color[] colors) => Array.Copy(colors, _pixels, Math.Min(colors.Length, _pixels.Length));
        public Color[] GetPixels() => (Color[])_pixels.Clone();
        /// <summary>
        /// Always clamps out-of-range coordinates and ignores wrapMode. Unity clamps or repeats
        /// them by the texture's wrap mode, so with Repeat, x = width reads column 0 there but the
        /// last column here.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

        // The pixels stay on this side for anyone who looks.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>
        /// Does nothing, so the texture keeps its format. Unity compresses it to a compressed GPU
        /// format.
        /// </summary>
        public void Compress(bool highQuality) { }
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
            SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default) =>
            new Sprite
            {
                texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : ""
            };
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];

        public IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        public Vector3[] vertices => (Vector3[])_vertices.Clone();

        /// <summary>
        /// Only vertex positions are combined here, and mergeSubMeshes is ignored. Unity also joins
        /// triangles, normals and UVs and can keep a submesh per part.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var vertices = new List<Vector3>();
            foreach (CombineInstance part in combine)
            {
                if (part.mesh == null) continue;
                foreach (Vector3 v in part.mesh._vertices) vertices.Add(useMatrices ? part.transform.MultiplyPoint3x4(v) : v);
            }
            _vertices = vertices.ToArray();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            var box = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices) box.Encapsulate(v);
            bounds = box;
        }

        // The built-in shapes as their corner and ring points: a unit cube, a 2 high cylinder of
        // diameter 1 and a sphere of diameter 1.
        internal static Mesh Primitive(PrimitiveType type)
        {
            var vertices = new List<Vector3>();
            if (type == PrimitiveType.Cube)
            {
                for (int i = 0; i < 8; i++)
                    vertices.Add(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
            }
            else
            {
                bool sphere = type == PrimitiveType.Sphere;
                int rings = sphere ? 7 : 2, sides = 12;
                for (int r = 0; r < rings; r++)
                {
                    float along = sphere ? Mathf.PI * (r + 1) / (rings + 1) : 0f;
                    float y = sphere ? 0.5f * Mathf.Cos(along) : (r == 0 ? -1f : 1f);
                    float radius = sphere ? 0.5f * Mathf.Sin(along) : 0.5f;
                    for (int s = 0; s < sides; s++)
                    {
                        float a = 2f * Mathf.PI * s / sides;
                        vertices.Add(new Vector3(radius * Mathf.Cos(a), y, radius * Mathf.Sin(a)));
                    }
                }
                if (sphere)
                {
                    vertices.Add(new Vector3(0f, 0.5f, 0f));
                    vertices.Add(new Vector3(0f, -0.5f, 0f));
                }
            }
            var mesh = new Mesh { name = type.ToString(), _vertices = vertices.ToArray() };
            mesh.RecalculateBounds();
            return mesh;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Returns and replaces the shared mesh itself. In Unity, reading mesh first makes a copy
        /// of sharedMesh for this filter and hands out that copy, so changes here reach every user
        /// of the mesh.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];
        public bool enabled = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set => _materials = new[] { value };
        }

        public Material[] sharedMaterials { get => (Material[])_materials.Clone(); set => _materials = (Material[])value.Clone(); }

        public virtual Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Matrix4x4 world = transform.localToWorldMatrix;
                var box = new Bounds(world.MultiplyPoint3x4(mesh.bounds.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f);
                    box.Encapsulate(world.MultiplyPoint3x4(mesh.bounds.center + Vector3.Scale(corner, mesh.bounds.extents)));
                }
                return box;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[2];
        public bool useWorldSpace = true;
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, value);
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public Vector3 GetPosition(int index) => _positions[index];
    }

    public class LODGroup : Component { }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float intensity = 1f;
        public float range = 10f;
        public float spotAngle = 30f;
        public Color color = Color.white;
    }
}
