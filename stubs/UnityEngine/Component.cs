// Stand-in for Unity's engine (UnityEngine): components, behaviours and scripts with their life cycle,
// coroutines and invokes (run by EngineHost).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    /// <summary>
    /// Components reach their GameObject's data through it; Behaviour reports enable changes to
    /// EngineHost so that OnEnable and OnDisable run, and MonoBehaviour keeps coroutine and invoke
    /// lists that EngineHost resumes and fires each frame.
    /// </summary>
    public class Component : Object {
        GameObject _gameObject;

        public GameObject gameObject {
            get { return _gameObject; }
            internal set { _gameObject = value; }
        }

        public Transform transform {
            get { return _gameObject.transform; }
        }

        public new string name {
            get { return _gameObject.name; }
            set { _gameObject.name = value; }
        }

        public string tag {
            get { return _gameObject.tag; }
            set { _gameObject.tag = value; }
        }

        public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }
        public void SendMessage(string methodName) { _gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { _gameObject.SendMessage(methodName, value); }
        public bool CompareTag(string tag) { return _gameObject.CompareTag(tag); }
    }

    public class Behaviour : Component {
        bool _enabled = true;

        public bool enabled {
            get { return _enabled; }
            set {
                if (_enabled == value) return;
                _enabled = value;
                EngineHost.EnabledChanged(this, value);
            }
        }

        public bool isActiveAndEnabled {
            get { return _enabled && gameObject.activeInHierarchy && !destroyed; }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal object waitingFor;
        internal float resumeAt;
        internal int frame;
        internal long order;
    }

    public class MonoBehaviour : Behaviour {
        internal bool awoken, started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<KeyValuePair<string, float>> invokes = new List<KeyValuePair<string, float>>();

        public Coroutine StartCoroutine(IEnumerator routine) {
            return StartCoroutine(routine, null);
        }

        public Coroutine StartCoroutine(string methodName) {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value) {
            MethodInfo m = null;
            for (Type t = GetType(); t != null && m == null; t = t.BaseType) {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == methodName && typeof(IEnumerator).IsAssignableFrom(x.ReturnType)
                        && x.GetParameters().Length == (value == null ? 0 : 1));
            }
            if (m == null) {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)m.Invoke(this, value == null ? new object[0] : new[] { value });
            return StartCoroutine(routine, methodName);
        }

        Coroutine StartCoroutine(IEnumerator routine, string methodName) {
            if (!gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this, routine = routine, methodName = methodName };
            coroutines.Add(c);
            EngineHost.Advance(c);
            return c;
        }

        public void StopCoroutine(string methodName) {
            foreach (Coroutine c in coroutines.Where(c => c.methodName == methodName)) c.done = true;
        }

        public void StopCoroutine(IEnumerator routine) {
            foreach (Coroutine c in coroutines.Where(c => c.routine == routine)) c.done = true;
        }

        public void StopCoroutine(Coroutine routine) {
            if (routine != null) routine.done = true;
        }

        public void StopAllCoroutines() {
            foreach (Coroutine c in coroutines) c.done = true;
        }

        /// <summary>
        /// The method is looked up only when due, in EngineHost.RunInvokes, and a name with no
        /// matching method is dropped silently there, while Unity logs an error.
        /// </summary>
        public void Invoke(string methodName, float time) {
            invokes.Add(new KeyValuePair<string, float>(methodName, Time.time + time));
        }

        public bool IsInvoking(string methodName) {
            return invokes.Any(i => i.Key == methodName);
        }

        public static new void print(object message) {
            Debug.Log(message);
        }
    }
}
