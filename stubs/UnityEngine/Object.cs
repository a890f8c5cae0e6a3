// Stand-in for Unity's object model: objects with Unity's null, the GameObject and Transform
// hierarchy, components, Instantiate and Destroy, and the Awake/Start/Update player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;

        public virtual string name { get; set; }

        private static bool Alive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.m_destroyed;
        }

        // A destroyed object equals null, as in Unity.
        public static implicit operator bool(Object o) { return Alive(o); }
        public static bool operator ==(Object a, Object b) { return Alive(a) && Alive(b) ? ReferenceEquals(a, b) : Alive(a) == Alive(b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object u ? this == u : o == null && !Alive(this); }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// worldPositionStays is ignored, so the clone always keeps its local position, rotation
        /// and scale under the parent, as Unity does only when the flag is false.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            return Clone(original, parent, null, Quaternion.identity);
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, null, position, rotation);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only woken MonoBehaviours are found here, including those on objects deactivated
            // since. Unity finds any matching component but skips inactive objects.
            return MonoBehaviour.s_live.OfType<T>().Where(Alive).ToArray();
        }

        public static void Destroy(Object o)
        {
            // Destruction happens at once here, whereas Unity's Destroy waits until the end of the
            // current frame.
            DestroyImmediate(o);
        }

        public static void DestroyImmediate(Object o)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                foreach (Transform c in go.transform.m_children.ToList())
                    DestroyImmediate(c.gameObject);
                foreach (Component c in go.m_components.ToList())
                    DestroyImmediate(c);
                go.transform.m_destroyed = true;
                if (go.transform.m_parent) go.transform.m_parent.m_children.Remove(go.transform);
            }
            else if (o is Component c && !(o is Transform))
            {
                c.gameObject.m_components.Remove(c);
                if (c is MonoBehaviour mb) mb.Call("OnDestroy");
            }
            o.m_destroyed = true;
        }

        // Clones the hierarchy and its components. Public and serializable fields are copied,
        // plain serializable classes deeply, and references inside the hierarchy point at the copies.
        private static GameObject Clone(GameObject src, Transform parent, Vector3? position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(src, map);
            copy.name = src.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> kv in map)
                if (kv.Key is Component && !(kv.Key is Transform))
                    CopyFields(kv.Key, kv.Value, map);
            copy.transform.Attach(parent);
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
                copy.transform.rotation = rotation;
            }
            copy.Wake();
            return copy;
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(src.name) { layer = src.layer };
            copy.activeSelf = src.activeSelf;
            Transform t = copy.transform, st = src.transform;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            map[src] = copy;
            map[st] = t;
            foreach (Component c in src.m_components)
            {
                if (c is Transform) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.m_gameObject = copy;
                copy.m_components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in st.m_children)
                CloneTree(child.gameObject, map).transform.Attach(t);
            return copy;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            // Only public fields are copied; Unity's Instantiate also copies private fields marked
            // SerializeField.
            for (Type t = from.GetType(); t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if ((f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        private static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o)
                return map.TryGetValue(o, out Object c) ? c : o;
            if (v is Array a)
            {
                var arr = (Array)a.Clone();
                for (int i = 0; i < arr.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                return arr;
            }
            if (v is IList list)
            {
                var l = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in list) l.Add(CopyValue(e, map));
                return l;
            }
            if (v != null && v.GetType().IsClass && (v.GetType().Attributes & TypeAttributes.Serializable) != 0 && !(v is string))
            {
                object copy = Activator.CreateInstance(v.GetType(), true);
                CopyFields(v, copy, map);
                return copy;
            }
            return v;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { m_gameObject = this };
            m_components.Add(transform);
        }

        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy { get { return activeSelf && (!transform.m_parent || transform.m_parent.gameObject.activeInHierarchy); } }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<CapsuleCollider>();
            return go;
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            Wake();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            Wake();
            return c;
        }

        public T GetComponent<T>()
        {
            return m_components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeSelf) return;
            found.AddRange(m_components.OfType<T>());
            foreach (Transform c in transform.m_children)
                c.gameObject.Collect(found, includeInactive);
        }

        // Runs Awake on every component that has just become live.
        internal void Wake()
        {
            if (!activeInHierarchy) return;
            foreach (MonoBehaviour b in m_components.OfType<MonoBehaviour>().ToList())
                b.AwakeOnce();
            foreach (Transform c in transform.m_children.ToList())
                c.gameObject.Wake();
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
    }

    public class MonoBehaviour : Component
    {
        internal static readonly List<MonoBehaviour> s_live = new List<MonoBehaviour>();
        private bool m_awoken;
        private bool m_started;

        internal void AwakeOnce()
        {
            if (m_awoken || !this) return;
            m_awoken = true;
            s_live.Add(this);
            Call("Awake");
        }

        internal void Call(string method)
        {
            for (Type t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null)
                {
                    m.Invoke(this, null);
                    return;
                }
            }
        }

        /// <summary>One frame of the player loop: Start before a behaviour's first Update, then Update.</summary>
        public static void RunFrame(float deltaTime)
        {
            // This loop calls only Start and Update, and SetActive sends no OnEnable or OnDisable.
            // Unity also calls FixedUpdate and LateUpdate and sends those activation messages.
            Time.deltaTime = deltaTime;
            foreach (MonoBehaviour b in s_live.ToList())
            {
                if (!b) s_live.Remove(b);
                if (!b || !b.gameObject.activeInHierarchy) continue;
                if (!b.m_started)
                {
                    b.m_started = true;
                    b.Call("Start");
                }
                b.Call("Update");
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return m_parent ? Vector3.Scale(m_parent.lossyScale, localScale) : localScale; } }

        public Vector3 position
        {
            get { return m_parent ? m_parent.TransformPoint(localPosition) : localPosition; }
            set { localPosition = m_parent ? m_parent.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return m_parent ? m_parent.rotation * localRotation : localRotation; }
            set { localRotation = m_parent ? Quaternion.Inverse(m_parent.rotation) * value : value; }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return m_parent ? m_parent.TransformPoint(v) : v;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(localRotation) * ((m_parent ? m_parent.InverseTransformPoint(p) : p) - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            Attach(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p ? p.lossyScale : Vector3.one;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            gameObject.Wake();
        }

        internal void Attach(Transform p)
        {
            if (m_parent) m_parent.m_children.Remove(this);
            m_parent = p;
            if (p) p.m_children.Add(this);
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.m_children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public void Rotate(float x, float y, float z, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.Euler(x, y, z);
            else rotation = Quaternion.Euler(x, y, z) * rotation;
        }

        public IEnumerator GetEnumerator()
        {
            return m_children.GetEnumerator();
        }
    }
}
