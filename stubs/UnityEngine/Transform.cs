// Stand-in for the Unity engine: Transform (hierarchy, local and world position/rotation/scale, lookup by name and path).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 m_pos, m_scale = Vector3.one;
        Quaternion m_rot = Quaternion.identity;

        internal Transform Root => m_parent == null ? this : m_parent.Root;

        public Vector3 localPosition { get => m_pos; set => m_pos = value; }
        public Quaternion localRotation { get => m_rot; set => m_rot = value; }
        public Vector3 localScale { get => m_scale; set => m_scale = value; }
        public Vector3 localEulerAngles { get => m_rot.eulerAngles; set => m_rot = Quaternion.Euler(value); }

        internal Quaternion rotation
        {
            get => m_parent == null ? m_rot : m_parent.rotation * m_rot;
            set => m_rot = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        internal Vector3 lossyScale => m_parent == null ? m_scale : Vector3.Scale(m_parent.lossyScale, m_scale);

        public Vector3 position
        {
            get => m_parent == null ? m_pos : m_parent.TransformPoint(m_pos);
            set => m_pos = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = m_pos + m_rot * Vector3.Scale(m_scale, position);
            return m_parent == null ? p : m_parent.TransformPoint(p);
        }
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = m_parent == null ? position : m_parent.InverseTransformPoint(position);
            return Vector3.Scale(Quaternion.Inverse(m_rot) * (p - m_pos), Inv(m_scale));
        }
        public Vector3 TransformVector(float x, float y, float z)
        {
            Vector3 v = m_rot * Vector3.Scale(m_scale, new Vector3(x, y, z));
            return m_parent == null ? v : m_parent.TransformVector(v.x, v.y, v.z);
        }
        // Moves along the object's own axes (Space.Self), in world units.
        public void Translate(Vector3 translation) => position = position + rotation * translation;

        static float Inv(float f) => f == 0f ? 0f : 1f / f;
        static Vector3 Inv(Vector3 v) => new Vector3(Inv(v.x), Inv(v.y), Inv(v.z));

        public Transform parent { get => m_parent; set => SetParent(value, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_parent)) return;
            bool was = gameObject.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            m_parent?.children.Remove(this);
            m_parent = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                m_scale = parent == null ? ws : Vector3.Scale(ws, Inv(parent.lossyScale));
            }
            Engine.ActivityChanged(gameObject, was);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// A root always gives index 0 here, and SetSiblingIndex below does nothing for a root.
        /// Unity orders root objects within the scene.
        /// </summary>
        public int GetSiblingIndex() => m_parent == null ? 0 : m_parent.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (m_parent == null) return;
            List<Transform> list = m_parent.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        // Finds a child by name, or a descendant by a path "a/b/c" of child names; inactive ones too.
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children) if (c.gameObject.m_name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public Transform FindChild(string name) => Find(name);
    }
}
