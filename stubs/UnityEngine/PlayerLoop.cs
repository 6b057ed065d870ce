// Stand-in for the Unity engine: the player loop that the host runs frame by frame (time, scene loading, the MonoBehaviour messages, coroutines, invokes, deferred destruction, quitting).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // What Unity's player does each frame, for the host to call: RunFrame runs one frame, Run runs frames until a condition
    // holds or the application quits.
    public static class PlayerLoop
    {
        const float MaximumDeltaTime = 1f / 3f;
        static float lastRealtime, fixedTime;
        static int building;
        static readonly List<(Object obj, float due)> destroys = new List<(Object, float)>();
        // Behaviours whose messages wait for the objects being built (a scene, a clone, an asset) to be complete.
        internal static readonly List<MonoBehaviour> Waiting = new List<MonoBehaviour>();

        // Runs frames until the condition holds (true) or the application quits (false); with no condition, until it quits.
        public static bool Run(Func<bool> until = null)
        {
            while (until == null || !until())
                if (!RunFrame()) return false;
            return true;
        }

        // One frame in Unity's order; false when Application.Quit was called: the behaviours then get OnApplicationQuit, the
        // preferences are saved and every object of the scenes is destroyed.
        public static bool RunFrame()
        {
            AdvanceTime();
            SceneManagement.SceneManager.Step();
            foreach (var m in Behaviours())
                if (m.enabledState && !m.started)
                {
                    m.started = true;
                    if (m.Send(m.messages.Start) is IEnumerator routine) m.StartCoroutine(routine);
                }
            if (Time.fixedDeltaTime > 0f)
                for (; fixedTime + Time.fixedDeltaTime <= Time.time; fixedTime += Time.fixedDeltaTime) Send(m => m.FixedUpdate);
            Send(m => m.Update);
            foreach (var m in Behaviours())
                if (m.invokes.Count > 0)
                    foreach (var i in m.invokes.Where(i => i.due <= Time.time).ToArray())
                        if (m.invokes.Remove(i)) m.Receive(i.method, null);
            StepCoroutines(false);
            Send(m => m.LateUpdate);
            StepCoroutines(true);
            for (var i = 0; i < destroys.Count; i++)
                if (destroys[i].due <= Time.time) { var o = destroys[i].obj; destroys.RemoveAt(i--); o.DestroyNow(); }
            if (!Application.quitRequested) return true;
            Application.quitRequested = false;
            foreach (var m in Behaviours()) if (m.awoken && m.gameObject.activeInHierarchy) m.Send(m.messages.OnApplicationQuit);
            PlayerPrefs.SaveIfUsed();
            SceneManagement.SceneManager.UnloadAll();
            return false;
        }

        // Time goes on by the real time since the last frame (a third of a second at most), or by 1 / captureFramerate.
        static void AdvanceTime()
        {
            var now = Time.realtimeSinceStartup;
            var unscaled = Time.captureFramerate > 0 ? 1f / Time.captureFramerate : Mathf.Min(now - lastRealtime, MaximumDeltaTime);
            lastRealtime = now;
            Time.deltaTime = unscaled * Time.timeScale;
            Time.smoothDeltaTime += (Time.deltaTime - Time.smoothDeltaTime) * 0.2f;
            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;
            Time.frameCount++;
            Time.renderedFrameCount++;
        }

        // The behaviours in their order, taken again once one is added or destroyed: a frame goes through them seven times.
        static MonoBehaviour[] behaviours;
        static MonoBehaviour[] Behaviours() => behaviours ??= MonoBehaviour.All.Values.ToArray();
        internal static void BehavioursChanged() => behaviours = null;

        static void Send(Func<Messages, MethodInfo> message)
        {
            foreach (var m in Behaviours()) if (m.enabledState && m.started) m.Send(message(m.messages));
        }

        // A behaviour's coroutines as the step finds them (one that they start waits for the next step).
        static readonly List<Coroutine> stepping = new List<Coroutine>();
        static void StepCoroutines(bool endOfFrame)
        {
            foreach (var m in Behaviours())
                if (m.coroutines.Count > 0)
                {
                    stepping.Clear(); stepping.AddRange(m.coroutines);
                    foreach (var c in stepping) if (!c.done && c.Ready(endOfFrame)) c.Resume();
                }
        }

        internal static void DestroyLater(Object obj, float t) => destroys.Add((obj, Time.time + t));

        internal static bool Building => building > 0;
        internal static void BeginBuild() => building++;
        internal static void EndBuild()
        {
            if (--building > 0) return;
            var waiting = Waiting.ToArray();
            Waiting.Clear();
            foreach (var m in waiting) m.Sync();
        }

        internal static void SyncTree(GameObject root)
        {
            foreach (var g in root.SelfAndDescendants(true).ToArray())
                foreach (var m in g.components.OfType<MonoBehaviour>().ToArray()) m.Sync();
        }
    }

    // The messages of a behaviour type, found once per type by name whatever their access, as Unity does.
    sealed class Messages
    {
        static readonly Dictionary<Type, Messages> types = new Dictionary<Type, Messages>();
        static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
        internal readonly MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;

        Messages(Type type)
        {
            Awake = Find(type, nameof(Awake), false); OnEnable = Find(type, nameof(OnEnable), false); Start = Find(type, nameof(Start), false);
            FixedUpdate = Find(type, nameof(FixedUpdate), false); Update = Find(type, nameof(Update), false); LateUpdate = Find(type, nameof(LateUpdate), false);
            OnDisable = Find(type, nameof(OnDisable), false); OnDestroy = Find(type, nameof(OnDestroy), false); OnApplicationQuit = Find(type, nameof(OnApplicationQuit), false);
        }

        internal static Messages Of(Type type)
        {
            lock (types) return types.TryGetValue(type, out var messages) ? messages : types[type] = new Messages(type);
        }

        // The most derived method of that name below MonoBehaviour taking no argument (or, withArgument, one at most).
        internal static MethodInfo Find(Type type, string name, bool withArgument)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name, withArgument), out var found)) return found;
                for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && !x.IsGenericMethodDefinition && x.GetParameters().Length <= (withArgument ? 1 : 0))
                        .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                return methods[(type, name, withArgument)] = found;
            }
        }
    }

    // Instantiate's copy of a component: an engine component's whole state, a script's fields as Unity serializes them (public
    // or [SerializeField], of a serializable type); references to objects of the cloned tree point at their clones.
    static class Fields
    {
        static readonly Dictionary<Type, (FieldInfo field, bool script)[]> types = new Dictionary<Type, (FieldInfo, bool)[]>();

        internal static void Copy(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var (field, script) in Of(from.GetType())) field.SetValue(to, Value(field.GetValue(from), script, map, depth));
        }

        static object Value(object value, bool script, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var clone) ? clone : o;
                case Array a when a.Rank == 1 && !a.GetType().GetElementType().IsValueType:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (var i = 0; i < a.Length; i++) array.SetValue(Value(a.GetValue(i), script, map, depth), i);
                    return array;
                case Array a: return a.Clone();
                case IList l when l.GetType().IsGenericType && l.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(l.GetType());
                    foreach (var e in l) list.Add(Value(e, script, map, depth));
                    return list;
            }
            // A script's serializable class is copied field by field, ten levels deep at most as in Unity.
            var type = value.GetType();
            if (!script || type.IsValueType || type == typeof(string) || type.Assembly == typeof(Object).Assembly || depth >= 10) return value;
            var copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            Copy(value, copy, map, depth + 1);
            return copy;
        }

        static (FieldInfo, bool)[] Of(Type type)
        {
            lock (types)
            {
                if (types.TryGetValue(type, out var fields)) return fields;
                var list = new List<(FieldInfo, bool)>();
                for (var t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                {
                    if (t == typeof(MonoBehaviour)) continue;
                    var engine = t.Assembly == typeof(Object).Assembly;
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                            && (engine || (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && Serialized(f.FieldType)))
                            list.Add((f, !engine));
                }
                return types[type] = list.ToArray();
            }
        }

        static bool Serialized(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serialized(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == typeof(Object).Assembly
                || t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !(t.Namespace ?? "").StartsWith("System");
        }
    }
}
