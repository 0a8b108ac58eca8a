// Stand-in for the Unity engine (UnityEngine), which can't run here: objects and components with
// Unity's life cycle and fixed step, transforms, vectors, box-collider raycasts and asset bundles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
        internal virtual bool exists => true;

        public static implicit operator bool(Object o) => (object)o != null && o.exists;

        /// <summary>
        /// Only a GameObject and its children are flagged, and at once; a component passed here is
        /// left in place. Unity instead removes that component, and it destroys objects only after
        /// the current frame.
        /// </summary>
        public static void Destroy(Object o) => (o as GameObject)?.MarkDestroyed();

        // A copy of the original's hierarchy: each component made anew and given the original's
        // serialized fields, references into the hierarchy pointing at the copies; then awoken.
        public static T Instantiate<T>(T original) where T : Object
        {
            var copies = new Dictionary<object, object>();
            Copy(original as GameObject ?? (original as Component).gameObject, null, copies);
            foreach (var pair in copies)
                if (pair.Key is Component component)
                    for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
                        foreach (var field in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                            if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsNotSerialized)
                                field.SetValue(pair.Value, Map(field.GetValue(component), copies));
            foreach (var behaviour in copies.Values.OfType<MonoBehaviour>().ToList())
                Engine.Call(behaviour, "Awake");
            return (T)copies[original];
        }

        static void Copy(GameObject original, Transform parent, Dictionary<object, object> copies)
        {
            var copy = new GameObject(original.name) { layer = original.layer, transform = { parent = parent } };
            copy.SetActive(original.activeSelf);
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            foreach (var component in original.components.Skip(1))
                copies[component] = copy.Attach(component.GetType());
            foreach (var child in original.transform.children)
                Copy(child.gameObject, copy.transform, copies);
        }

        static object Map(object value, Dictionary<object, object> copies)
        {
            if (value != null && copies.TryGetValue(value, out var copy))
                return copy;
            if (value is Array array)
            {
                var result = (Array)array.Clone();
                for (int i = 0; i < array.Length; i++)
                    result.SetValue(Map(array.GetValue(i), copies), i);
                return result;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var result = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list)
                    result.Add(Map(item, copies));
                return result;
            }
            return value;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        // Made while a bundle's asset loads: never live itself, only its copies.
        internal readonly bool asset = AssetBundle.loading;
        bool destroyed;
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
        public Transform transform { get; }
        internal override bool exists => !destroyed;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = (Transform)Attach(typeof(Transform));
            if (!asset)
                Engine.objects.Add(this);
        }

        /// <summary>
        /// Only the flag changes and no OnEnable or OnDisable runs, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Runs Awake but not OnEnable, unlike Unity.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var component = Attach(type);
            if (!asset)
                Engine.Call(component, "Awake");
            return component;
        }

        internal Component Attach(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        internal void MarkDestroyed()
        {
            destroyed = true;
            foreach (var child in transform.children)
                child.gameObject.MarkDestroyed();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal override bool exists => gameObject;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }

    public class ScriptableObject : Object { }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Engine.Step moves the transform by this each step with no gravity, mass, drag or
        /// collision, unlike Unity's Rigidbody, which applies gravity by default.
        /// </summary>
        public Vector3 velocity;
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }
        public Vector3 position
        {
            // The parents' scale is not applied to localPosition here, whereas Unity's world
            // position includes it.
            get => parent ? parent.position + parent.rotation * localPosition : localPosition;
            set => localPosition = parent ? Quaternion.Inverse(parent.rotation) * (value - parent.position) : value;
        }
        public Quaternion rotation
        {
            get => parent ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
        }
        public Vector3 forward => rotation * Vector3.forward;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => default;
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        /// <summary>
        /// Any index other than 0 or 1 reads and writes z, whereas Unity throws for an index
        /// outside 0 to 2.
        /// </summary>
        public float this[int i]
        {
            get => i == 0 ? x : i == 1 ? y : z;
            set { if (i == 0) x = value; else if (i == 1) y = value; else z = value; }
        }
        public float magnitude => (float)Math.Sqrt(Dot(this, this));
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public void Normalize() => this = normalized;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float Angle(Vector3 from, Vector3 to) => (float)(Math.Acos(Math.Max(-1, Math.Min(1, Dot(from.normalized, to.normalized)))) * 180 / Math.PI);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => a + -b;
        public static Vector3 operator -(Vector3 a) => a * -1;
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static Vector3 operator *(float f, Vector3 a) => a * f;
        public static Vector3 operator /(Vector3 a, float f) => a * (1 / f);
        public override string ToString() => FormattableString.Invariant($"({x:0.0;-0.0;0.0}, {y:0.0;-0.0;0.0}, {z:0.0;-0.0;0.0})");
    }

    // A rotation, held as the axes it turns right, up and forward into.
    public struct Quaternion
    {
        Vector3 right, up, forward;

        public static Quaternion identity => new Quaternion { right = new Vector3(1, 0, 0), up = Vector3.up, forward = Vector3.forward };

        public static Quaternion LookRotation(Vector3 forward)
        {
            var f = forward.normalized;
            var r = Vector3.Cross(Vector3.up, f).normalized;
            return new Quaternion { right = r, up = Vector3.Cross(f, r), forward = f };
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion
        {
            right = new Vector3(q.right.x, q.up.x, q.forward.x),
            up = new Vector3(q.right.y, q.up.y, q.forward.y),
            forward = new Vector3(q.right.z, q.up.z, q.forward.z)
        };

        public static Vector3 operator *(Quaternion q, Vector3 v) => q.right * v.x + q.up * v.y + q.forward * v.z;
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion { right = a * b.right, up = a * b.up, forward = a * b.forward };
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Transform transform;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public enum QueryTriggerInteraction { Ignore }

    // A box, held axis-aligned around its transform's position.
    public class BoxCollider : Component
    {
        public Vector3 center, size = new Vector3(1, 1, 1);

        // Where a ray from outside the box enters it.
        internal bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            // Neither the transform's rotation nor its scale is applied to center or size, unlike
            // Unity, whose box turns and scales with its transform.
            var offset = origin - transform.position - center;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            normal = default;
            for (int i = 0; i < 3; i++)
            {
                float half = size[i] / 2, sign = Math.Sign(direction[i]);
                if (sign == 0)
                {
                    if (Math.Abs(offset[i]) > half)
                        exit = float.NegativeInfinity;
                    continue;
                }
                float near = (-sign * half - offset[i]) / direction[i];
                if (near > enter)
                {
                    enter = near;
                    normal = default;
                    normal[i] = -sign;
                }
                exit = Math.Min(exit, (sign * half - offset[i]) / direction[i]);
            }
            distance = enter;
            return enter >= 0 && enter <= exit;
        }
    }

    public static class Physics
    {
        /// <summary>
        /// The trigger-interaction argument is not read.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => RaycastAll(origin, direction, maxDistance, layerMask).Length > 0;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            var hits = RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        // The box colliders of the masked layers that the ray enters, nearest first.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            direction.Normalize();
            var hits = new List<RaycastHit>();
            foreach (var box in Engine.All<BoxCollider>())
                if ((layerMask >> box.gameObject.layer & 1) == 1 && box.Raycast(origin, direction, out var distance, out var normal) && distance <= maxDistance)
                    hits.Add(new RaycastHit { point = origin + direction * distance, normal = normal, distance = distance, transform = box.transform });
            return hits.OrderBy(hit => hit.distance).ToArray();
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at a sixtieth of a second and read-only, unlike Unity, where it defaults to 0.02
        /// and can be set.
        /// </summary>
        public static float fixedDeltaTime => 1 / 60f;
        public static float fixedTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// Warnings and errors go to the console just as plain messages do, with no severity of
        /// their own, unlike Unity.
        /// </summary>
        public static void LogWarning(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine(message);
    }

    // Stands in for a built bundle with an assembly: its assets are the assembly's public static fields.
    public class AssetBundle : Object
    {
        internal static bool loading;
        Assembly assembly;

        public static AssetBundle LoadFromFile(string path)
            => File.Exists(path) ? new AssetBundle { assembly = Assembly.Load(File.ReadAllBytes(path)) } : null;

        public T LoadAsset<T>(string name) where T : Object
        {
            loading = true;
            try
            {
                return (T)assembly.GetTypes().Select(type => type.GetField(name, BindingFlags.Public | BindingFlags.Static)).FirstOrDefault(field => field != null)?.GetValue(null);
            }
            finally
            {
                loading = false;
            }
        }
    }

    // The host's part of the engine: the live objects and the fixed step.
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();

        // Behaviours start and step, then rigidbodies move, then time advances; destroyed objects leave.
        public static void Step()
        {
            foreach (var behaviour in All<MonoBehaviour>())
            {
                if (!behaviour || !behaviour.enabled)
                    continue;
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
                Call(behaviour, "FixedUpdate");
            }
            foreach (var body in All<Rigidbody>())
                body.transform.position += body.velocity * Time.fixedDeltaTime;
            Time.fixedTime += Time.fixedDeltaTime;
            objects.RemoveAll(o => !o);
        }

        public static void Clear()
        {
            objects.ForEach(Object.Destroy);
            objects.Clear();
        }

        // The components of every live, active object.
        public static List<T> All<T>() => objects.Where(o => o && o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).ToList();

        internal static void Call(Component component, string method)
            => component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(component, null);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is dropped, so the attribute has no effect here; Unity adds the required
        /// component when the one carrying it is added.
        /// </summary>
        public RequireComponent(Type requiredComponent) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class Tooltip : Attribute
    {
        public Tooltip(string tooltip) { }
    }
}

namespace UnityEngine.Networking
{
    public class NetworkingPlaceholder { }
}
