// Plain stand-in for the engine's player loop: object registry, lifecycle messages, frames,
// coroutines, Invoke, Destroy, Instantiate and scene loading; the public members are the host calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, double due)> invokes = new List<(MonoBehaviour, string, double)>();
        private static readonly List<(Object target, double due)> destroys = new List<(Object, double)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly List<string> buildList = new List<string>();
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static List<GameObject> built;
        private static int counter;
        private static int suspended;
        private static int assetDepth;
        private static string pendingScene;
        private static double physicsTime;

        /// <summary>Exceptions thrown by game code, logged as the engine does and kept for the host.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static bool QuitRequested { get; internal set; }

        public static string ActiveScene { get; private set; }

        public static IReadOnlyList<string> BuildList => buildList;

        public static IEnumerable<GameObject> SceneObjects => objects.Where(o => !o.destroyed).ToArray();

        private static bool LifecycleOn => built == null && suspended == 0;

        // ---------------- host calls ----------------

        public static void RegisterScene(string name, Action build)
        {
            if (!builders.ContainsKey(name)) buildList.Add(name);
            builders[name] = build;
        }

        /// <summary>Loads a scene at once, as the player does for the first scene.</summary>
        public static void LoadScene(string name)
        {
            pendingScene = null;
            DoLoad(name);
        }

        /// <summary>Builds an asset: not in a scene, no lifecycle, not found by searches.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            assetDepth++;
            try { return new GameObject(name, components); }
            finally { assetDepth--; }
        }

        public static void SetKey(KeyCode key, bool down) => Input.SetHostKey(key, down);

        /// <summary>Runs one frame in the engine's order.</summary>
        public static void Frame(float seconds = 1f / 60f)
        {
            if (QuitRequested) return;
            Time.Advance(seconds);
            Input.BeginFrame();

            foreach (MonoBehaviour b in Behaviours())
            {
                if (!b.started && b.awoken && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }

            physicsTime += Time.deltaTime;
            // Only Rigidbody2D bodies are stepped here, and no FixedUpdate message is sent to
            // scripts, unlike Unity, which calls FixedUpdate on each active behaviour every fixed
            // step. The catch-up loop is also not capped by a maximum delta time as Unity's is, so
            // a long frame runs every step it owes.
            while (physicsTime + 1e-9 >= Time.fixedDeltaTime)
            {
                physicsTime -= Time.fixedDeltaTime;
                foreach (Rigidbody2D body in Live<Rigidbody2D>())
                    body.Step(Time.fixedDeltaTime);
            }

            foreach (MonoBehaviour b in Behaviours())
                if (b.started && b.isActiveAndEnabled) Send(b, "Update");

            RunInvokes();
            RunCoroutines();

            foreach (Animator animator in Live<Animator>())
                if (animator.isActiveAndEnabled) Guard(animator.Tick);
            foreach (Video.VideoPlayer player in Live<Video.VideoPlayer>())
                Guard(player.Tick);

            foreach (MonoBehaviour b in Behaviours())
                if (b.started && b.isActiveAndEnabled) Send(b, "LateUpdate");

            foreach (var entry in destroys.ToArray())
            {
                if (entry.due <= Time.timeAsDouble + 1e-6)
                {
                    destroys.Remove(entry);
                    DestroyNow(entry.target);
                }
            }

            if (pendingScene != null)
            {
                string next = pendingScene;
                pendingScene = null;
                DoLoad(next);
            }
        }

        /// <summary>Runs frames of 1/60 s until the given game time has passed.</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds * 60f);
            for (int i = 0; i < frames && !QuitRequested; i++)
                Frame();
        }

        /// <summary>Forgets every object, scene and timer, as a new start of the program.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            buildList.Clear();
            builders.Clear();
            Exceptions.Clear();
            pendingScene = null;
            ActiveScene = null;
            QuitRequested = false;
            physicsTime = 0;
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Forget();
        }

        // ---------------- registry and lifecycle ----------------

        internal static void Register(GameObject go)
        {
            go.order = counter++;
            if (assetDepth > 0)
            {
                go.isAsset = true;
                return;
            }
            go.sceneName = ActiveScene;
            objects.Add(go);
            built?.Add(go);
        }

        internal static void MarkAsset(GameObject go)
        {
            go.isAsset = true;
            objects.Remove(go);
            built?.Remove(go);
            foreach (Transform child in go.transform.children)
                MarkAsset(child.gameObject);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == typeof(Transform)) return go.transform;
            if (type == typeof(RectTransform))
            {
                if (go.transform is RectTransform existing) return existing;
                return ReplaceTransform(go);
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (go.GetComponent(require.m_Type0) == null)
                    AddComponent(go, require.m_Type0);
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = go;
            go.components.Add(c);
            InitSerializedFields(c);
            if (LifecycleOn && !go.isAsset && go.activeInHierarchy)
                Activate(c);
            return c;
        }

        private static RectTransform ReplaceTransform(GameObject go)
        {
            Transform old = go.transform;
            var rt = new RectTransform { go = go };
            rt.CopyFrom(old);
            rt.parentTransform = old.parentTransform;
            if (old.parentTransform != null)
            {
                int i = old.parentTransform.children.IndexOf(old);
                old.parentTransform.children[i] = rt;
            }
            foreach (Transform child in old.children)
            {
                child.parentTransform = rt;
                rt.children.Add(child);
            }
            rt.anchoredPosition = new Vector2(old.localPos.x, old.localPos.y);
            go.components[go.components.IndexOf(old)] = rt;
            go.transform = rt;
            return rt;
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (!LifecycleOn || go.isAsset) return;
            if (nowActive) ActivateTree(go);
            else DeactivateTree(go);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!LifecycleOn || b.go == null || b.go.isAsset || !b.go.activeInHierarchy) return;
            if (b.enabled) Activate(b);
            else Deactivate(b, false);
        }

        private static void ActivateTree(GameObject go)
        {
            if (go.destroyed || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                Activate(c);
            foreach (Transform child in go.transform.children.ToArray())
                ActivateTree(child.gameObject);
        }

        private static void DeactivateTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                Deactivate(c, true);
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) DeactivateTree(child.gameObject);
        }

        private static void Activate(Component c)
        {
            if (c.destroyed || c.go.isAsset || !c.go.activeInHierarchy) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (c.destroyed || !c.go.activeInHierarchy) return;
            if (c.EngineEnabled && !c.enableCalled)
            {
                c.enableCalled = true;
                Guard(c.EngineEnable);
                Send(c, "OnEnable");
            }
        }

        private static void Deactivate(Component c, bool gameObjectOff)
        {
            if (c.enableCalled)
            {
                c.enableCalled = false;
                Guard(c.EngineDisable);
                Send(c, "OnDisable");
            }
            if (gameObjectOff && c is MonoBehaviour b)
                StopAllCoroutines(b);
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            methods[(type, name)] = found;
            return found;
        }

        private static void Send(Component c, string message)
        {
            if (!(c is MonoBehaviour b)) return;
            MethodInfo m = FindMethod(b.GetType(), message);
            if (m == null) return;
            object result = null;
            Guard(() => result = m.Invoke(b, null));
            if (result is IEnumerator routine)
                StartCoroutine(b, routine);
        }

        /// <summary>Runs game code; an exception is logged and kept, and the frame goes on, as in the engine.</summary>
        public static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Exceptions.Add(inner);
                string where = inner.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
                // The exception is logged as a single error built from its type, its message and
                // the first stack line, where Unity reports it through Debug.LogException with the
                // whole stack.
                Debug.LogError(inner.GetType().Name + ": " + inner.Message + " " + where);
            }
        }

        private static List<MonoBehaviour> Behaviours() => Live<MonoBehaviour>();

        internal static List<T> Live<T>()
        {
            var list = new List<T>();
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed) continue;
                foreach (Component c in go.components)
                    if (c is T t && !c.destroyed) list.Add(t);
            }
            return list;
        }

        // ---------------- serialized fields ----------------

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        private static bool IsEngineType(Type t) => t.Assembly == typeof(Engine).Assembly;

        /// <summary>Leaves fields as the serializer does: empty arrays and lists, serializable classes created.</summary>
        internal static void InitSerializedFields(object target, int depth = 0)
        {
            if (depth > 7) return;
            for (Type t = target.GetType(); t != null && !IsEngineType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!IsSerialized(f) || f.GetValue(target) != null) continue;
                    Type ft = f.FieldType;
                    object value = null;
                    if (ft.IsArray)
                        value = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                        value = Activator.CreateInstance(ft);
                    else if (ft.IsClass && !ft.IsAbstract && ft != typeof(string) && !typeof(Object).IsAssignableFrom(ft)
                        && !typeof(Delegate).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute), false))
                    {
                        value = ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                            ? Activator.CreateInstance(ft, true)
                            : RuntimeHelpers.GetUninitializedObject(ft);
                        InitSerializedFields(value, depth + 1);
                    }
                    if (value != null) f.SetValue(target, value);
                }
            }
        }

        // ---------------- searches ----------------

        internal static T FindObject<T>() where T : Object
        {
            foreach (GameObject go in objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                T found = go.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }

        internal static GameObject FindByName(string name)
        {
            if (name.Contains('/'))
            {
                string first = name.Split('/')[0];
                string rest = name.Substring(first.Length + 1);
                foreach (GameObject root in objects)
                {
                    if (root.destroyed || root.transform.parent != null || root.name != first) continue;
                    Transform t = root.transform.Find(rest);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return objects.FirstOrDefault(o => !o.destroyed && o.name == name && o.activeInHierarchy);
        }

        // ---------------- instantiate, destroy ----------------

        internal static T Instantiate<T>(T original, Transform parent, Tuple<Vector3, Quaternion> pose) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
                return (T)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
            var map = new Dictionary<Object, Object>();
            GameObject copy;
            suspended++;
            try
            {
                copy = CloneTree(source, map);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component from && !(from is Transform && !(from is RectTransform)))
                        CopyFields(from, (Component)pair.Value, map);
                copy.name = source.name + "(Clone)";
                if (parent != null) copy.transform.SetParent(parent, false);
                if (pose != null)
                {
                    copy.transform.position = pose.Item1;
                    copy.transform.rotation = pose.Item2;
                }
            }
            finally
            {
                suspended--;
            }
            if (LifecycleOn) ActivateTree(copy);
            return original is GameObject ? (T)(Object)copy : (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag };
            go.SetActive(source.activeSelf);
            if (source.transform is RectTransform) ReplaceTransform(go);
            go.transform.CopyFrom(source.transform);
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.go = go;
                go.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.parentTransform = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            return go;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour fb) ((Behaviour)to).enabled = fb.enabled;
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsStatic || (!IsEngineType(t) && !IsSerialized(f))) continue;
                    // Serializable class instances and lists are handed to the copy by reference,
                    // and Object references inside lists keep pointing at the originals. Unity
                    // deep-copies serialized data and redirects references within the copied
                    // hierarchy, including those in lists, to the clones.
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Array array when typeof(Object).IsAssignableFrom(array.GetType().GetElementType()):
                    Array copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                    return copy;
                case Events.UnityEventBase e:
                    return e.Copy();
                default:
                    return value;
            }
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj is null || obj.destroyed) return;
            destroys.Add((obj, Time.timeAsDouble + delay));
        }

        private static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) DeactivateTree(go);
                DestroyTree(go);
                go.transform.parentTransform?.children.Remove(go.transform);
                go.transform.parentTransform = null;
            }
            else if (obj is Component c && !(c is Transform))
            {
                Deactivate(c, true);
                Finish(c);
                c.go.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray())
                DestroyTree(child.gameObject);
            foreach (Component c in go.components.ToArray())
                Finish(c);
            go.destroyed = true;
            objects.Remove(go);
        }

        /// <summary>OnDestroy for a component that has woken; then it is gone, with its coroutines.</summary>
        private static void Finish(Component c)
        {
            if (c.awoken) Send(c, "OnDestroy");
            c.destroyed = true;
            if (c is MonoBehaviour b) StopAllCoroutines(b);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            // Only a flag is set, so the object keeps its old scene name, whereas Unity moves the
            // object into a separate DontDestroyOnLoad scene.
            go.keptOnLoad = true;
        }

        // ---------------- coroutines and Invoke ----------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (owner.go == null || !owner.go.activeInHierarchy || owner.destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        private static void Step(Coroutine c)
        {
            bool more = false;
            Guard(() => more = c.routine.MoveNext());
            if (!more)
            {
                c.done = true;
                return;
            }
            object yielded = c.routine.Current;
            c.yieldFrame = Time.frameCount;
            c.waiting = yielded;
            if (yielded is WaitForSeconds wait)
                c.resumeAt = Time.timeAsDouble + wait.seconds;
            else if (yielded is IEnumerator nested && !(yielded is CustomYieldInstruction))
                c.waiting = StartCoroutine(c.owner, nested);
        }

        private static bool Ready(Coroutine c)
        {
            switch (c.waiting)
            {
                case Coroutine nested:
                    return nested.done;
                case WaitForSeconds _:
                    return Time.frameCount > c.yieldFrame && Time.timeAsDouble + 1e-6 >= c.resumeAt;
                case CustomYieldInstruction custom:
                    bool waiting = true;
                    if (Time.frameCount > c.yieldFrame) Guard(() => waiting = custom.keepWaiting);
                    return !waiting;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return Time.frameCount > c.yieldFrame;
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed) { c.done = true; continue; }
                if (Ready(c)) Step(c);
            }
            bool progressed = true;
            while (progressed)
            {
                progressed = false;
                foreach (Coroutine c in coroutines.ToArray())
                {
                    if (!c.done && c.waiting is Coroutine nested && nested.done && !c.owner.destroyed)
                    {
                        Step(c);
                        progressed = true;
                    }
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine, IEnumerator enumerator)
        {
            foreach (Coroutine c in coroutines)
                if (c.owner == owner && ((routine != null && c == routine) || (enumerator != null && c.routine == enumerator)))
                    c.done = true;
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
                if (ReferenceEquals(c.owner, owner)) c.done = true;
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay)
        {
            invokes.Add((owner, method, Time.timeAsDouble + delay));
        }

        private static void RunInvokes()
        {
            foreach (var entry in invokes.ToArray())
            {
                if (entry.due > Time.timeAsDouble + 1e-6) continue;
                invokes.Remove(entry);
                if (entry.owner.destroyed) continue;
                MethodInfo m = FindMethod(entry.owner.GetType(), entry.method);
                if (m == null)
                    Debug.LogError("Trying to Invoke method: " + entry.owner.GetType().Name + "." + entry.method + " couldn't be called.");
                else
                    Guard(() => m.Invoke(entry.owner, null));
            }
        }

        // ---------------- scenes ----------------

        internal static void RequestLoad(string name)
        {
            if (!builders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            pendingScene = name;
        }

        internal static void RequestLoad(int index)
        {
            if (index < 0 || index >= buildList.Count)
            {
                Debug.LogError("Cannot load scene: Invalid scene index " + index + ".");
                return;
            }
            pendingScene = buildList[index];
        }

        internal static Scene SceneOf(string name) => new Scene(name, buildList.IndexOf(name));

        private static void DoLoad(string name)
        {
            if (!builders.ContainsKey(name))
                throw new ArgumentException("Scene '" + name + "' is not in the build list");
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.keptOnLoad) DestroyNow(go);
            destroys.RemoveAll(d => d.target.destroyed);
            ActiveScene = name;
            built = new List<GameObject>();
            List<GameObject> created;
            try
            {
                builders[name]();
            }
            finally
            {
                created = built;
                built = null;
            }
            foreach (GameObject go in created)
                if (!go.destroyed && !go.isAsset && go.transform.parent == null) ActivateTree(go);
            SceneManager.RaiseLoaded(SceneOf(name));
        }
    }
}
