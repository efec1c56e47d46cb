// Stand-in for Unity's engine (UnityEngine): the base of every engine object.
// Destroyed objects compare equal to null, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        string _name;
        internal bool destroyed;

        public string name {
            get { return _name; }
            set { _name = value; }
        }

        static bool IsNull(Object o) {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static implicit operator bool(Object o) {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b) {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) {
            return !(a == b);
        }

        /// <summary>
        /// Unity writes the type's full name with its namespace, as in "Cube
        /// (UnityEngine.GameObject)"; this gives only the short type name.
        /// </summary>
        public override string ToString() {
            return name + " (" + GetType().Name + ")";
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
            // Only game objects and components can be copied here; any other engine object fails
            // the cast, while Unity clones such objects too.
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            GameObject copy = Cloner.Clone(source, position, rotation);
            if (original is Component) return copy.GetComponent(original.GetType());
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            return (T)Instantiate(original, source.transform.position, source.transform.rotation);
        }

        public static void Destroy(Object obj) {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t) {
            if (IsNull(obj)) return;
            EngineHost.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target) {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // A child object marks its whole root here; Unity applies DontDestroyOnLoad only to
            // root objects and warns for a child.
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type) {
            foreach (GameObject go in EngineHost.SceneObjects()) {
                if (!go.activeInHierarchy) continue;
                if (type == typeof(GameObject)) return go;
                foreach (Component c in go.components) {
                    if (type.IsInstanceOfType(c) && c) return c;
                }
            }
            return null;
        }

        public static void print(object message) {
            Debug.Log(message);
        }
    }

    // Copies a hierarchy with its components, as Unity's Instantiate does with serialized fields.
    static class Cloner {
        public static GameObject Clone(GameObject source, Vector3 position, Quaternion rotation) {
            var map = new Dictionary<object, object>();
            GameObject copy = CopyTree(source, null, map);
            foreach (var pair in map.ToList()) {
                if (pair.Key is Component && !(pair.Key is Transform)) {
                    CopyFields((Component)pair.Key, (Component)pair.Value, map);
                }
            }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.name = source.name + "(Clone)";
            EngineHost.Introduce(copy);
            return copy;
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map) {
            var go = new GameObject(source.name, false, source.transform is RectTransform);
            go.tag = source.tag;
            go.layer = source.layer;
            go.activeSelf = source.activeSelf;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.CopyLocal(source.transform);
            if (parent != null) go.transform.SetParentRaw(parent);
            foreach (Component c in source.components) {
                if (c is Transform) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachRaw(n);
                map[c] = n;
            }
            foreach (Transform child in source.transform.children.ToList()) {
                CopyTree(child.gameObject, go.transform, map);
            }
            return go;
        }

        static IEnumerable<FieldInfo> SerializedFields(Type t) {
            for (; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || t.Namespace == "UnityEngine" || t.Namespace == "UnityEngine.UI") {
                        yield return f;
                    }
                }
            }
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map) {
            foreach (FieldInfo f in SerializedFields(from.GetType())) {
                if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map) {
            if (value == null) return null;
            if (value is Object) {
                object mapped;
                return map.TryGetValue(value, out mapped) ? mapped : value;
            }
            Type t = value.GetType();
            if (t.IsArray) {
                var array = (Array)value;
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList && t.IsGenericType) {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) list.Add(CopyValue(item, map));
                return list;
            }
            if (t.IsClass && t != typeof(string) && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t)) {
                object copy = Activator.CreateInstance(t, true);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                    f.SetValue(copy, CopyValue(f.GetValue(value), map));
                }
                return copy;
            }
            // Any other value, such as a dictionary or a class without Serializable, is shared
            // with the source here; Unity does not serialize such a field, so its clone keeps
            // whatever its constructor set.
            return value;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HideInInspector : Attribute { }

    public class ExecuteInEditMode : Attribute { }
}
