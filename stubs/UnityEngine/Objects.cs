// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Transform, MonoBehaviour) over a registry of live objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInInspector = 2, HideAndDontSave = 61 }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public enum Space { World, Self }

    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cube = 3, Plane = 4, Quad = 5 }

    public class Object
    {
        static int nextInstanceId;
        // Every object alive, in creation order (by instance id): FindObject(s)OfType reads it.
        internal static readonly SortedDictionary<int, Object> Live = new SortedDictionary<int, Object>();
        int instanceId;
        string objectName = string.Empty;
        internal bool destroyed;
        bool destroying;

        public Object()
        {
            instanceId = ++nextInstanceId;
            lock (Live) Live.Add(instanceId, this);
        }

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value;
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => instanceId;
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
        public override string ToString() => (name ?? "") + " (" + GetType().FullName + ")";

        static bool IsAlive(Object o) => (object)o != null && !o.destroyed;
        public static implicit operator bool(Object exists) => IsAlive(exists);
        public static bool operator ==(Object x, Object y)
        {
            if ((object)x == null || (object)y == null) return !IsAlive(x) && !IsAlive(y);
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);

        // Destroys the object at once: a behaviour gets OnDisable and OnDestroy first, a game object takes its components and children with it.
        internal void DestroyNow()
        {
            if (destroyed || destroying) return;
            destroying = true;
            OnDestroyNow();
            destroyed = true;
            lock (Live) Live.Remove(instanceId);
        }
        internal virtual void OnDestroyNow() { }

        // Destroy waits for the end of the frame (or t seconds more), as in Unity; DestroyImmediate does it at once.
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (CanDestroy(obj)) PlayerLoop.DestroyLater(obj, t); }
        public static void DestroyImmediate(Object obj) { if (CanDestroy(obj)) obj.DestroyNow(); }
        /// <summary>
        /// The flag is ignored in this stub, so any object is destroyed at once; Unity refuses to
        /// destroy an asset unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyImmediate(obj);
        public static void DestroyObject(Object obj) => Destroy(obj);
        public static void DestroyObject(Object obj, float t) => Destroy(obj, t);

        static bool CanDestroy(Object obj)
        {
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return false; }
            return IsAlive(obj);
        }

        // The object's root leaves its scene for the one that scene loads never unload.
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsAlive(go)) go.transform.root.gameObject.sceneHandle = SceneManagement.SceneManager.DontDestroyOnLoadHandle;
        }

        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        // Live objects of the type; components and game objects only where active in a scene, as in Unity.
        public static Object[] FindObjectsOfType(Type type)
        {
            lock (Live)
                return Live.Values.Where(o => !o.destroyed && type.IsInstanceOfType(o) && IsActiveObject(o)).ToArray();
        }

        static bool IsActiveObject(Object o) => o switch
        {
            GameObject g => g.inWorld,
            Behaviour b => b.gameObject != null && b.gameObject.inWorld && b.enabled,
            Component c => c.gameObject != null && c.gameObject.inWorld,
            _ => true
        };

        internal static Object[] AllOfType(Type type) { lock (Live) return Live.Values.Where(o => !o.destroyed && type.IsInstanceOfType(o)).ToArray(); }

        public static Object Instantiate(Object original) => Clone(original, null, false, null);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, (position, rotation));
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, (position, rotation));
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, (position, rotation));

        // A copy of the object; a game object or component brings its whole object tree, the components' fields copied as Unity
        // serializes them, references into the tree pointing at the copies. The clones get Awake and OnEnable once all is built.
        static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3, Quaternion)? pose)
        {
            if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var component = original as Component;
            var go = original as GameObject ?? component?.gameObject;
            if (go == null)
            {
                // This copy is shallow, so a list or array field stays shared with the original
                // and the clone gets no message; Unity copies the serialized fields into new
                // storage for the clone.
                var copy = (Object)original.MemberwiseClone();
                copy.Register(original.name + "(Clone)");
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone;
            PlayerLoop.BeginBuild();
            try
            {
                clone = go.CloneTree(map);
                foreach (var pair in map) if (pair.Key is Component c) Fields.Copy(c, pair.Value, map);
                clone.name = go.name + "(Clone)";
                var t = clone.transform;
                t.parentTransform = null;
                if (pose == null && (parent == null || worldPositionStays)) { t.localPosition = go.transform.position; t.localRotation = go.transform.rotation; }
                t.SetParent(parent, pose == null && worldPositionStays);
                if (pose != null) { t.position = pose.Value.Item1; t.rotation = pose.Value.Item2; }
            }
            finally { PlayerLoop.EndBuild(); }
            PlayerLoop.SyncTree(clone);
            return component != null ? map[component] : clone;
        }

        internal void Register(string newName)
        {
            instanceId = ++nextInstanceId;
            destroyed = false; destroying = false; name = newName;
            lock (Live) Live.Add(instanceId, this);
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        bool isActive = true;
        // The scene of a root object (its children are in the root's): the scene being built or the active one at creation.
        internal int sceneHandle = SceneManagement.SceneManager.CreationHandle;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) { this.name = name; AddComponent(typeof(Transform)); }
        public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) AddComponent(t); }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any number is stored here as given; Unity accepts only layers 0 to 31 and logs an error
        /// for any other value.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf => isActive;
        public bool activeInHierarchy => isActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool active { get => activeInHierarchy; set => SetActive(value); }
        // In a scene and active there: an asset (a registered resource) never is, so it gets no message and no search finds it.
        internal bool inWorld => activeInHierarchy && transform.root.gameObject.sceneHandle != SceneManagement.SceneManager.AssetHandle;
        public void SetActive(bool value)
        {
            if (isActive == value) return;
            isActive = value;
            PlayerLoop.SyncTree(this);
        }
        public bool CompareTag(string tag) => this.tag == tag;
        public SceneManagement.Scene scene => SceneManagement.SceneManager.Of(transform.root.gameObject.sceneHandle);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        // The components being added, whose requirements are being added first: two components that require each other
        // are added once each.
        [ThreadStatic] static List<(GameObject, Type)> adding;
        public Component AddComponent(Type componentType)
        {
            (adding ??= new List<(GameObject, Type)>()).Add((this, componentType));
            try
            {
                foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (var t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                        if (t != null && GetComponent(t) == null && !adding.Exists(a => a.Item1 == this && t.IsAssignableFrom(a.Item2))) AddComponent(t);
            }
            finally { adding.RemoveAt(adding.Count - 1); }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.Attach(this);
            components.Add(c);
            (c as MonoBehaviour)?.Sync();
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transform.children.ToArray())
                foreach (var g in child.gameObject.SelfAndDescendants(includeInactive)) yield return g;
        }

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) => SelfAndDescendants(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }

        internal IEnumerable<GameObject> SelfAndAncestors() { for (var t = transform; t != null; t = t.parent) yield return t.gameObject; }
        public Component GetComponentInParent(Type type) => SelfAndAncestors().Where(g => g.activeInHierarchy).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => SelfAndAncestors().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents(type)).ToArray();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => SelfAndAncestors().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();

        // Calls the named method on every MonoBehaviour of this object.
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            var received = false;
            foreach (var c in components.OfType<MonoBehaviour>().ToArray())
                received |= c.Receive(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        /// <summary>
        /// The options are ignored in this stub: each object up the chain is asked with
        /// DontRequireReceiver, so no error is logged when none of them has the method, where Unity
        /// logs one under RequireReceiver.
        /// </summary>
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var g in SelfAndAncestors().ToArray()) g.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }
        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        /// <summary>
        /// As with SendMessageUpwards, the options are dropped here, so a broadcast that no object
        /// receives logs nothing, unlike Unity under RequireReceiver.
        /// </summary>
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            foreach (var g in SelfAndDescendants(false).ToArray()) g.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var g in FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null && g.name == parts[0]))
                { var t = parts.Length > 1 ? g.transform.Find(parts[1]) : g.transform; if (t != null) return t.gameObject; }
                return null;
            }
            return FindObjectsOfType<GameObject>().FirstOrDefault(g => g.name == name);
        }

        // A primitive: its mesh stays empty (nothing is drawn).
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            g.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            g.AddComponent<MeshRenderer>();
            g.AddComponent(type == PrimitiveType.Sphere ? typeof(SphereCollider) : type == PrimitiveType.Capsule ? typeof(CapsuleCollider) : type == PrimitiveType.Cube ? typeof(BoxCollider) : typeof(MeshCollider));
            return g;
        }

        internal override void OnDestroyNow()
        {
            foreach (var c in components.ToArray()) if (!(c is Transform)) c.DestroyNow();
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyNow();
            transform.parentTransform?.children.Remove(transform);
            transform.parentTransform = null;
            transform.DestroyNow();
        }

        // The objects of the tree and their components, new and empty: Object.Clone copies the fields, which bring the hierarchy.
        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var copy = (GameObject)MemberwiseClone();
            map[this] = copy;
            copy.Register(name);
            copy.sceneHandle = SceneManagement.SceneManager.CreationHandle;
            copy.components = new List<Component>();
            foreach (var c in components)
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.Attach(copy);
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in transform.children) child.gameObject.CloneTree(map);
            return copy;
        }
    }

    public class Component : Object
    {
        GameObject owner;
        internal void Attach(GameObject go)
        {
            owner = go;
            if (this is MonoBehaviour m) { m.messages = Messages.Of(GetType()); MonoBehaviour.All.Add(m.GetInstanceID(), m); PlayerLoop.BehavioursChanged(); }
        }
        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        internal override string GetName() => owner != null ? owner.name : base.GetName();
        internal override void SetName(string value) { if (owner != null) owner.name = value; else base.SetName(value); }
        public string tag { get => owner.tag; set => owner.tag = value; }
        public bool CompareTag(string tag) => owner.CompareTag(tag);
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(string type) => owner.GetComponent(type);
        public Component[] GetComponents(Type type) => owner.GetComponents(type);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => owner.GetComponents(results);
        public Component GetComponentInChildren(Type t) => owner.GetComponentInChildren(t);
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type t) => owner.GetComponentsInChildren(t);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) => owner.GetComponentsInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => owner.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => owner.GetComponentsInChildren(includeInactive, result);
        public Component GetComponentInParent(Type t) => owner.GetComponentInParent(t);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>() => owner.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => owner.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName) => owner.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => owner.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => owner.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => owner.SendMessage(methodName, value, options);
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => owner.SendMessageUpwards(methodName, value, options);
        public void BroadcastMessage(string methodName) => owner.BroadcastMessage(methodName);
        public void BroadcastMessage(string methodName, object parameter) => owner.BroadcastMessage(methodName, parameter);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => owner.BroadcastMessage(methodName, parameter, options);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => owner.BroadcastMessage(methodName, options);

        // A destroyed game object keeps its transform, so that what still holds it can read it.
        internal override void OnDestroyNow() { if (!(this is Transform)) owner?.components.Remove(this); }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        // Enabling or disabling a behaviour of an active object sends it OnEnable or OnDisable.
        public bool enabled
        {
            get => isEnabled;
            set { if (isEnabled == value) return; isEnabled = value; (this as MonoBehaviour)?.Sync(); }
        }
        public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // Every behaviour on a game object, in the order they were made (by instance id): the frame loop sends them their messages.
        internal static readonly SortedDictionary<int, MonoBehaviour> All = new SortedDictionary<int, MonoBehaviour>();
        internal Messages messages;
        // Awake sent; OnEnable sent and OnDisable not since; Start sent.
        internal bool awoken, enabledState, started;
        // Coroutines started and not yet finished or stopped; the frame loop steps them.
        internal List<Coroutine> coroutines = new List<Coroutine>();
        // Invoke calls waiting: method name and time due; the frame loop makes them.
        internal List<(string method, float due)> invokes = new List<(string, float)>();

        // Brings the messages sent up to the behaviour's state, as Unity does when it is added, enabled, disabled or its object
        // (de)activated: Awake once its object is active, OnEnable/OnDisable as it is active and enabled or stops being so.
        // A deactivated object's coroutines stop. While objects are being built, this waits until they are.
        internal void Sync()
        {
            if (destroyed) return;
            if (PlayerLoop.Building) { PlayerLoop.Waiting.Add(this); return; }
            if (gameObject == null || !gameObject.inWorld)
            {
                if (enabledState) { enabledState = false; Send(messages.OnDisable); }
                if (gameObject == null || !gameObject.activeInHierarchy) StopAllCoroutines();
                return;
            }
            if (!awoken) { awoken = true; Send(messages.Awake); }
            var active = !destroyed && enabled && gameObject.inWorld;
            if (active == enabledState) return;
            enabledState = active;
            Send(active ? messages.OnEnable : messages.OnDisable);
        }

        internal override void OnDestroyNow()
        {
            if (enabledState) { enabledState = false; Send(messages.OnDisable); }
            if (awoken) Send(messages.OnDestroy);
            StopAllCoroutines();
            invokes.Clear();
            All.Remove(GetInstanceID());
            PlayerLoop.BehavioursChanged();
            base.OnDestroyNow();
        }

        // Calls a message or a method found by name; what it throws is logged, as Unity does, and the caller goes on.
        internal object Send(MethodInfo method, object argument = null)
        {
            if (method == null) return null;
            try { return method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { argument }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        // The coroutine runs at once up to its first yield, then from the frame loop.
        public Coroutine StartCoroutine(IEnumerator routine) => Begin(routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Messages.Find(GetType(), methodName, true);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return Begin(m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }) as IEnumerator, methodName);
        }
        Coroutine Begin(IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine, methodName);
            coroutines.Add(c);
            c.Resume();
            return c;
        }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in coroutines.Where(c => c.routine == routine).ToArray()) c.Stop(); }
        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopCoroutine(string methodName) { foreach (var c in coroutines.Where(c => c.methodName == methodName).ToArray()) c.Stop(); }
        public void StopAllCoroutines() { foreach (var c in coroutines.ToArray()) c.Stop(); }

        public void Invoke(string methodName, float time) => invokes.Add((methodName, Time.time + time));
        public void CancelInvoke() => invokes.Clear();
        public void CancelInvoke(string methodName) => invokes.RemoveAll(i => i.method == methodName);
        public bool IsInvoking() => invokes.Count > 0;
        public bool IsInvoking(string methodName) => invokes.Any(i => i.method == methodName);

        // SendMessage: calls the method with the value where it takes one.
        internal bool Receive(string methodName, object value)
        {
            var m = Messages.Find(GetType(), methodName, true);
            if (m == null) return false;
            Send(m, value);
            return true;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs in this stub; Unity also sends the new ScriptableObject Awake
        /// and OnEnable.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
        /// <summary>
        /// A class name that no loaded assembly defines makes First throw InvalidOperationException
        /// here; Unity logs a warning and returns null.
        /// </summary>
        public static ScriptableObject CreateInstance(string className) => CreateInstance(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).First(t => t != null));
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }

    public class Transform : Component, IEnumerable
    {
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => localPos; set { localPos = value; hasChanged = true; } }
        public Quaternion localRotation { get => localRot; set { localRot = value; hasChanged = true; } }
        public Vector3 localScale { get => localScl; set { localScl = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public bool hasChanged { get; set; }

        public Matrix4x4 localToWorldMatrix => parentTransform == null ? Matrix4x4.TRS(localPos, localRot, localScl) : parentTransform.localToWorldMatrix * Matrix4x4.TRS(localPos, localRot, localScl);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => parentTransform == null ? localPos : parentTransform.TransformPoint(localPos);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTransform == null ? localRot : parentTransform.rotation * localRot;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl);
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
        public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.World ? translation : TransformDirection(translation);
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
        public void Translate(Vector3 translation, Transform relativeTo) => position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation;
        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRot * q; else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = localRot * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) { var d = worldPosition - position; if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp); }

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public void SetParent(Transform parent) => SetParent(parent, true);
        /// <summary>
        /// Nothing here stops a transform from being made a child of itself or of one of its
        /// descendants, which would leave root and the scene lookup looping; Unity refuses such a
        /// parent.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform) return;
            var wasActive = gameObject.activeInHierarchy;
            var scene = root.gameObject.sceneHandle;
            var pos = position; var rot = rotation; var scl = lossyScale;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            parentTransform?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = parentTransform == null ? Vector3.one : parentTransform.lossyScale;
                localScl = new Vector3(ps.x != 0f ? scl.x / ps.x : scl.x, ps.y != 0f ? scl.y / ps.y : scl.y, ps.z != 0f ? scl.z / ps.z : scl.z);
            }
            hasChanged = true;
            // A child is in its parent's scene; taken out, it stays in the one it was in. Its behaviours follow its new activity.
            if (parentTransform == null) gameObject.sceneHandle = scene;
            if (gameObject.activeInHierarchy != wasActive) PlayerLoop.SyncTree(gameObject);
        }
        public Transform root { get { var t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.IndexOf(this);
        public void SetSiblingIndex(int index) { if (parentTransform == null) return; var l = parentTransform.children; l.Remove(this); l.Insert(Mathf.Clamp(index, 0, l.Count), this); }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }
        public bool IsChildOf(Transform parent) { for (var t = this; t != null; t = t.parentTransform) if (t == parent) return true; return false; }

        // A child by name, or by a path of names separated by '/'.
        public Transform Find(string name)
        {
            var t = this;
            foreach (var part in name.Split('/'))
            {
                t = part == ".." ? t.parentTransform : t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string name) => Find(name);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class YieldInstruction { }

    // A running routine: a yielded IEnumerator (a CustomYieldInstruction too) runs nested, its caller going on when it ends;
    // anything else yielded is waited for (WaitForSeconds, WaitForEndOfFrame, a Coroutine, an AsyncOperation) or is one frame.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string methodName;
        readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        object waitingFor;
        float resumeTime;
        int lastFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner; this.routine = routine; this.methodName = methodName;
            routines.Push(routine);
        }

        // Whether the frame loop resumes it now: WaitForEndOfFrame at the end of a frame, anything else after the Update of a
        // later frame than the one it yielded in.
        internal bool Ready(bool endOfFrame)
        {
            if (waitingFor is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || Time.frameCount <= lastFrame) return false;
            return waitingFor switch
            {
                WaitForSeconds _ => Time.time >= resumeTime,
                Coroutine c => c.done,
                AsyncOperation a => a.isDone,
                _ => true
            };
        }

        internal void Resume()
        {
            lastFrame = Time.frameCount;
            while (!done && routines.Count > 0)
            {
                var top = routines.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); break; }
                if (done) return;
                if (!more) { routines.Pop(); continue; }
                waitingFor = top.Current;
                if (waitingFor is IEnumerator nested) { routines.Push(nested); continue; }
                if (waitingFor is WaitForSeconds w) resumeTime = Time.time + w.seconds;
                return;
            }
            Stop();
        }

        internal void Stop()
        {
            done = true;
            routines.Clear();
            owner.coroutines.Remove(this);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public class AsyncOperation : YieldInstruction
    {
        internal float progressValue = 1f;
        public bool isDone { get; internal set; } = true;
        public float progress => isDone ? 1f : progressValue;
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class MissingComponentException : Exception
    {
        public MissingComponentException() { }
        public MissingComponentException(string message) : base(message) { }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
