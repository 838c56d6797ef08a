// Stand-in for the Unity engine: cameras, renderers, meshes, materials, textures, particles, cloth and animators (blank placeholders, nothing is drawn).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;
        /// <summary>
        /// This is read-only and always the screen's width over its height, while Unity's
        /// Camera.aspect can be set and follows the camera's viewport rect.
        /// </summary>
        public float aspect => (float)Screen.width / Screen.height;
        public static Camera main =>
            Player.Live<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.tag == "MainCamera");

        float TanHalf => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float d = v.z == 0 ? 1e-6f : v.z;
            return new Vector3(0.5f + v.x / (d * TanHalf * aspect) * 0.5f, 0.5f + v.y / (d * TanHalf) * 0.5f, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var local = new Vector3((v.x - 0.5f) * 2 * TanHalf * aspect * v.z, (v.y - 0.5f) * 2 * TanHalf * v.z, v.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
        public Ray ScreenPointToRay(Vector3 screen)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(screen.x / Screen.width, screen.y / Screen.height, nearClipPlane));
            return new Ray(near, near - transform.position);
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get; set; } = new Material[0];
        // The first time it is read, the renderer gets its own copy of its material, as in Unity.
        public Material material
        {
            get
            {
                if (!owned && sharedMaterials.Length > 0 && sharedMaterials[0] != null)
                {
                    sharedMaterials = sharedMaterials.ToArray();
                    sharedMaterials[0] = Instantiate(sharedMaterials[0]);
                }
                owned = true;
                return sharedMaterials.FirstOrDefault();
            }
            set { sharedMaterials = new[] { value }; owned = true; }
        }
        bool owned;
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        /// <summary>
        /// This does nothing here, since no trail points are kept. Unity's Clear removes the
        /// trail's points.
        /// </summary>
        public void Clear() { }
    }

    public class MeshFilter : Component
    {
    }

    public class Mesh : Object { }

    public class Shader : Object { }

    public class Material : Object
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        internal Material Copy()
        {
            var m = (Material)Cloner.Copy(this);
            m.floats = new Dictionary<string, float>(floats);
            m.textures = new Dictionary<string, Texture>(textures);
            return m;
        }
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture t) ? t : null;
    }

    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool isStopped => !isPlaying;
        /// <summary>
        /// Play and Stop only flip a flag here: nothing is emitted, and child systems are left
        /// alone.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public struct ClothSphereColliderPair
    {
        public SphereCollider first, second;
        public ClothSphereColliderPair(SphereCollider a) { first = a; second = null; }
    }

    public class Cloth : Component
    {
        public ClothSphereColliderPair[] sphereColliders { get; set; } = new ClothSphereColliderPair[0];
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// The trigger is ignored here, while Unity sets the trigger parameter so transitions can
        /// fire.
        /// </summary>
        public void SetTrigger(string name) { }
    }
}
