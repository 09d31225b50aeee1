// Stand-in for the Unity engine's rendering types: Renderer (shared and per-renderer material instances, world
// bounds), MeshRenderer, SpriteRenderer, LineRenderer, MeshFilter, Mesh, Material, Shader, Texture, Sprite,
// Projector, Camera (Camera.main, rays from screen points), Screen, Gizmos, Graphics and GameObject.CreatePrimitive.
// Nothing is drawn: the values are only kept for the code that reads them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Texture : Object { }
    public class RenderTexture : Texture { }
    public class Sprite : Object { }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        internal int owner; // the Renderer (instance id) this material was instanced for
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { Serializer.CopyFields(source, this, new Dictionary<Object, Object>()); name = source.name; owner = 0; }
        public void SetFloat(string property, float value) => floats[property] = value;
        public float GetFloat(string property) => floats.TryGetValue(property, out float v) ? v : 0f;
    }

    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Renderer : Component
    {
        Material[] slots = new Material[0];
        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => slots.Length > 0 ? slots[0] : null;
            set { if (slots.Length == 0) slots = new Material[1]; slots[0] = value; }
        }
        // The first use makes the renderer its own copies, as the engine does, so changes stay on this renderer.
        public Material material
        {
            get => slots.Length > 0 ? Own(0) : null;
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { for (int i = 0; i < slots.Length; i++) Own(i); return (Material[])slots.Clone(); }
            set => slots = (Material[])value.Clone();
        }
        Material Own(int i)
        {
            var m = slots[i];
            if (m != null && m.owner != GetInstanceID())
            {
                slots[i] = m = new Material(m) { owner = GetInstanceID() };
                m.name += " (Instance)";
            }
            return m;
        }

        // World-space box around the mesh's local bounds (a point at the position when there is no mesh).
        public Bounds bounds
        {
            get
            {
                Bounds local = GetComponent<MeshFilter>()?.mesh?.bounds ?? new Bounds(Vector3.zero, Vector3.zero);
                var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { }

    // Nothing reads a line back, so its colours, widths and points are not kept.
    public class LineRenderer : Renderer
    {
        public void SetColors(Color start, Color end) { }
        public void SetWidth(float start, float end) { }
        public void SetPosition(int index, Vector3 position) { }
    }

    public class Projector : Behaviour
    {
        public float orthographicSize = 10f;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f, fieldOfView = 60f;
        public float aspect = (float)Screen.width / Screen.height;

        // Every camera made, in order (kept here so Camera.main does not scan all components); assets are not in a scene.
        static readonly List<Camera> all = new List<Camera>();
        static Camera() => Loop.OnReset += all.Clear;
        public Camera() => all.Add(this);

        /// <summary>The first enabled, active camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                all.RemoveAll(c => !c.Alive);
                return all.FirstOrDefault(c => c.enabled && !c.gameObject.isAsset && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera"));
            }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float x = position.x / Screen.width * 2f - 1f, y = position.y / Screen.height * 2f - 1f;
            Transform t = transform;
            if (orthographic)
                return new Ray(t.position + t.right * (x * orthographicSize * aspect) + t.up * (y * orthographicSize), t.forward);
            float h = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Ray(t.position, t.forward + t.right * (x * h * aspect) + t.up * (y * h));
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public sealed partial class GameObject
    {
        /// <summary>A blank mesh of the primitive's size with a renderer and the matching collider.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            Vector3 size = type switch
            {
                PrimitiveType.Capsule or PrimitiveType.Cylinder => new Vector3(1, 2, 1),
                PrimitiveType.Plane => new Vector3(10, 0, 10),
                PrimitiveType.Quad => new Vector3(1, 1, 0),
                _ => Vector3.one
            };
            go.AddComponent<MeshFilter>().mesh = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "Default-Material" };
            go.AddComponent(type switch
            {
                PrimitiveType.Cube => typeof(BoxCollider),
                PrimitiveType.Sphere => typeof(SphereCollider),
                PrimitiveType.Capsule or PrimitiveType.Cylinder => typeof(CapsuleCollider),
                _ => typeof(MeshCollider)
            });
            return go;
        }
    }
}
