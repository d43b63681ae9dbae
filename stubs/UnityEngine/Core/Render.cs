// Stand-in for UnityEngine (the Unity engine): rendering/physics components as plain data, Screen, Application.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Texture2D : Object
    {
        readonly int width, height;
        readonly Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        public void Apply() { }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// The texture, rect and pivot are ignored and an empty sprite comes back. Unity builds the
        /// sprite from that region of the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new();
    }

    public class Font : Object { public Font() { } public Font(string name) { this.name = name; } }
    /// <summary>
    /// Any name gives a new shader here, while Unity returns null for a shader it cannot find.
    /// </summary>
    public class Shader : Object { public static Shader Find(string name) => new() { name = name }; }
    public class Material : Object { public Material(Shader shader) { name = shader?.name ?? ""; } }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
    }
    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool loop { get; set; }
        public bool useWorldSpace { get; set; } = true;
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
    }

    // Nothing is animated: triggers are accepted and dropped.
    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;
        public void SetTrigger(string name) { }
    }
    public class Rigidbody : Component { public Vector3 linearVelocity { get; set; } }
    // A collider is an upright capsule of `radius` around its transform, from its foot up `height` metres.
    public class Collider : Component
    {
        public bool enabled { get; set; } = true; public float radius = 0.5f, height = 2f;
        protected internal virtual bool Inside(Vector3 p)
        {
            Vector3 b = transform.position;
            return p.y >= b.y && p.y <= b.y + height && new Vector2(p.x - b.x, p.z - b.z).magnitude <= radius;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    // The ray is walked in 0.1 m steps; it hits each enabled collider of an active object at its first step inside it.
    public static class Physics
    {
        /// <summary>
        /// layerMask and queryTriggerInteraction are ignored here, so every collider can be hit,
        /// while Unity filters hits by them.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = new List<RaycastHit>();
            var dir = direction.normalized;
            foreach (var c in GameObject.FindObjectsOfType<Collider>())
                for (float d = 0f; c.enabled && d <= maxDistance; d += 0.1f)
                {
                    Vector3 p = origin + dir * d;
                    if (!c.Inside(p)) continue;
                    hits.Add(new RaycastHit { point = p, distance = d, collider = c });
                    break;
                }
            return hits.ToArray();
        }
    }

    public struct LayerMask
    {
        static readonly List<string> names = new() { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
        // Unity's built-in layers keep their numbers; any other name gets the next free layer (8..31), always the same one.
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = names.IndexOf(layerName);
            if (i >= 0) return i;
            // Unity never creates layers: a name not set in the project's layer settings gives -1
            // there, while this stub assigns it a new number.
            if (names.Count >= 32) return -1;
            names.Add(layerName); return names.Count - 1;
        }
    }

    public static class Application { public static bool isFocused => true; }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }
}
