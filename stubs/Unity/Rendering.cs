// Stand-in for Unity (headless): what the scripts touch of rendering, animation and physics. Nothing is
// drawn, animated or simulated; the objects only hold what was set on them.
namespace UnityEngine
{
    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Material : Object
    {
        [SerializeField] Shader m_Shader;
        [SerializeField] Texture m_MainTexture;
        [SerializeField] Color m_Color = Color.white;
        public Material(Shader shader) { m_Shader = shader; name = shader != null ? shader.name : ""; }
        /// <summary>A copy of source (name, shader, texture, color).</summary>
        public Material(Material source) { name = source.name; m_Shader = source.m_Shader; m_MainTexture = source.m_MainTexture; m_Color = source.m_Color; }
        public Shader shader { get => m_Shader; set => m_Shader = value; }
        public Texture mainTexture { get => m_MainTexture; set => m_MainTexture = value; }
        public Color color { get => m_Color; set => m_Color = value; }
    }

    public class Renderer : Component
    {
        [SerializeField] Material m_SharedMaterial;
        [SerializeField] bool m_Enabled = true;
        bool instanced;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material sharedMaterial { get => m_SharedMaterial; set { m_SharedMaterial = value; instanced = false; } }
        /// <summary>This renderer's own copy of its material, made on first use ("name (Instance)").</summary>
        public Material material
        {
            get
            {
                if (!instanced && m_SharedMaterial != null) { m_SharedMaterial = new Material(m_SharedMaterial) { name = m_SharedMaterial.name + " (Instance)" }; instanced = true; }
                return m_SharedMaterial;
            }
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class Collider : Component
    {
        [SerializeField] bool m_IsTrigger;
        [SerializeField] bool m_Enabled = true;
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
    }

    public class MeshCollider : Collider
    {
        public bool convex;
    }

    public class Animator : Behaviour
    {
        string m_CurrentState;
        /// <summary>Headless: the state last passed to Play (null before any).</summary>
        public string CurrentState => m_CurrentState;
        public void Play(string stateName) => m_CurrentState = stateName;
        public void Play(string stateName, int layer) => Play(stateName);
        public void Play(string stateName, int layer, float normalizedTime) => Play(stateName);
    }
}
