// Stand-in for the Unity engine: plain objects, a player loop (Engine.Frame) and real vector math;
// nothing is rendered.
#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { DontUnloadUnusedAsset, HideAndDontSave }
    public enum LightType { Point }
    public enum TextureWrapMode { Repeat, Clamp }

    // Unity's rule: a destroyed object equals null.
    public class Object
    {
        internal bool dead;
        public string name = "";
        public HideFlags hideFlags;
        public static void Destroy(Object o) => Engine.doomed.Add(o);
        public static bool operator ==(Object? a, Object? b) => a is null || a.dead ? b is null || b.dead : ReferenceEquals(a, b);
        public static bool operator !=(Object? a, Object? b) => !(a == b);
    }

    // The player loop: Start, Update, LateUpdate, coroutines, network events, then what Destroy marked.
    public static class Engine
    {
        internal static readonly List<GameObject> all = new();
        internal static readonly List<MonoBehaviour> live = new();
        internal static readonly List<Object> doomed = new();
        internal static readonly List<(MonoBehaviour by, IEnumerator run)> routines = new();

        public static void Frame()
        {
            MonoBehaviour[] now = live.ToArray();
            foreach (var b in now) if (b != null && !b.started) { b.started = true; b.Call("Start"); }
            foreach (var b in now) if (b != null) b.Call("Update");
            foreach (var b in now) if (b != null) b.Call("LateUpdate");
            // Coroutines advance once per frame, after LateUpdate, and ignore what they yield. In
            // Unity, yield null resumes before LateUpdate, and wait objects delay the coroutine.
            foreach (var r in routines.ToArray()) if (r.by == null || !r.run.MoveNext()) routines.Remove(r);
            Photon.Pun.PhotonNetwork.Deliver();
            foreach (var o in doomed.ToArray()) Kill(o);
            doomed.Clear();
            // Every frame adds exactly 0.1 seconds, unlike Unity, where time follows the real
            // length of each frame.
            Time.time += 0.1f;
        }

        internal static void Kill(Object o)
        {
            if (o.dead) return;
            o.dead = true;
            if (o is GameObject g)
            {
                all.Remove(g);
                foreach (var c in g.parts.ToArray()) Kill(c);
                foreach (var t in g.transform.children.ToArray()) Kill(t.gameObject);
            }
            else if (o is Component c)
            {
                c.gameObject.parts.Remove(c);
                if (c is Transform t) t.SetParent(null, false);
                // Only OnDisable runs when a behaviour is removed, unlike Unity, which also sends
                // OnDestroy.
                if (c is MonoBehaviour b) { live.Remove(b); b.Call("OnDisable"); }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> parts = new();
        public Transform transform;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.all.Add(this);
            transform = (Transform)AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var t in components) if (t != typeof(RectTransform)) AddComponent(t);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true)!;
            c.gameObject = this;
            parts.Add(c);
            if (c is MonoBehaviour b) { Engine.live.Add(b); b.Call("Awake"); b.Call("OnEnable"); }
            return c;
        }

        public T GetComponent<T>() => parts.OfType<T>().FirstOrDefault()!;
        public static GameObject? Find(string name) => Engine.all.FirstOrDefault(g => g.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject = null!;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            transform.Tree().SelectMany(t => t.gameObject.parts.OfType<T>()).ToArray();
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        internal void Call(string method)
        {
            // An exception thrown by a message escapes the frame with its original type. Unity
            // instead logs it and goes on with the other objects.
            try { GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null); }
            catch (TargetInvocationException e) { throw e.InnerException!; }
        }

        public void StartCoroutine(IEnumerator routine) { if (routine.MoveNext()) Engine.routines.Add((this, routine)); }
    }

    // Position and rotation are set as on a root object; a child's are read through its parent.
    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        private Transform? up_;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform? parent { get => up_; set => SetParent(value, true); }
        /// <summary>
        /// worldPositionStays is ignored and the local values are kept. In Unity, passing true
        /// adjusts them so the world position stays the same.
        /// </summary>
        public void SetParent(Transform? p, bool worldPositionStays) { up_?.children.Remove(this); up_ = p; p?.children.Add(this); }
        public Vector3 position
        {
            get => up_ == null ? localPosition : up_.position + up_.rotation * Vector3.Scale(up_.lossyScale, localPosition);
            set => localPosition = value;
        }
        public Quaternion rotation { get => up_ == null ? localRotation : up_.rotation * localRotation; set => localRotation = value; }
        public Vector3 lossyScale => up_ == null ? localScale : Vector3.Scale(up_.lossyScale, localScale);
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        internal IEnumerable<Transform> Tree() => new[] { this }.Concat(children.SelectMany(c => c.Tree()));
    }

    public class RectTransform : Transform { public Rect rect; }
    public struct Rect { public float height; }
    public struct Bounds { public Vector3 center, size; }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) => (this.x, this.y) = (x, y);
        public static Vector2 zero => new(0, 0);
        public static Vector2 up => new(0, 1);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float f) => new(a.x * f, a.y * f);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 up => new(0, 1, 0);
        public static Vector3 forward => new(0, 0, 1);
        public float sqrMagnitude => Dot(this, this);
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Min(Vector3 a, Vector3 b) => new(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public static Vector3 Max(Vector3 a, Vector3 b) => new(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        /// <summary>
        /// A zero normal gives NaN here, unlike Unity, which returns the vector unchanged.
        /// </summary>
        public static Vector3 ProjectOnPlane(Vector3 v, Vector3 n) => v - n * (Dot(v, n) / Dot(n, n));
        /// <summary>
        /// A zero-length vector gives NaN here, unlike Unity, which returns 0.
        /// </summary>
        public static float Angle(Vector3 a, Vector3 b) =>
            (float)(Math.Acos(Math.Max(-1, Math.Min(1, Dot(a, b) / (a.magnitude * b.magnitude)))) * 180 / Math.PI);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);
        public static Quaternion identity => new(0, 0, 0, 1);

        public static Quaternion Euler(float x, float y, float z) => Axis(0, 1, 0, y) * Axis(1, 0, 0, x) * Axis(0, 0, 1, z);
        private static Quaternion Axis(float ax, float ay, float az, float deg)
        {
            float s = (float)Math.Sin(deg * Math.PI / 360);
            return new(ax * s, ay * s, az * s, (float)Math.Cos(deg * Math.PI / 360));
        }

        // With world up, as every caller passes, there is no roll.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) => Euler(
            (float)(-Math.Asin(forward.y / forward.magnitude) * 180 / Math.PI),
            (float)(Math.Atan2(forward.x, forward.z) * 180 / Math.PI), 0);

        public Vector3 eulerAngles => new(Deg(Math.Asin(Math.Max(-1, Math.Min(1, -2 * (y * z - w * x))))),
            Deg(Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))), Deg(Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));
        private static float Deg(double radians) => (float)((radians * 180 / Math.PI + 360) % 360);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * new Quaternion(-q.x, -q.y, -q.z, q.w);
            return new(r.x, r.y, r.z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
        public static Color white => new(1, 1, 1);
        public static Color black => new(0, 0, 0);
        public static Color red => new(1, 0, 0);
        public static Color green => new(0, 1, 0);
        public static Color yellow => new(1, 0.92f, 0.016f);
        public static Color operator *(Color c, float f) => new(c.r * f, c.g * f, c.b * f, c.a * f);
    }

    public static class Time { public static float time; }

    public class Mesh : Object
    {
        private List<int>[] triangles = { };
        public Rendering.IndexFormat indexFormat;
        public Vector3[] vertices = { };
        public Bounds bounds;
        public int subMeshCount { get => triangles.Length; set => Array.Resize(ref triangles, value); }
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetNormals(List<Vector3> n) { } // nothing is lit or textured
        public void SetUVs(int channel, List<Vector2> u) { }
        public void SetTriangles(List<int> t, int submesh) => triangles[submesh] = new(t);
        public int[] GetTriangles(int submesh) => triangles[submesh].ToArray();

        public void RecalculateBounds()
        {
            Vector3 min = vertices.Aggregate(Vector3.Min), max = vertices.Aggregate(Vector3.Max);
            bounds = new Bounds { center = (min + max) * 0.5f, size = max - min };
        }
    }

    public class Texture : Object { public TextureWrapMode wrapMode; }
    public class Texture2D : Texture { public Texture2D(int width, int height) { } }
    /// <summary>
    /// Returns true for any bytes and leaves the texture unchanged. Unity decodes the image and
    /// returns false for data it cannot read.
    /// </summary>
    public static class ImageConversion { public static bool LoadImage(Texture2D tex, byte[] data) => true; } // nothing is drawn

    /// <summary>
    /// Any name gives a new shader here, unlike Unity, which returns null for a shader it cannot
    /// find.
    /// </summary>
    public class Shader : Object { public static Shader Find(string name) => new() { name = name }; }

    public class Material : Object
    {
        private readonly Dictionary<string, object?> properties = new();
        public Texture? mainTexture;
        /// <summary>
        /// color and mainTexture are separate from the named properties here. In Unity they read
        /// and write the material's main color and main texture properties.
        /// </summary>
        public Color color = Color.white;
        public Material(Shader shader) { }
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetTexture(string name, Texture? value) => properties[name] = value;
        public Color GetColor(string name) => (Color)properties[name]!;
        public void EnableKeyword(string keyword) { }
    }

    public class MeshFilter : Component { public Mesh? sharedMesh; }
    public class MeshRenderer : Component { public Material[] sharedMaterials = { }; }
    public abstract class Collider : Component { public abstract Bounds bounds { get; } }

    public class BoxCollider : Collider
    {
        public Vector3 center, size;
        /// <summary>
        /// The size is the scaled box without its rotation, unlike Unity, where bounds enclose the
        /// rotated box along the world axes.
        /// </summary>
        public override Bounds bounds => new()
        {
            center = transform.position + transform.rotation * Vector3.Scale(transform.lossyScale, center),
            size = Vector3.Scale(transform.lossyScale, size),
        };
    }

    public class Light : Component { public LightType type; public Color color; public float range, intensity; }
    public class CanvasGroup : Component { public float alpha = 1; }

    public class Camera : Component
    {
        private static Camera? last;
        public Camera() => last = this;
        /// <summary>
        /// The last Camera constructed becomes main here, unlike Unity, which picks an enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera main => last!;
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }
}
