// Stand-in for the Unity engine (UnityEngine, UnityEngine.Networking, UnityEngine.AddressableAssets,
// UnityEngine.Rendering): objects, the hierarchy, the life cycle, physics queries, textures and asset
// bundles, written from what the plugin calls. Not the real engine; nothing is rendered.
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
        string objectName = "";
        public virtual string name { get => objectName; set => objectName = value; }
        internal bool destroyed;

        public static implicit operator bool(Object o) => o is object && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = !a, bn = !b;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && !this;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        /// <summary>
        /// Only a GameObject can be copied here: any other Object, a component included, fails the
        /// cast and throws InvalidCastException, while Unity copies a component's whole GameObject
        /// and returns the matching component of the copy.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
            => (T)(Object)Host.Clone((GameObject)(Object)original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (T)(Object)Host.Clone((GameObject)(Object)original, parent, false);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            GameObject clone = Host.Clone((GameObject)(Object)original, parent, false, o =>
            {
                o.transform.position = position;
                o.transform.rotation = rotation;
            });
            return (T)(Object)clone;
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            // A delay is measured against Time.fixedTime and carried out inside a later Host.Step;
            // with no delay the object goes at once, unlike Unity, where Destroy always waits
            // until the end of the current frame.
            if (t > 0f) Host.delayed.Add((obj, Time.fixedTime + t));
            else DestroyImmediate(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                go.transform.SetParent(null, false);
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
                {
                    foreach (Component c in t.gameObject.components) c.destroyed = true;
                    t.gameObject.destroyed = true;
                }
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        /// <summary>Set on a root that is a prefab: it and everything under it get no life-cycle calls.</summary>
        internal bool isPrefab;
        public bool activeSelf { get; private set; } = true;
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            Host.all.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
        /// <summary>Live: in the scene, not under a prefab, not destroyed.</summary>
        internal bool isLive
        {
            get
            {
                Transform t = transform;
                while (t.parent) t = t.parent;
                return !destroyed && !t.gameObject.isPrefab;
            }
        }

        /// <summary>
        /// Only the flag changes: no Awake, OnEnable or OnDisable is sent, unlike Unity, which
        /// sends them when an object turns active or inactive.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            // Awake comes at once even when the object or one of its parents is inactive, unlike
            // Unity, which holds Awake back until the object is active in the hierarchy.
            if (isLive && c is MonoBehaviour mb) Host.Awake(mb);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            void Walk(GameObject g)
            {
                if (!includeInactive && !g.activeSelf) return;
                found.AddRange(g.components.OfType<T>());
                foreach (Transform child in g.transform.children) Walk(child.gameObject);
            }
            if (includeInactive || activeInHierarchy) Walk(this);
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            if (parent) parent.children.Remove(this);
            parent = p;
            if (p) p.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            Vector3 ps = p ? p.lossyScale : Vector3.one;
            localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
        }

        public Vector3 position
        {
            get => TransformPoint(Vector3.zero);
            set => localPosition = parent ? parent.InverseTransformPoint(value) : value;
        }
        public Quaternion rotation
        {
            get => parent ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
        }
        public Vector3 lossyScale => parent ? Vector3.Scale(parent.lossyScale, localScale) : localScale;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parent ? parent.TransformPoint(inParent) : inParent;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parent ? parent.InverseTransformPoint(p) : p;
            Vector3 v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        /// <summary>A child by its path of names, "a/b".</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (!t) return null;
            }
            return t;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field: switching it sends no OnEnable or OnDisable, unlike Unity's property; a
        /// disabled behaviour is only skipped by Host.Step and Host.Frame.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
    }

    public class Camera : MonoBehaviour
    {
        /// <summary>The last camera the host made live; null until it makes one.</summary>
        public static Camera main { get; private set; }
        /// <summary>
        /// Unlike Unity, where main is the first enabled camera tagged MainCamera, no tag takes
        /// part here.
        /// </summary>
        void Awake() => main = this;
    }

    public class Material : Object { }

    public class Renderer : Component
    {
        public Material sharedMaterial;
    }

    public class SkinnedMeshRenderer : Renderer { }

    public class Collider : Component
    {
        internal virtual Vector3 worldCenter => transform.position;
        internal virtual float worldRadius => 0f;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        /// <summary>
        /// The height takes no part in any query: Physics treats the capsule as a sphere of radius
        /// round center, where Unity uses the full capsule shape.
        /// </summary>
        public float height = 2f;
        internal override Vector3 worldCenter => transform.TransformPoint(center);
        internal override float worldRadius => radius * transform.lossyScale.x;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    /// <summary>Queries over the live colliders of the masked layers, each a sphere round its centre.</summary>
    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        static IEnumerable<Collider> Colliders(int mask)
            => Host.Live<Collider>().Where(c => (mask & (1 << c.gameObject.layer)) != 0);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
            => Colliders(layerMask).Where(c => Vector3.Distance(c.worldCenter, position) <= radius + c.worldRadius).ToArray();

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // queryTriggerInteraction is ignored, and each hit carries only its collider, without
            // the point, normal and distance Unity fills in.
            Vector3 d = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders(layerMask))
            {
                // nearest point of the swept segment to the collider's centre
                float along = Mathf.Clamp(Vector3.Dot(c.worldCenter - origin, d), 0f, maxDistance);
                if (Vector3.Distance(origin + d * along, c.worldCenter) <= radius + c.worldRadius)
                    hits.Add(new RaycastHit { collider = c });
            }
            return hits.ToArray();
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
        /// <summary>
        /// Nothing changes deltaTime, so every Host.Frame sees 0.02, unlike Unity, where it is the
        /// measured time of the last frame.
        /// </summary>
        public static float deltaTime = 0.02f;
        public static float fixedTime;
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        Texture2D() => Reinitialize(2, 2);
        /// <summary>
        /// format and mipChain are ignored: pixels are always kept as Color values, with no
        /// mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) => Reinitialize(width, height);

        internal void Reinitialize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[w * h];
        }

        /// <summary>
        /// An array of any length is taken and kept, unlike Unity, which rejects one whose length
        /// differs from width times height.
        /// </summary>
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
            => new Sprite { texture = texture, rect = rect, name = texture ? texture.name : "" };
    }

    public static class ImageConversion
    {
        /// <summary>Decodes a PNG or JPEG into the texture, resizing it; rows bottom-up as in Unity.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            tex.Reinitialize(img.Width, img.Height);
            var px = new Color[img.Width * img.Height];
            for (int y = 0; y < img.Height; y++)
                for (int x = 0; x < img.Width; x++)
                {
                    int i = ((img.Height - 1 - y) * img.Width + x) * 4;
                    px[y * img.Width + x] = new Color(img.Data[i] / 255f, img.Data[i + 1] / 255f, img.Data[i + 2] / 255f, img.Data[i + 3] / 255f);
                }
            tex.SetPixels(px);
            return true;
        }
    }

    public class RuntimeAnimatorController : Object { }
    public class Avatar : Object { }
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    /// <summary>Keeps its parameters and prints each change; plays nothing.</summary>
    public class Animator : Behaviour
    {
        public AnimatorCullingMode cullingMode;
        public bool applyRootMotion;
        public RuntimeAnimatorController runtimeAnimatorController;
        public Avatar avatar;
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public void SetBool(string name, bool value) { values[name] = value ? 1f : 0f; Host.Print($"[anim] {this.name} {name} = {value}"); }
        public void SetFloat(string name, float value) { values[name] = value; Host.Print($"[anim] {this.name} {name} = {value:F2}"); }
        public float GetFloat(string name) => values.TryGetValue(name, out float v) ? v : 0f;
    }

    /// <summary>
    /// A text file, one asset path a line. "&lt;prefab&gt;/&lt;child&gt;/..." adds that chain of
    /// children to the prefab, "@ x y z" after it sets the last one's local position, and
    /// ": SkinnedMeshRenderer" puts a renderer with a blank material named after it on the last one.
    /// </summary>
    public class AssetBundle : Object
    {
        readonly List<string> paths = new List<string>();
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundle = new AssetBundle { name = System.IO.Path.GetFileName(path) };
            foreach (string line in File.ReadAllLines(path))
                if (line.Trim().Length > 0) bundle.paths.Add(line.Trim());
            return bundle;
        }

        public T LoadAsset<T>(string path) where T : Object
        {
            if (loaded.TryGetValue(path, out Object o)) return o as T;
            if (!paths.Any(p => AssetPath(p) == path)) return null;
            if (typeof(T) == typeof(GameObject)) o = BuildPrefab(path);
            else o = (Object)Activator.CreateInstance(typeof(T), true);
            o.name = path;
            loaded[path] = o;
            return (T)o;
        }

        static string AssetPath(string line) => line.Split(new[] { " @ ", " : " }, StringSplitOptions.None)[0].Trim();

        GameObject BuildPrefab(string path)
        {
            var root = new GameObject(path) { isPrefab = true };
            foreach (string line in paths.Where(p => AssetPath(p).StartsWith(path + "/")))
            {
                Transform t = root.transform;
                foreach (string part in AssetPath(line).Substring(path.Length + 1).Split('/'))
                {
                    Transform next = t.Find(part);
                    if (!next)
                    {
                        next = new GameObject(part).transform;
                        next.SetParent(t, false);
                    }
                    t = next;
                }
                int at = line.IndexOf(" @ ");
                if (at >= 0)
                {
                    float[] v = line.Substring(at + 3).Split(' ')[0..3].Select(n => float.Parse(n, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                    t.localPosition = new Vector3(v[0], v[1], v[2]);
                }
                if (line.EndsWith(": SkinnedMeshRenderer"))
                    t.gameObject.AddComponent<SkinnedMeshRenderer>().sharedMaterial = new Material { name = t.name };
            }
            return root;
        }
    }

    /// <summary>The stand-in's own loop: life-cycle calls, the physics step, and printing.</summary>
    public static class Host
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal static readonly List<(Object obj, float at)> delayed = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static void Print(string line) => System.Console.WriteLine(line);

        /// <summary>Every component of type T on a live, active object.</summary>
        internal static IEnumerable<T> Live<T>() where T : Component
        {
            all.RemoveAll(g => g.destroyed);
            return all.Where(g => g.isLive && g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToList();
        }

        /// <summary>One physics step: Start once, then FixedUpdate on every live behaviour.</summary>
        public static void Step()
        {
            List<MonoBehaviour> live = Live<MonoBehaviour>().Where(b => b.enabled).ToList();
            foreach (MonoBehaviour b in live.Where(b => !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (MonoBehaviour b in live)
                if (b && b.enabled && b.gameObject.isLive) Send(b, "FixedUpdate");
            Time.fixedTime += Time.fixedDeltaTime;
            foreach (var d in delayed.Where(d => d.at <= Time.fixedTime).ToList())
            {
                delayed.Remove(d);
                Object.Destroy(d.obj);
            }
        }

        public static void Step(int count)
        {
            for (int i = 0; i < count; i++) Step();
        }

        /// <summary>One frame: Update on every live behaviour.</summary>
        public static void Frame()
        {
            foreach (MonoBehaviour b in Live<MonoBehaviour>().Where(b => b.enabled)) Send(b, "Update");
        }

        internal static void Awake(MonoBehaviour b)
        {
            if (b.awoken) return;
            b.awoken = true;
            Send(b, "Awake");
        }

        static void Send(MonoBehaviour b, string message)
        {
            Type type = b.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo m))
            {
                for (Type t = type; m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = m;
            }
            try { m?.Invoke(b, null); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        /// <summary>
        /// Copies a hierarchy; every field of the copy's components that points into the original
        /// points at the matching copy. A live copy gets Awake once it is whole.
        /// </summary>
        internal static GameObject Clone(GameObject original, Transform parent, bool asPrefab, Action<GameObject> place = null)
        {
            var map = new Dictionary<Object, Object>();
            GameObject Copy(GameObject src, Transform into)
            {
                var go = new GameObject(src.name) { layer = src.layer };
                go.SetActive(src.activeSelf);
                map[src] = go;
                map[src.transform] = go.transform;
                Transform t = go.transform;
                t.localPosition = src.transform.localPosition;
                t.localRotation = src.transform.localRotation;
                t.localScale = src.transform.localScale;
                if (into) t.SetParent(into, false);
                foreach (Component c in src.components.Skip(1))
                {
                    var copy = (Component)MemberwiseCopy.Invoke(c, null);
                    copy.gameObject = go;
                    if (copy is MonoBehaviour mb) mb.awoken = mb.started = false;
                    go.components.Add(copy);
                    map[c] = copy;
                }
                foreach (Transform child in src.transform.children) Copy(child.gameObject, t);
                return go;
            }

            GameObject clone = Copy(original, null);
            clone.name = asPrefab ? original.name : original.name + "(Clone)";
            clone.isPrefab = asPrefab;
            foreach (Component c in map.Values.OfType<Component>().Where(c => !(c is Transform)))
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(c, Remap(f.GetValue(c), map, 0));
            if (parent) clone.transform.SetParent(parent, false);
            place?.Invoke(clone);
            if (clone.isLive)
                foreach (MonoBehaviour mb in clone.GetComponentsInChildren<MonoBehaviour>(true)) Awake(mb);
            return clone;
        }

        static readonly MethodInfo MemberwiseCopy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static object Remap(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case Delegate _: return null;   // events are not copied, as in Unity
                case Array a when depth < 2:
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(Remap(arr.GetValue(i), map, depth + 1), i);
                    return arr;
                case IDictionary d:
                    var dict = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry e in d) dict.Add(e.Key, e.Value);
                    return dict;
                case IList l when value.GetType().IsGenericType && depth < 2:
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in l) list.Add(Remap(item, map, depth + 1));
                    return list;
            }
            Type type = value.GetType();
            if (!type.IsValueType || type.IsPrimitive || type.IsEnum || depth >= 2) return value;
            object boxed = value;
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                f.SetValue(boxed, Remap(f.GetValue(boxed), map, depth + 1));
            return boxed;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.Networking
{
    /// <summary>Single player: this machine is the server.</summary>
    public static class NetworkServer
    {
        /// <summary>
        /// A fixed true, unlike UNET, where active is true only while a server is running.
        /// </summary>
        public static bool active = true;
    }

    public class NetworkWriter
    {
        readonly BinaryWriter w = new BinaryWriter(new MemoryStream());
        public void Write(byte v) => w.Write(v);
        public void Write(bool v) => w.Write(v);
        public void Write(Vector3 v) { w.Write(v.x); w.Write(v.y); w.Write(v.z); }
    }

    public class NetworkReader
    {
        readonly BinaryReader r;
        public NetworkReader(byte[] data) => r = new BinaryReader(new MemoryStream(data));
        public byte ReadByte() => r.ReadByte();
        public bool ReadBoolean() => r.ReadBoolean();
        public Vector3 ReadVector3() => new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
    }
}

namespace UnityEngine.AddressableAssets
{
    public struct AsyncOperationHandle<T>
    {
        internal T result;
        /// <summary>
        /// The result is set when the handle is made, so this never waits; an unknown key gives a
        /// null result here, where Addressables reports a failed operation instead.
        /// </summary>
        public T WaitForCompletion() => result;
    }

    /// <summary>The game's assets by key: the commando body and blank effects; any other key gives null.</summary>
    public static class Addressables
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
        {
            string k = key.ToString();
            if (!assets.TryGetValue(k, out Object o))
            {
                o = k == RoR2.GameAssets.CommandoKey ? RoR2.GameAssets.Commando()
                    : RoR2.GameAssets.EffectKeys.Contains(k) ? new GameObject(Path.GetFileNameWithoutExtension(k)) { isPrefab = true }
                    : null;
                assets[k] = o;
            }
            return new AsyncOperationHandle<T> { result = o as T };
        }
    }
}
