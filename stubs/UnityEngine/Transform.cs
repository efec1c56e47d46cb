// Stand-in for Unity's engine (UnityEngine): the transform hierarchy with local and world placement.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    /// <summary>
    /// Keeps the parent and child tree and gets world placement by walking up the parents. It
    /// scales each axis before rotating, so non-uniform scale under a rotated parent gives no skew,
    /// unlike Unity's matrices.
    /// </summary>
    public class Transform : Component, IEnumerable {
        internal readonly List<Transform> children = new List<Transform>();
        Transform _parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal virtual void CopyLocal(Transform from) {
            localPosition = from.localPosition;
            localRotation = from.localRotation;
            localScale = from.localScale;
        }

        public Transform parent {
            get { return _parent; }
            set { SetParent(value); }
        }

        public void SetParent(Transform newParent) {
            SetParent(newParent, true);
        }

        /// <summary>
        /// World position and rotation are kept but world scale is not, whereas Unity also keeps
        /// world scale by changing localScale.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays) {
            Vector3 pos = position;
            Quaternion rot = rotation;
            bool was = gameObject.activeInHierarchy;
            SetParentRaw(newParent);
            if (worldPositionStays) {
                position = pos;
                rotation = rot;
            }
            if (was != gameObject.activeInHierarchy) EngineHost.ActiveChanged(gameObject, !was);
        }

        internal void SetParentRaw(Transform newParent) {
            if (_parent != null) _parent.children.Remove(this);
            _parent = newParent;
            if (newParent != null) newParent.children.Add(this);
        }

        public Transform root {
            get { return _parent == null ? this : _parent.root; }
        }

        public int childCount {
            get { return children.Count; }
        }

        public Transform GetChild(int index) {
            return children[index];
        }

        public Transform Find(string name) {
            Transform t = this;
            foreach (string part in name.Split('/')) {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Transform FindChild(string name) {
            return Find(name);
        }

        public IEnumerator GetEnumerator() {
            return children.ToList().GetEnumerator();
        }

        public Vector3 lossyScale {
            get {
                Vector3 s = _parent == null ? Vector3.one : _parent.lossyScale;
                return new Vector3(s.x * localScale.x, s.y * localScale.y, s.z * localScale.z);
            }
        }

        public Vector3 position {
            get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
            set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 TransformPoint(Vector3 p) {
            Vector3 s = lossyScale;
            return position + rotation * new Vector3(p.x * s.x, p.y * s.y, p.z * s.z);
        }

        public Vector3 InverseTransformPoint(Vector3 p) {
            Vector3 s = lossyScale;
            Vector3 l = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : l.x / s.x, s.y == 0 ? 0 : l.y / s.y, s.z == 0 ? 0 : l.z / s.z);
        }

        public new T GetComponentInChildren<T>() {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public new T[] GetComponentsInChildren<T>() {
            var found = new List<T>();
            Collect(found);
            return found.ToArray();
        }

        void Collect<T>(List<T> found) {
            found.AddRange(gameObject.GetComponents<T>());
            foreach (Transform c in children) {
                if (c.gameObject.activeSelf) c.Collect(found);
            }
        }
    }

    public class RectTransform : Transform {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;

        internal override void CopyLocal(Transform from) {
            base.CopyLocal(from);
            var r = from as RectTransform;
            if (r != null) {
                anchoredPosition = r.anchoredPosition;
                sizeDelta = r.sizeDelta;
            }
        }
    }
}
