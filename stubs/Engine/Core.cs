// Stand-in for the Unity engine's core: objects, components and their hierarchy, the messages
// (Awake, Start, Update, FixedUpdate, OnDisable...), coroutines, Invoke and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        internal static int NextId() => ++lastId;
        internal int id = NextId();
        internal bool destroyed;
        string objectName;
        public virtual string name { get => objectName; set => objectName = value; }

        // A destroyed object compares equal to null, as in the engine.
        static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => o is Object other ? this == other : o is null && Dead(this);
        public override int GetHashCode() => id;

        public static void Destroy(Object obj) { if (obj is not null) Host.toDestroy.Add(obj); }

        public static T Instantiate<T>(T original) where T : Object => Host.Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Host.Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Host.Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Host.Clone(original, parent, position, rotation);

        public static T FindObjectOfType<T>() where T : Object =>
            Host.objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws when a tag not defined in the
        /// project is assigned.
        /// </summary>
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;

        public GameObject() : this("GameObject") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Host.objects.Add(this);
        }

        public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == activeSelf) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy) Host.ActiveChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            Attach(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour m && activeInHierarchy && !Host.building) Host.Wake(m);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        // The object itself is always searched; below it, inactive children only when asked.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Searched(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();
        internal IEnumerable<GameObject> Searched(bool includeInactive) =>
            new[] { this }.Concat(transform.children.ToList().Where(c => includeInactive || c.gameObject.activeSelf).SelectMany(c => c.gameObject.Searched(includeInactive)));
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t is not null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        public bool CompareTag(string t) => tag == t;

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws; both
        /// return only active objects.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string t) => Host.objects.FirstOrDefault(g => g.activeInHierarchy && g.tag == t);
        public static GameObject Find(string name) => Host.objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public bool CompareTag(string t) => gameObject.CompareTag(t);
        internal Component Copy()
        {
            // MemberwiseClone copies every field, private unserialized ones too, and lets lists
            // and arrays be shared with the original. Unity's Instantiate copies serialized fields
            // only, giving each copy its own lists.
            var c = (Component)MemberwiseClone();
            c.id = NextId();
            return c;
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (value == isEnabled) return;
                isEnabled = value;
                if (this is MonoBehaviour m && m.awoken && gameObject.activeInHierarchy) Host.Call(m, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal string method;
        internal IEnumerator routine;
        internal float wakeAt;
        internal int frame;
        internal bool stopped;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public void Invoke(string method, float time) => InvokeRepeating(method, time, -1);
        public void InvokeRepeating(string method, float time, float repeatRate) =>
            Host.invokes.Add(new Host.Invocation { owner = this, method = method, at = Time.time + time, rate = repeatRate });
        public void CancelInvoke(string method) => Host.invokes.RemoveAll(i => ReferenceEquals(i.owner, this) && i.method == method);
        public bool IsInvoking(string method) => Host.invokes.Exists(i => ReferenceEquals(i.owner, this) && i.method == method);

        public Coroutine StartCoroutine(string method, object value = null) =>
            Start((IEnumerator)Host.Call(this, method, value), method);
        public Coroutine StartCoroutine(IEnumerator routine) => Start(routine, null);

        Coroutine Start(IEnumerator routine, string method)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this, method = method, routine = routine };
            Host.Advance(c);
            return c;
        }

        public void StopCoroutine(string method)
        {
            foreach (var c in Host.coroutines.Where(c => ReferenceEquals(c.owner, this) && c.method == method)) c.stopped = true;
        }
        public void StopAllCoroutines()
        {
            foreach (var c in Host.coroutines.Where(c => ReferenceEquals(c.owner, this))) c.stopped = true;
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value); }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
        }

        public Vector3 lossyScale
        {
            get
            {
                if (parent is null) return localScale;
                Vector3 p = parent.lossyScale;
                return new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
            }
        }

        public Vector3 position
        {
            get
            {
                if (parent is null) return localPosition;
                Vector3 s = parent.lossyScale;
                return parent.position + parent.rotation * new Vector3(localPosition.x * s.x, localPosition.y * s.y, localPosition.z * s.z);
            }
            set
            {
                if (parent is null) { localPosition = value; return; }
                Vector3 s = parent.lossyScale;
                // Only the parent's z angle is undone, so this matches Unity only for rotations
                // about z.
                Vector3 d = Quaternion.Euler(0, 0, -parent.rotation.eulerAngles.z) * (value - parent.position);
                localPosition = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
            }
        }

        public Quaternion rotation
        {
            get => parent is null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent is null ? value : Quaternion.Euler(0, 0, value.eulerAngles.z - parent.rotation.eulerAngles.z);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// A root object reports index 0 here, while Unity gives its place among the scene's root
        /// objects.
        /// </summary>
        public int GetSiblingIndex() => parent is null ? 0 : parent.children.IndexOf(this);
    }

    /// <summary>
    /// Unity's RectTransform replaces an object's Transform, but here it is a separate component
    /// added next to it, and objects have none unless one is added.
    /// </summary>
    public class RectTransform : Component
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
    }

    /// <summary>The frame loop of the engine, driven by the host program (the start or a test).</summary>
    public static class Host
    {
        internal class Invocation { public MonoBehaviour owner; public string method; public float at, rate; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static bool building;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static float fixedTime;
        static int frameCount;

        /// <summary>All live objects, scene and prefab holders alike, in the order they were made.</summary>
        public static IReadOnlyList<GameObject> Objects => objects;

        /// <summary>One frame: Start where due, the fixed steps with physics, Update, Invoke and coroutines,
        /// then the destroys and the scene load that the frame asked for.</summary>
        public static void Frame()
        {
            frameCount++;
            StartPending();
            // Each frame advances game time by exactly fixedDeltaTime times timeScale, so at a
            // time scale of 1 every frame runs one FixedUpdate; Unity's frames take real time.
            float dt = Time.fixedDeltaTime * Time.timeScale;
            fixedTime += dt;
            while (fixedTime >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedTime -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
            }
            Time.deltaTime = dt;
            Time.time += dt;
            Broadcast("Update");
            foreach (var i in invokes.ToList())
            {
                if (i.at > Time.time || !invokes.Contains(i)) continue;
                if (i.rate > 0) i.at += i.rate; else invokes.Remove(i);
                Call(i.owner, i.method);
            }
            coroutines.RemoveAll(c => c.stopped || c.owner.destroyed);
            foreach (var c in coroutines.ToList())
                if (!c.stopped && c.frame != frameCount && c.wakeAt <= Time.time) Advance(c);
            Input.EndFrame();
            DestroyPending();
            SceneManagement.SceneManager.EndFrame();
        }

        static void StartPending()
        {
            foreach (var m in Behaviours().Where(m => !m.started).ToList())
            {
                m.started = true;
                Call(m, "Start");
            }
        }

        static IEnumerable<MonoBehaviour> Behaviours() =>
            objects.ToList().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>().ToList())
                .Where(m => m.awoken && m.enabled && !m.destroyed);

        static void Broadcast(string message)
        {
            foreach (var m in Behaviours().Where(m => m.started).ToList())
                if (m.gameObject.activeInHierarchy && m.enabled) Call(m, message);
        }

        /// <summary>Sends a message with its argument to every script on the object, as the engine does.</summary>
        internal static void Send(GameObject target, string message, object arg)
        {
            foreach (var m in target.components.OfType<MonoBehaviour>().ToList())
                if (!m.destroyed) Call(m, message, arg);
        }

        static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var found)) return found;
            for (Type t = type; t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length <= 1);
            return methods[(type, name)] = found;
        }

        /// <summary>Calls a method by name, private ones too; an exception is logged, not thrown, as the engine does.</summary>
        internal static object Call(MonoBehaviour m, string name, object arg = null)
        {
            MethodInfo mi = Find(m.GetType(), name);
            // A missing method is skipped silently, for Invoke too, where Unity logs that the
            // method couldn't be called.
            if (mi == null) return null;
            try
            {
                return mi.Invoke(m, mi.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError($"{e.InnerException.GetType().Name} in {m.GetType().Name}.{name}: {e.InnerException.Message}\n{e.InnerException.StackTrace}");
                return null;
            }
        }

        internal static void Wake(MonoBehaviour m)
        {
            m.awoken = true;
            Call(m, "Awake");
            if (m.enabled && !m.destroyed) Call(m, "OnEnable");
        }

        internal static void Advance(Coroutine c)
        {
            c.frame = frameCount;
            if (!coroutines.Contains(c)) coroutines.Add(c);
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogError($"{e.GetType().Name} in coroutine of {c.owner.GetType().Name}: {e.Message}\n{e.StackTrace}"); more = false; }
            if (!more) { coroutines.Remove(c); return; }
            // Only WaitForSeconds delays a coroutine. Any other yielded value, a nested Coroutine
            // included, resumes it next frame, while Unity waits for a nested coroutine to finish.
            c.wakeAt = c.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
        }

        internal static void ActiveChanged(GameObject g, bool nowActive)
        {
            if (building) return;
            foreach (var o in g.Searched(false).ToList())
                foreach (var m in o.components.OfType<MonoBehaviour>().ToList())
                {
                    if (nowActive && !m.awoken) Wake(m);
                    else if (m.awoken && m.enabled) Call(m, nowActive ? "OnEnable" : "OnDisable");
                    if (!nowActive) foreach (var c in coroutines.Where(c => ReferenceEquals(c.owner, m))) c.stopped = true;
                }
        }

        static void DestroyPending()
        {
            while (toDestroy.Count > 0)
            {
                var obj = toDestroy[0];
                toDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject g)
            {
                if (g.activeInHierarchy) g.SetActive(false);
                foreach (var o in g.Searched(true).ToList())
                {
                    o.destroyed = true;
                    objects.Remove(o);
                    foreach (var c in o.components) c.destroyed = true;
                }
                g.transform.parent?.children.Remove(g.transform);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour m && m.awoken && m.enabled && c.gameObject.activeInHierarchy) Call(m, "OnDisable");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            invokes.RemoveAll(i => i.owner.destroyed);
        }

        /// <summary>Destroys every object of the scene: the engine's part of loading another.</summary>
        internal static void Clear()
        {
            foreach (var g in objects.Where(g => g.transform.parent is null).ToList()) DestroyNow(g);
            invokes.Clear();
            coroutines.Clear();
            toDestroy.Clear();
        }

        /// <summary>Instantiate (of a GameObject, all the game makes): copies the hierarchy and its
        /// components, points references inside it at the copies, and wakes the copy at once.</summary>
        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            // Only GameObjects can be cloned: a component passed in leaves source null and the
            // copy fails, whereas Unity copies the component's whole object.
            GameObject source = original as GameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            foreach (var c in map.Values.OfType<Component>())
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(c, mapped);
            if (copy.activeInHierarchy && !building)
                foreach (var g in copy.Searched(false).ToList())
                    foreach (var m in g.components.OfType<MonoBehaviour>().ToList()) Wake(m);
            return copy as T;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag };
            if (!source.activeSelf) copy.SetActive(false);
            Transform st = source.transform, ct = copy.transform;
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            map[source] = copy;
            map[st] = ct;
            foreach (var c in source.components.Where(c => c is not Transform))
            {
                Component cc = c.Copy();
                if (cc is MonoBehaviour m) m.awoken = m.started = false;
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in st.children) CopyTree(child.gameObject, map).transform.SetParent(ct, false);
            return copy;
        }
    }
}
