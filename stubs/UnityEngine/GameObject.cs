// Stand-in for Unity's engine (UnityEngine): game objects, their tags, layers, active state and components.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool inScene;
        internal bool keepOnLoad;
        /// <summary>
        /// Any string is taken as a tag here, and CompareTag only compares the text; Unity throws
        /// when a tag that is not defined in the project is set.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, false, components.Contains(typeof(RectTransform))) {
            foreach (Type t in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AttachRaw((Component)Activator.CreateInstance(t, true));
            EngineHost.Introduce(this);
        }

        internal GameObject(string name, bool introduce, bool rect = false) {
            this.name = name;
            AttachRaw(rect ? new RectTransform() : new Transform());
            if (introduce) EngineHost.Introduce(this);
        }

        public Transform transform {
            get { return (Transform)components[0]; }
        }

        public GameObject gameObject {
            get { return this; }
        }

        public bool activeSelf {
            get { return activeSelfValue; }
            internal set { activeSelfValue = value; }
        }

        public bool activeInHierarchy {
            get {
                for (Transform t = transform; t != null; t = t.parent) {
                    if (!t.gameObject.activeSelfValue) return false;
                }
                return true;
            }
        }

        [Obsolete]
        public bool active {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value) {
            if (value == activeSelfValue) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (was != activeInHierarchy) EngineHost.ActiveChanged(this, !was);
        }

        internal void AttachRaw(Component c) {
            c.gameObject = this;
            components.Add(c);
        }

        /// <summary>
        /// Any component type is attached here, even a second Transform; Unity refuses that, logs
        /// an error and returns null.
        /// </summary>
        public Component AddComponent(Type type) {
            var c = (Component)Activator.CreateInstance(type, true);
            AttachRaw(c);
            EngineHost.Added(c);
            return c;
        }

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        public Component GetComponent(Type type) {
            foreach (Component c in components) {
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            }
            return null;
        }

        public T GetComponent<T>() {
            return (T)(object)GetComponent(typeof(T));
        }

        public T[] GetComponents<T>() {
            return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        }

        public T GetComponentInChildren<T>() {
            return transform.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>() {
            return transform.GetComponentsInChildren<T>();
        }

        public bool CompareTag(string tag) {
            return this.tag == tag;
        }

        public void SendMessage(string methodName) {
            SendMessage(methodName, null);
        }

        // Calls the named method on every script of this object, as Unity does; a text argument is
        // converted to the parameter's type, as a button's inspector value would be.
        public void SendMessage(string methodName, object value) {
            bool received = false;
            foreach (Component c in components.ToList()) {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                MethodInfo m = FindMethod(c.GetType(), methodName, value != null);
                if (m == null) continue;
                ParameterInfo[] ps = m.GetParameters();
                object[] args = ps.Length == 0 ? new object[0] : new[] { Convert(value, ps[0].ParameterType) };
                m.Invoke(c, args);
                received = true;
            }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        static MethodInfo FindMethod(Type type, string name, bool withArgument) {
            for (Type t = type; t != null; t = t.BaseType) {
                var methods = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1).ToList();
                MethodInfo best = methods.FirstOrDefault(m => m.GetParameters().Length == (withArgument ? 1 : 0)) ?? methods.FirstOrDefault();
                if (best != null) return best;
            }
            return null;
        }

        static object Convert(object value, Type type) {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return Enum.Parse(type, value.ToString());
            return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        // Finds an active object by name, or by a path of names from a root ("A/B/C").
        public static GameObject Find(string name) {
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in EngineHost.SceneObjects()) {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--) {
                    t = t.parent;
                    match = t != null && t.name == parts[i];
                }
                if (match && (parts.Length == 1 || !name.StartsWith("/") || t.parent == null)) return go;
            }
            return null;
        }

        /// <summary>
        /// A tag that was never defined gives an empty array here; Unity throws for such a tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) {
            return EngineHost.SceneObjects().Where(go => go.tag == tag && go.activeInHierarchy).ToArray();
        }
    }
}
