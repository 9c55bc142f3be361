// Stand-in for UnityEngine's rendering types (renderers, meshes, materials, shaders, textures,
// sprites, lights, cameras): plain C#, no Unity here. Nothing is drawn; each keeps its data.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }

    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }

    public enum CullMode { Off, Front, Back }

    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14, DXT1 = 10, DXT5 = 12 }

    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public enum LightType { Spot, Directional, Point, Area }

    public enum LightShadows { None, Hard, Soft }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>Shaders known by name (the stand-in game registers its own here).</summary>
        public static Shader Find(string name) => name != null && shaders.TryGetValue(name, out var s) ? s : null;

        public static Shader Register(string name)
        {
            if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        internal static string IdToName(int id) => ids.FirstOrDefault(p => p.Value == id).Key;
    }

    public class Material : Object
    {
        internal Dictionary<string, object> properties = new Dictionary<string, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            properties = new Dictionary<string, object>(source.properties);
            keywords = new HashSet<string>(source.keywords);
        }

        internal override Object CloneAsset() => new Material(this);

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        /// <summary>A property counts as present once it has been set (the stand-in shaders declare none).</summary>
        public bool HasProperty(string name) => properties.ContainsKey(name);

        private T Get<T>(string name) => properties.TryGetValue(name, out var v) && v is T t ? t : default;

        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetVector(string name, Vector4 value) => properties[name] = value;
        public void SetTexture(string name, Texture value) => properties[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name);
        public void SetTextureScale(string name, Vector2 value) => properties[name + "_ST.scale"] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public void SetColor(string name, Color value) => properties[name] = value;
        /// <summary>
        /// An id never handed out by PropertyToID maps to a null name, and the dictionary then
        /// throws ArgumentNullException, while Unity accepts any id.
        /// </summary>
        public void SetColor(int id, Color value) => SetColor(Shader.IdToName(id), value);
        public void Clear() => properties.Clear();
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color32[] pixels;

        public TextureFormat format { get; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// mipChain is ignored here and only one level of pixels is kept.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            pixels = new Color32[width * height];
        }

        internal override Object CloneAsset()
        {
            var copy = (Texture2D)MemberwiseClone();
            copy.pixels = (Color32[])pixels.Clone();
            return copy;
        }

        /// <summary>Row 0 is the first row of the array (Unity's bottom row).</summary>
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            pixels = (Color32[])colors.Clone();
        }

        /// <summary>
        /// Does nothing in this stub, since the pixels live only in the array, whereas Unity
        /// uploads them to the GPU at this call.
        /// </summary>
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        /// <summary>pivot is relative (0..1) as in Unity; Sprite.pivot reports it in pixels.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite
        {
            texture = texture,
            rect = rect,
            pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
            name = texture != null ? texture.name : "Sprite",
        };
    }

    public sealed class Mesh : Object
    {
        private int[][] submeshes = { new int[0] };

        /// <summary>
        /// The getter hands back the stored array itself, so editing it changes the mesh, while
        /// Unity returns a copy that must be assigned back.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public Bounds bounds { get; set; }
        public IndexFormat indexFormat { get; set; }

        public int subMeshCount
        {
            get => submeshes.Length;
            set
            {
                var next = new int[Math.Max(0, value)][];
                for (int i = 0; i < next.Length; i++) next[i] = i < submeshes.Length ? submeshes[i] : new int[0];
                submeshes = next;
            }
        }

        public int[] triangles
        {
            get => submeshes.SelectMany(s => s).ToArray();
            set
            {
                // Assigning replaces every submesh with one holding a copy of the array but leaves
                // bounds as they were, whereas Unity recalculates bounds when triangles are
                // assigned.
                submeshes = new[] { (int[])value.Clone() };
            }
        }

        public void SetTriangles(int[] tris, int submesh) => SetTriangles(tris, submesh, true);

        public void SetTriangles(int[] tris, int submesh, bool calculateBounds)
        {
            // A submesh index past the end grows the submesh list here, while Unity reports an
            // error and sets nothing.
            if (submesh >= submeshes.Length) subMeshCount = submesh + 1;
            submeshes[submesh] = (int[])tris.Clone();
            if (calculateBounds) RecalculateBounds();
        }

        public void SetTriangles(List<int> tris, int submesh) => SetTriangles(tris.ToArray(), submesh);

        public void Clear()
        {
            vertices = new Vector3[0];
            normals = new Vector3[0];
            uv = new Vector2[0];
            colors = new Color[0];
            boneWeights = new BoneWeight[0];
            submeshes = new[] { new int[0] };
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }

        internal override Object CloneAsset()
        {
            var copy = (Mesh)MemberwiseClone();
            copy.submeshes = submeshes.Select(s => (int[])s.Clone()).ToArray();
            return copy;
        }
    }

    public class Renderer : Component
    {
        private Material[] materialArray = new Material[0];

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        [NonSerialized] internal MaterialPropertyBlock propertyBlock;

        public Material sharedMaterial
        {
            get => materialArray.Length > 0 ? materialArray[0] : null;
            set
            {
                if (materialArray.Length == 0) materialArray = new Material[1];
                materialArray[0] = value;
            }
        }

        /// <summary>
        /// Keeps the block object itself, so later changes to it show through, whereas Unity copies
        /// the block's values at this call.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock block) => propertyBlock = block;

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (propertyBlock == null) return;
            foreach (var p in propertyBlock.properties) dest.properties[p.Key] = p.Value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public Bounds localBounds { get; set; }
        public bool updateWhenOffscreen { get; set; }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] points = new Vector3[2];

        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public int positionCount
        {
            get => points.Length;
            set => Array.Resize(ref points, value);
        }

        public void SetPosition(int index, Vector3 position) => points[index] = position;
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float widthMultiplier { get; set; } = 1f;
        public bool emitting { get; set; } = true;
        public void Clear() { }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
    }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => Engine.Find<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
    }
}
