// Stand-in for Unity's engine (UnityEngine): the host loop. Not a Unity API: this is the part the
// Unity player does. It keeps the scene's objects, loads the scenes a host registers, and runs frames
// of simulated time in fixed steps (no sleeping): FixedUpdate and the physics contacts, Start, Update,
// coroutines, invokes, LateUpdate, end of frame, then the destroys and scene loads the frame asked for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    /// <summary>
    /// Non-MonoBehaviour behaviours that implement this get Tick once a frame after LateUpdate.
    /// Objects join through Introduce and Added, script messages are found by reflection and cached
    /// by type, name and argument count, and script exceptions are caught, logged and kept in
    /// Exceptions. Coroutines run to their first yield when started and are resumed from Step by
    /// what they wait for, while destroys and scene requests wait for the end of the frame.
    /// </summary>
    internal interface ITicking {
        void Tick(float deltaTime);
    }

    public static class EngineHost {
        public const float FrameTime = 1f / 60f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static readonly List<Motion> motions = new List<Motion>();
        static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
        static List<Action> scenes = new List<Action>();
        static bool loading;
        static int pendingScene = -1;
        static float fixedAccumulator;
        static long scheduled;
        static readonly List<Action> posted = new List<Action>();

        // Exceptions thrown by scripts: logged and kept, as the player goes on after them.
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static int FrameCount { get; private set; }
        public static int LoadedScene { get; private set; } = -1;

        class Motion {
            public Transform body;
            public Vector3 perSecond;
            public float degreesPerSecond;
            public float left;
        }

        public static void RegisterScenes(params Action[] builders) {
            scenes = builders.ToList();
        }

        // Clears every object and the clock, for a fresh start of the player.
        public static void Reset() {
            foreach (GameObject go in objects.ToList()) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            destroys.Clear();
            motions.Clear();
            lock (posted) posted.Clear();
            Exceptions.Clear();
            pendingScene = -1;
            LoadedScene = -1;
            fixedAccumulator = 0;
            FrameCount = 0;
            Time.Reset();
            Input.Reset();
            Physics2D.Reset();
        }

        // Loads a registered scene now: the old scene's objects go (but those kept on load), the
        // builder makes the new ones, then each script is awoken in creation order.
        public static void LoadScene(int index) {
            foreach (GameObject go in objects.ToList()) {
                if (go.transform.parent == null && !go.keepOnLoad && !go.destroyed) DestroyNow(go);
            }
            loading = true;
            try {
                scenes[index]();
            } finally {
                loading = false;
            }
            LoadedScene = index;
            foreach (Behaviour b in behaviours.ToList()) {
                if (!b.destroyed && b.gameObject.inScene && b.gameObject.activeInHierarchy) Wake(b);
            }
        }

        internal static void RequestScene(int index) {
            pendingScene = index;
        }

        // Marks a hierarchy built with the scene as a prefab: an asset that is never awoken nor found.
        public static GameObject AsPrefab(GameObject root) {
            foreach (Transform t in root.GetComponentsInChildrenAll()) {
                t.gameObject.inScene = false;
                objects.Remove(t.gameObject);
            }
            return root;
        }

        public static IEnumerable<GameObject> SceneObjects() {
            return objects.Where(go => go.inScene && !go.destroyed).ToList();
        }

        internal static void Introduce(GameObject root) {
            foreach (Transform t in root.GetComponentsInChildrenAll()) {
                GameObject go = t.gameObject;
                if (go.inScene) continue;
                go.inScene = true;
                objects.Add(go);
                foreach (Component c in go.components) {
                    if (c is Behaviour && !behaviours.Contains((Behaviour)c)) behaviours.Add((Behaviour)c);
                }
            }
            if (loading) return;
            foreach (Transform t in root.GetComponentsInChildrenAll()) {
                foreach (Component c in t.gameObject.components.ToList()) {
                    if (c is Behaviour && t.gameObject.activeInHierarchy) Wake((Behaviour)c);
                }
            }
        }

        internal static void Added(Component c) {
            var b = c as Behaviour;
            if (b == null) return;
            if (!c.gameObject.inScene) return;
            behaviours.Add(b);
            if (!loading && c.gameObject.activeInHierarchy) Wake(b);
        }

        static void Wake(Behaviour b) {
            var m = b as MonoBehaviour;
            if (m == null) {
                if (b is ITicking && b.enabled) Call(b, "OnEnable");
                return;
            }
            if (!m.awoken) {
                m.awoken = true;
                Call(m, "Awake");
            }
            if (m.enabled && !m.destroyed) Call(m, "OnEnable");
        }

        internal static void ActiveChanged(GameObject go, bool nowActive) {
            if (!go.inScene || loading) return;
            foreach (Transform t in go.GetComponentsInChildrenAll()) {
                if (t.gameObject != go && !t.gameObject.activeSelf) continue;
                foreach (Component c in t.gameObject.components.ToList()) {
                    var b = c as Behaviour;
                    if (b == null) continue;
                    if (nowActive) {
                        Wake(b);
                    } else {
                        if (b.enabled) Call(b, "OnDisable");
                        var m = b as MonoBehaviour;
                        if (m != null) m.StopAllCoroutines();
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b, bool enabled) {
            if (!b.gameObject.inScene || loading || !b.gameObject.activeInHierarchy) return;
            if (enabled) Wake(b);
            else Call(b, "OnDisable");
        }

        internal static void ScheduleDestroy(Object obj, float delay) {
            destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void DestroyNow(Object obj) {
            if (obj.destroyed) return;
            var go = obj as GameObject;
            if (go == null) {
                var c = obj as Component;
                if (c == null) {
                    obj.destroyed = true;
                    return;
                }
                if (c is Transform) {
                    DestroyNow(c.gameObject);
                    return;
                }
                if (c is Behaviour && c.gameObject.activeInHierarchy && ((Behaviour)c).enabled) Call((Behaviour)c, "OnDisable");
                if (c is MonoBehaviour && ((MonoBehaviour)c).awoken) Call((Behaviour)c, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                behaviours.Remove(c as Behaviour);
                return;
            }
            Transform[] all = go.GetComponentsInChildrenAll();
            foreach (Transform t in all) {
                foreach (Component c in t.gameObject.components.ToList()) {
                    var b = c as MonoBehaviour;
                    if (b != null && b.awoken && t.gameObject.activeInHierarchy && b.enabled) Call(b, "OnDisable");
                    if (b != null && b.awoken) Call(b, "OnDestroy");
                }
            }
            go.transform.SetParentRaw(null);
            foreach (Transform t in all) {
                t.gameObject.destroyed = true;
                foreach (Component c in t.gameObject.components) {
                    c.destroyed = true;
                    behaviours.Remove(c as Behaviour);
                }
                objects.Remove(t.gameObject);
            }
        }

        // What the physics engine would do to a body: moves it by delta, spread over the seconds given.
        public static void Move(GameObject body, Vector2 delta, float seconds) {
            if (seconds <= 0) {
                body.transform.position += (Vector3)delta;
                return;
            }
            motions.Add(new Motion { body = body.transform, perSecond = (Vector3)(delta / seconds), left = seconds });
        }

        // What the physics engine would do to a body's rotation: turns it by the degrees, spread over the seconds given.
        public static void Turn(GameObject body, float degrees, float seconds) {
            if (seconds <= 0) {
                body.transform.rotation = Quaternion.Euler(0, 0, degrees) * body.transform.rotation;
                return;
            }
            motions.Add(new Motion { body = body.transform, degreesPerSecond = degrees / seconds, left = seconds });
        }

        public static void Key(KeyCode key, bool down) {
            Input.Set(key, down);
        }

        // Runs frames until the game time given has passed (or, while time stands still, as many frames).
        public static void Run(float seconds) {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
            for (int i = 0; i < frames; i++) Step();
        }

        // Runs an answer of an outside service on the main thread at the start of the next frame.
        internal static void Post(Action action) {
            lock (posted) posted.Add(action);
        }

        public static void Step() {
            FrameCount++;
            // Every frame lasts FrameTime scaled by timeScale, whatever targetFrameRate says. With
            // the default fixedDeltaTime of 0.02, the accumulator runs no fixed step in the first
            // frame, then one in each of the next five, or five fixed steps every six frames.
            float dt = FrameTime * Time.timeScale;
            Time.BeginFrame(dt);
            List<Action> answers;
            lock (posted) {
                answers = posted.ToList();
                posted.Clear();
            }
            foreach (Action a in answers) Guard(a);

            foreach (Behaviour b in Live()) {
                var m = b as MonoBehaviour;
                if (m != null && !m.started && m.enabled && !m.destroyed) {
                    m.started = true;
                    // Unlike Unity, a Start declared to return IEnumerator only has its iterator
                    // created here, so none of its body runs.
                    Call(m, "Start");
                }
            }

            fixedAccumulator += dt;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.timeScale > 0) {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                Time.fixedTime += Time.fixedDeltaTime;
                ApplyMotions(Time.fixedDeltaTime);
                Broadcast("FixedUpdate");
                Physics2D.Step();
                Time.inFixedStep = false;
                ResumeCoroutines(c => c.waitingFor is WaitForFixedUpdate);
            }

            Broadcast("Update");
            ResumeCoroutines(c => !(c.waitingFor is WaitForFixedUpdate) && !(c.waitingFor is WaitForEndOfFrame));
            RunInvokes();
            Broadcast("LateUpdate");
            foreach (Behaviour b in Live()) {
                if (b is ITicking && b.enabled) Guard(() => ((ITicking)b).Tick(dt));
            }
            // OnGUI gets one call a frame here, unlike Unity, which calls it once for each GUI
            // event.
            Broadcast("OnGUI");
            ResumeCoroutines(c => c.waitingFor is WaitForEndOfFrame);
            Input.EndFrame();

            foreach (var d in destroys.ToList()) {
                if (d.Value <= Time.time) {
                    destroys.Remove(d);
                    DestroyNow(d.Key);
                }
            }
            if (pendingScene >= 0) {
                int scene = pendingScene;
                pendingScene = -1;
                LoadScene(scene);
            }
        }

        // Sends an application message (OnApplicationFocus, OnApplicationQuit...) to every script.
        public static void SendToAll(string message, params object[] args) {
            foreach (Behaviour b in Live()) {
                if (b is MonoBehaviour) Call(b, message, args);
            }
        }

        static void ApplyMotions(float step) {
            foreach (Motion m in motions.ToList()) {
                if (!m.body) {
                    motions.Remove(m);
                    continue;
                }
                float part = Mathf.Min(step, m.left);
                m.body.position += m.perSecond * part;
                m.body.rotation = Quaternion.Euler(0, 0, m.degreesPerSecond * part) * m.body.rotation;
                m.left -= part;
                var rb = m.body.GetComponent<Rigidbody2D>();
                if (rb != null && m.degreesPerSecond == 0) rb.velocity = m.left > 0 ? (Vector2)m.perSecond : Vector2.zero;
                if (rb != null && m.degreesPerSecond != 0) rb.angularVelocity = m.left > 0 ? m.degreesPerSecond : 0;
                if (m.left <= 0) motions.Remove(m);
            }
        }

        static List<Behaviour> Live() {
            return behaviours.Where(b => !b.destroyed && b.gameObject.inScene && b.gameObject.activeInHierarchy).ToList();
        }

        static void Broadcast(string message) {
            foreach (Behaviour b in Live()) {
                var m = b as MonoBehaviour;
                if (m == null || !m.enabled || b.destroyed || !b.gameObject.activeInHierarchy) continue;
                if (!m.started) continue;
                Call(m, message);
            }
        }

        static void RunInvokes() {
            foreach (Behaviour b in Live()) {
                var m = b as MonoBehaviour;
                if (m == null) continue;
                foreach (var i in m.invokes.ToList()) {
                    if (i.Value > Time.time) continue;
                    m.invokes.Remove(i);
                    Call(m, i.Key);
                }
            }
        }

        // Resumes the coroutines whose wait is over, across all scripts in the order their waits end, and
        // in the order they began waiting for waits that end together, as Unity's queue of delayed calls does.
        static void ResumeCoroutines(Func<Coroutine, bool> which) {
            List<MonoBehaviour> scripts = Live().OfType<MonoBehaviour>().ToList();
            var due = scripts.SelectMany(m => m.coroutines).Where(c => !c.done && which(c) && c.resumeAt <= Time.time)
                .OrderBy(c => c.resumeAt).ThenBy(c => c.order).ToList();
            foreach (Coroutine c in due) {
                var inner = c.waitingFor as Coroutine;
                if (c.done || inner != null && !inner.done) continue;
                if (c.waitingFor == null && c.frame == FrameCount) continue;
                Advance(c);
            }
            foreach (MonoBehaviour m in scripts) m.coroutines.RemoveAll(c => c.done);
        }

        internal static void Advance(Coroutine c) {
            if (c.owner.destroyed) {
                c.done = true;
                return;
            }
            bool more = false;
            try {
                more = c.routine.MoveNext();
            } catch (Exception e) {
                Report(e);
            }
            if (!more) {
                c.done = true;
                return;
            }
            object y = c.routine.Current;
            // Any other yielded value, such as another IEnumerator, counts as yield null and
            // resumes next frame, whereas Unity would run a yielded IEnumerator as a nested
            // coroutine and wait for it to finish.
            c.waitingFor = y is YieldInstruction ? y : null;
            var wait = y as WaitForSeconds;
            c.resumeAt = wait != null ? Time.time + wait.seconds : 0;
            c.frame = FrameCount;
            c.order = ++scheduled;
        }

        internal static void Send(MonoBehaviour m, string message, object arg) {
            if (m.awoken && !m.destroyed) Call(m, message, arg);
        }

        static void Call(Behaviour b, string message, params object[] args) {
            MethodInfo m = Message(b.GetType(), message, args.Length);
            if (m == null) return;
            Guard(() => m.Invoke(b, args));
        }

        static void Guard(Action action) {
            try {
                action();
            } catch (TargetInvocationException e) {
                Report(e.InnerException);
            } catch (Exception e) {
                Report(e);
            }
        }

        static void Report(Exception e) {
            Exceptions.Add(e);
            // This is logged as LogType.Error, unlike Unity, which reports uncaught exceptions as
            // LogType.Exception.
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        static MethodInfo Message(Type type, string name, int arguments) {
            string key = type.FullName + "." + name + "/" + arguments;
            MethodInfo found;
            if (messages.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType) {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == arguments);
            }
            messages[key] = found;
            return found;
        }

        internal static Transform[] GetComponentsInChildrenAll(this GameObject go) {
            var all = new List<Transform>();
            var stack = new Stack<Transform>();
            stack.Push(go.transform);
            while (stack.Count > 0) {
                Transform t = stack.Pop();
                all.Add(t);
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
            return all.ToArray();
        }
    }
}
