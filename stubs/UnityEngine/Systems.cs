// Stand-in for the Unity engine: physics, audio, animation and particles as plain holders (nothing collides, nothing sounds, nothing animates).
using System;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int triangleIndex { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    // Physics scene: the stand-in has no colliders in a physics world, so a ray hits nothing.
    public static class Physics
    {
        public static bool Raycast(Ray ray) => false;
        public static bool Raycast(Ray ray, float maxDistance) => false;
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) => false;
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = default; return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction) => false;
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => false;
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => false;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { hitInfo = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = default; return false; }
        public static RaycastHit[] RaycastAll(Ray ray) => Array.Empty<RaycastHit>();
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => Array.Empty<RaycastHit>();
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => Array.Empty<RaycastHit>();
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Array.Empty<RaycastHit>();
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results) => 0;
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance) => 0;
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask) => 0;
        public static Collider[] OverlapSphere(Vector3 position, float radius) => new Collider[0];
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) => new Collider[0];
        public static bool Linecast(Vector3 start, Vector3 end) => false;
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) { hitInfo = default; return false; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // A ray against the collider's bounds: enough for the callers that pick with a single collider.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!enabled || !bounds.IntersectRay(ray, out var d) || d > maxDistance) return false;
            // The hit normal is the reversed ray direction, not the surface normal that Unity
            // reports, and the test uses the axis-aligned bounds rather than the collider's true
            // shape.
            hitInfo = new RaycastHit { point = ray.GetPoint(d), distance = d, collider = this, normal = -ray.direction };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public override Bounds bounds { get { var s = transform.lossyScale; var r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); return new Bounds(transform.TransformPoint(center), Vector3.one * 2f * r); } }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        public override Bounds bounds { get { var e = Vector3.one * radius * 2f; e[direction] = Mathf.Max(height, radius * 2f); return new Bounds(transform.TransformPoint(center), Vector3.Scale(e, transform.lossyScale)); } }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public override Bounds bounds
        {
            get
            {
                if (sharedMesh == null) return base.bounds;
                var lb = sharedMesh.bounds; var m = transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(lb.center), Vector3.zero);
                for (var i = 0; i < 8; i++) b.Encapsulate(m.MultiplyPoint3x4(lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
    }

    public sealed class AudioClip : Object
    {
        public float length => samples > 0 && frequency > 0 ? (float)samples / frequency : 0f;
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        /// <summary>
        /// GetData leaves the array untouched and returns false, unlike Unity, which fills it with
        /// the clip's samples. SetData returns true but stores nothing, so later reads never see
        /// the data.
        /// </summary>
        public bool GetData(float[] data, int offsetSamples) => false;
        public bool SetData(float[] data, int offsetSamples) => true;
    }

    // No audio device: a source holds its settings and never plays.
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float time { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public bool isPlaying => false;
        public void Play() { }
        public void Play(ulong delay) { }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Pause() { }
        public void Stop() { }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        readonly System.Collections.Generic.Dictionary<string, AnimationClip> overrides = new System.Collections.Generic.Dictionary<string, AnimationClip>();
        public AnimationClip this[string name] { get => overrides.TryGetValue(name, out var c) ? c : null; set => overrides[name] = value; }
        public AnimationClip this[AnimationClip clip] { get => this[clip.name]; set => this[clip.name] = value; }
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public bool loop { get; internal set; }
    }

    // Holds its parameters and the state asked for; nothing is animated.
    public class Animator : Behaviour
    {
        readonly System.Collections.Generic.Dictionary<int, object> parameters = new System.Collections.Generic.Dictionary<int, object>();
        int state;
        float stateTime;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool isInitialized => runtimeAnimatorController != null;
        public int layerCount => 1;

        // Java-style string hash, the same value for the same name.
        public static int StringToHash(string name) { var h = 0; foreach (var c in name ?? "") h = unchecked(h * 31 + c); return h; }
        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => parameters[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => parameters.TryGetValue(id, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => parameters[id] = value;
        /// <summary>
        /// The damping arguments are ignored and the value is set at once, unlike Unity, which
        /// moves the parameter toward the target over dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => parameters.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => parameters[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => parameters[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => parameters.TryGetValue(id, out var v) && v is int i ? i : 0;
        public void SetTrigger(string name) => parameters[StringToHash(name)] = true;
        public void SetTrigger(int id) => parameters[id] = true;
        public void ResetTrigger(string name) => parameters.Remove(StringToHash(name));
        public void ResetTrigger(int id) => parameters.Remove(id);
        public void Play(string stateName) => Play(StringToHash(stateName), -1, 0f);
        public void Play(string stateName, int layer) => Play(StringToHash(stateName), layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, 0f);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, 0f);
        /// <summary>
        /// The layer argument is ignored, since this stub keeps a single state for the whole
        /// animator. A normalizedTime of negative infinity starts the state at 0.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime) { state = stateNameHash; stateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime; }
        /// <summary>
        /// The transition duration is ignored and the state switches at once, unlike Unity, which
        /// blends from the current state over that time.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration) => Play(stateName);
        public void CrossFade(string stateName, float transitionDuration, int layer) => Play(stateName, layer);
        public void CrossFade(int stateHashName, float transitionDuration, int layer) => Play(stateHashName, layer);
        /// <summary>
        /// normalizedTime here is the raw stateTime, which Update advances in seconds times speed
        /// and never divides by a clip length. For example, Update(0.5f) at speed 2 adds 1, unlike
        /// Unity's fraction of the state's length. length and loop stay at their defaults.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { fullPathHash = state, shortNameHash = state, normalizedTime = stateTime, speed = speed };
        public void Update(float deltaTime) => stateTime += deltaTime * speed;
        [Obsolete] public void Stop() { }
    }
    /// <summary>
    /// isValid is always false, unlike Unity, where a built avatar reports true.
    /// </summary>
    public sealed class Avatar : Object { public bool isValid => false; }


    public struct ParticleSystemMinMaxCurve
    {
        public float constant { get; set; }
        public float constantMin { get; set; }
        public float constantMax { get; set; }
        public ParticleSystemMinMaxCurve(float constant) { this.constant = constant; constantMin = constant; constantMax = constant; }
        public static implicit operator ParticleSystemMinMaxCurve(float constant) => new ParticleSystemMinMaxCurve(constant);
    }

    public struct ParticleSystemMinMaxGradient
    {
        public Color color { get; set; }
        public ParticleSystemMinMaxGradient(Color color) { this.color = color; }
        public static implicit operator ParticleSystemMinMaxGradient(Color color) => new ParticleSystemMinMaxGradient(color);
    }

    // Particles are never simulated: the system keeps its settings and counts none alive.
    public sealed class ParticleSystem : Component
    {
        bool playing;
        public bool isPlaying => playing;
        public bool isPaused { get; private set; }
        /// <summary>
        /// particleCount is always 0, and Clear and Emit do nothing, because no particles ever
        /// exist here.
        /// </summary>
        public int particleCount => 0;
        public float time { get; set; }
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        internal float duration = 5f, startLifetime = 5f, startSpeed = 5f, startSize = 1f, simulationSpeed = 1f, emissionRate = 10f;
        internal bool loop = true, emissionEnabled = true, playOnAwake = true;
        internal Color startColor = Color.white;
        internal int maxParticles = 1000;
        public void Play() => Play(true);
        public void Play(bool withChildren) { playing = true; isPaused = false; if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.Play(false); }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { playing = false; if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.Stop(false); }
        public void Pause() => Pause(true);
        /// <summary>
        /// withChildren is ignored, so child systems keep playing, unlike Unity, whose Pause(true)
        /// pauses the children as Play and Stop do here.
        /// </summary>
        public void Pause(bool withChildren) { playing = false; isPaused = true; }
        public void Clear() { }
        public void Clear(bool withChildren) { }
        /// <summary>
        /// These overloads add t to time. In Unity, restart defaults to true, so Simulate(t) and
        /// Simulate(t, withChildren) restart the system and run it for t seconds.
        /// </summary>
        public void Simulate(float t) => time += t;
        public void Simulate(float t, bool withChildren) => time += t;
        public void Simulate(float t, bool withChildren, bool restart) => time = restart ? t : time + t;
        public void Emit(int count) { }
        /// <summary>
        /// This follows only the playing flag. Unity's IsAlive also stays true after Stop while
        /// emitted particles are still alive.
        /// </summary>
        public bool IsAlive() => playing;
        public bool IsAlive(bool withChildren) => playing;

        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) { this.s = s; }
            public float duration { get => s.duration; set => s.duration = value; }
            public bool loop { get => s.loop; set => s.loop = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            /// <summary>
            /// A curve set here keeps only its constant, and constantMin and constantMax are lost.
            /// On reading, a curve is rebuilt from that constant, so all three values come back
            /// equal.
            /// </summary>
            public ParticleSystemMinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value.constant; }
            public ParticleSystemMinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value.constant; }
            public ParticleSystemMinMaxCurve startSize { get => s.startSize; set => s.startSize = value.constant; }
            public float startSizeMultiplier { get => s.startSize; set => s.startSize = value; }
            public ParticleSystemMinMaxGradient startColor { get => s.startColor; set => s.startColor = value.color; }
            public float simulationSpeed { get => s.simulationSpeed; set => s.simulationSpeed = value; }
            public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.emissionEnabled; set => s.emissionEnabled = value; }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;
        public string name { get; internal set; }
        public string path { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded => SceneManager.IsLoaded(handle);
        public bool IsValid() => handle != 0;
        public GameObject[] GetRootGameObjects() => SceneManager.Roots(handle);
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object other) => other is Scene s && s == this;
        public override int GetHashCode() => handle;
    }

    // Scenes by name. A load waits for the frame loop (LoadScene: the next frame; LoadSceneAsync: read over one frame, then built
    // when its activation is allowed); building a scene asks the host for what it holds (SceneLoader).
    public static class SceneManager
    {
        // The scene of the objects that no scene load destroys, and that of assets (registered resources), which is none.
        internal const int DontDestroyOnLoadHandle = -1, AssetHandle = 0;
        static Scene active = new Scene { handle = 1, name = "", path = "", buildIndex = 0 };
        static readonly Scene dontDestroyOnLoad = new Scene { handle = DontDestroyOnLoadHandle, name = "DontDestroyOnLoad", path = "", buildIndex = -1 };
        static readonly System.Collections.Generic.List<Scene> loaded = new System.Collections.Generic.List<Scene> { active };
        static readonly System.Collections.Generic.Queue<(AsyncOperation operation, string name, LoadSceneMode mode, bool now)> loads = new System.Collections.Generic.Queue<(AsyncOperation, string, LoadSceneMode, bool)>();
        static int nextHandle = 2;
        static int? building;

        // Set by the host: creates the objects of the scene of that name (its game objects, components and their serialized
        // fields). Awake and OnEnable wait until it returns, as in a scene that Unity loads.
        public static Action<string> SceneLoader { get; set; }
        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
        public static event UnityEngine.Events.UnityAction<Scene, Scene> activeSceneChanged;
        public static Scene GetActiveScene() => active;
        public static bool SetActiveScene(Scene scene) { if (!scene.isLoaded) return false; var old = active; active = scene; activeSceneChanged?.Invoke(old, scene); return true; }
        public static Scene GetSceneByName(string name) => loaded.FirstOrDefault(s => s.name == name);

        internal static int CreationHandle => building ?? active.handle;
        internal static bool IsLoaded(int handle) => handle == DontDestroyOnLoadHandle || loaded.Any(s => s.handle == handle);
        internal static Scene Of(int handle) => handle == DontDestroyOnLoadHandle ? dontDestroyOnLoad : loaded.FirstOrDefault(s => s.handle == handle);
        internal static GameObject[] Roots(int handle) => Object.AllOfType(typeof(GameObject)).Cast<GameObject>().Where(g => g.transform.parent == null && g.sceneHandle == handle).ToArray();

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode, true);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode, false);

        static AsyncOperation Queue(string sceneName, LoadSceneMode mode, bool now)
        {
            var operation = new AsyncOperation { isDone = false, progressValue = 0f };
            loads.Enqueue((operation, sceneName, mode, now));
            return operation;
        }

        // The frame loop's step: the loads in line, one after another; an asynchronous one stays at 0.9 until its activation
        // is allowed, and holds those behind it.
        internal static void Step()
        {
            while (loads.Count > 0)
            {
                var (operation, sceneName, mode, now) = loads.Peek();
                if (operation.progressValue < 0.9f) { operation.progressValue = 0.9f; if (!now) return; }
                if (!operation.allowSceneActivation) return;
                loads.Dequeue();
                Build(sceneName, mode);
                operation.Complete();
            }
        }

        // Single unloads the loaded scenes first, destroying their objects, and makes the new scene the active one.
        static void Build(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                var unloaded = loaded.ToArray();
                foreach (var s in unloaded) foreach (var g in Roots(s.handle)) g.DestroyNow();
                loaded.Clear();
                foreach (var s in unloaded) sceneUnloaded?.Invoke(s);
            }
            // buildIndex is the number of scenes loaded before this one, not the scene's position
            // in build settings as in Unity. With Single mode, loaded has just been cleared, so
            // the index is always 0.
            var scene = new Scene { handle = nextHandle++, name = sceneName, path = sceneName, buildIndex = loaded.Count };
            loaded.Add(scene);
            if (mode == LoadSceneMode.Single) { SetActiveScene(scene); Time.timeSinceLevelLoad = 0f; }
            building = scene.handle;
            PlayerLoop.BeginBuild();
            try { SceneLoader?.Invoke(sceneName); }
            finally { building = null; PlayerLoop.EndBuild(); }
            sceneLoaded?.Invoke(scene, mode);
        }

        // At quit: every object of the scenes, DontDestroyOnLoad ones too, is destroyed.
        internal static void UnloadAll()
        {
            foreach (var handle in loaded.Select(s => s.handle).Append(DontDestroyOnLoadHandle).ToArray())
                foreach (var g in Roots(handle)) g.DestroyNow();
        }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : userMessage + "\n" + message) { }
    }

    // Failed assertions raise AssertionException (Unity's raiseExceptions is on here).
    public static class Assert
    {
        public static bool raiseExceptions = true;
        static void Fail(string message, string userMessage) { if (raiseExceptions) throw new AssertionException(message, userMessage); Debug.LogAssertion(message); }
        public static void IsTrue(bool condition) => IsTrue(condition, null);
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) => IsFalse(condition, null);
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void IsNull<T>(T value) where T : class => IsNull(value, null);
        public static void IsNull<T>(T value, string message) where T : class { if (!(value is Object o ? o == null : value == null)) Fail("Value was not Null", message); }
        public static void IsNotNull<T>(T value) where T : class => IsNotNull(value, null);
        public static void IsNotNull<T>(T value, string message) where T : class { if (value is Object o ? o == null : value == null) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual) => AreEqual(expected, actual, null);
        public static void AreEqual<T>(T expected, T actual, string message) { if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(actual, expected)) Fail($"Values are not equal.\nExpected: {expected} == {actual}", message); }
        public static void AreNotEqual<T>(T expected, T actual) => AreNotEqual(expected, actual, null);
        public static void AreNotEqual<T>(T expected, T actual, string message) { if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(actual, expected)) Fail($"Values are equal.\nExpected: {expected} != {actual}", message); }
        public static void AreApproximatelyEqual(float expected, float actual) => AreApproximatelyEqual(expected, actual, null);
        public static void AreApproximatelyEqual(float expected, float actual, string message) { if (Mathf.Abs(actual - expected) > 1E-05f) Fail($"Values are not close enough.\nExpected: {expected} == {actual}", message); }
    }
}

namespace UnityEngine.Profiling
{
    // Sampling only counts its nesting; no profile is recorded.
    public static class Profiler
    {
        static int depth;
        public static bool enabled { get; set; }
        public static string logFile { get; set; } = "";
        public static bool enableBinaryLog { get; set; }
        public static void BeginSample(string name) => depth++;
        public static void BeginSample(string name, Object targetObject) => depth++;
        public static void EndSample() { if (depth > 0) depth--; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        event UnityAction listeners;
        public void AddListener(UnityAction call) => listeners += call;
        public void RemoveListener(UnityAction call) => listeners -= call;
        public void RemoveAllListeners() => listeners = null;
        public void Invoke() => listeners?.Invoke();
    }

    public abstract class UnityEvent<T0> : UnityEventBase
    {
        event UnityAction<T0> listeners;
        public void AddListener(UnityAction<T0> call) => listeners += call;
        public void RemoveListener(UnityAction<T0> call) => listeners -= call;
        public void RemoveAllListeners() => listeners = null;
        public void Invoke(T0 arg0) => listeners?.Invoke(arg0);
    }
}
