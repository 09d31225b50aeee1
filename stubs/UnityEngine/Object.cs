// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject, Transform and RectTransform. Life cycle and messages run through StandIn.Loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    [Serializable]
    public class Object
    {
        internal static int nextId = 1;
        internal readonly int id = nextId++;
        internal bool destroyed;
        string objectName = "";

        public string name
        {
            get => this is Component c ? (c.gameObject != null ? c.gameObject.name : "") : objectName;
            set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
        }
        public int GetInstanceID() => id;
        internal virtual bool Alive => !destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || !a.Alive, bn = b is null || !b.Alive;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => o is Object other ? this == other : o == null && !Alive;
        public override int GetHashCode() => id;
        public override string ToString() => $"{name} ({GetType().Name})";

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj is null || !obj.Alive) return;
            Loop.ScheduleDestroy(obj, t);
        }
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            // Any object in a hierarchy marks its whole root as kept across loads. Unity applies
            // DontDestroyOnLoad only to root GameObjects and logs a warning when given a child.
            if (go != null) go.transform.root.gameObject.keptAcrossLoads = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Loop.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Loop.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Loop.Clone(original, null, true, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => Loop.FindObjects(type, false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Loop.FindObjects(typeof(T), false).Cast<T>().ToArray();
    }

    [Serializable]
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type t)
        {
            var so = (ScriptableObject)Activator.CreateInstance(t, true);
            Serializer.ApplyDefaults(so);
            // Instances get their type name as their name here. Unity's CreateInstance leaves the
            // name empty.
            so.name = t.Name;
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool keptAcrossLoads;
        internal bool isAsset;
        internal string sceneName;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Array.Empty<Type>()) { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            isAsset = Loop.BuildingAsset;
            sceneName = SceneManager.GetActiveScene().name;
            Loop.Register(this);
            var tr = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(tr);
            foreach (var t in types) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform t) transform = t;
            components.Add(c);
            Loop.Register(c);
        }

        public GameObject gameObject => this;
        public Transform transform { get; private set; }
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => Alive && activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            bool now = activeInHierarchy;
            if (was != now) Loop.ActiveChanged(this, now);
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            // Only m_Type0 of each RequireComponent is honoured. Unity also adds the second and
            // third types a RequireComponent can name.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform rt0) return rt0;
                var rt = new RectTransform();
                rt.CopyFrom(transform);
                components.Remove(transform);
                transform.destroyed = true;
                Attach(rt);
                components.Remove(rt);
                components.Insert(0, rt);
                foreach (var child in rt.children) child.parentT = rt;
                return rt;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Serializer.ApplyDefaults(c);
            Attach(c);
            Loop.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => c.Alive && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => c.Alive && c is T).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Descend(includeInactive).SelectMany(g => g.components).Where(c => c.Alive && c is T).Cast<T>().ToArray();
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy || t == transform)
                {
                    var c = t.gameObject.GetComponent<T>();
                    if (c != null) return c;
                }
            return default;
        }

        internal IEnumerable<GameObject> Descend(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !isAsset) yield break;
            if (!includeInactive && isAsset && !activeSelfFlag) yield break;
            yield return this;
            foreach (var child in transform.children.ToList())
                foreach (var g in child.gameObject.Descend(includeInactive)) yield return g;
        }
        public void SendMessage(string method, object value) => SendMessage(method, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string method, object value, SendMessageOptions options)
        {
            bool any = false;
            // Receivers are called whether or not this object is active in the hierarchy. Unity
            // does not deliver SendMessage to inactive objects.
            foreach (var c in components.ToList())
                if (c is MonoBehaviour mb && mb.Alive) any |= Messages.SendWithArg(mb, method, value);
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {method} has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.TrimStart('/').Split('/');
                foreach (var root in Loop.Roots().Where(g => g.name == parts[0] && g.activeInHierarchy))
                {
                    var t = root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (parts.Length == 1) return root;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Loop.LiveObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        /// <summary>
        /// Tags are plain string matches here, so a tag that is not defined simply matches nothing.
        /// Unity throws an exception for a tag that is not defined, and CompareTag reports it as an
        /// error.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Loop.LiveObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        internal override bool Alive => !destroyed && gameObject is not null && !gameObject.destroyed;

        public bool CompareTag(string t) => gameObject.CompareTag(t);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        internal bool awoken, started, onEnableCalled;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (gameObject != null && gameObject.activeInHierarchy && !gameObject.isAsset) Loop.EnabledChanged(this, value);
            }
        }
        public bool isActiveAndEnabled => enabledFlag && gameObject != null && gameObject.activeInHierarchy && Alive;
    }

    public class MonoBehaviour : Behaviour
    {

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) Coroutines.Stop(routine); }
        public void StopAllCoroutines() => Coroutines.StopAll(this);

        public void Invoke(string methodName, float time) => Invokes.Add(this, methodName, time);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        internal Quaternion localRot = Quaternion.identity;
        internal Vector3 localScl = Vector3.one;

        internal void CopyFrom(Transform o)
        {
            localPos = o.localPos; localRot = o.localRot; localScl = o.localScl;
            parentT = o.parentT;
            children.AddRange(o.children);
            if (parentT != null) { int i = parentT.children.IndexOf(o); if (i >= 0) parentT.children[i] = this; }
        }

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this) return;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (p == null && !gameObject.isAsset) gameObject.sceneName = SceneManager.GetActiveScene().name;
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            bool nowActive = gameObject.activeInHierarchy;
            if (wasActive != nowActive) Loop.ActiveChanged(gameObject, nowActive);
        }
        static float Div(float a, float b) => b == 0 ? a : a / b;

        public void SetAsFirstSibling() { if (parentT != null) { parentT.children.Remove(this); parentT.children.Insert(0, this); } else Loop.MoveRootFirst(gameObject); }

        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                cur = cur.children.FirstOrDefault(c => c.gameObject.name == part);
                if (cur == null) return null;
            }
            return cur;
        }

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value.normalized; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentT == null ? localPos : parentT.TransformPoint(localPos);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT == null ? localRot : parentT.rotation * localRot;
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 lossyScale => parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        /// <summary>
        /// World points are built from position, rotation and the lossyScale product. Unity uses
        /// the full local-to-world matrix, so results differ under non-uniformly scaled, rotated
        /// parents, where Unity's matrix can shear.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public void Translate(Vector3 t, Space space) => position += space == Space.Self ? TransformDirection(t) : t;
        public void Rotate(Vector3 euler) => Rotate(euler, Space.Self);
        public void Rotate(Vector3 euler, Space space)
        {
            var q = Quaternion.Euler(euler);
            if (space == Space.Self) localRotation = localRot * q;
            else rotation = q * rotation;
        }
        public void Rotate(Vector3 axis, float angle, Space space = Space.Self)
        {
            var q = Quaternion.AngleAxis(angle, space == Space.Self ? TransformDirection(axis) : axis);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Vector3 p) => LookAt(p, Vector3.up);
        public void LookAt(Vector3 p, Vector3 worldUp) { if (p != position) rotation = Quaternion.LookRotation(p - position, worldUp); }
    }

    public enum Space { World, Self }

    public class RectTransform : Transform
    {
        /// <summary>
        /// This maps straight onto localPosition and ignores anchors and pivot. In Unity,
        /// anchoredPosition is measured from the anchor reference point, so the two differ unless
        /// the anchors sit at the parent's pivot.
        /// </summary>
        public Vector2 anchoredPosition { get => localPos; set => localPosition = new Vector3(value.x, value.y, localPos.z); }
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// The size comes from sizeDelta alone. Unity adds the parent rect's size times (anchorMax
        /// − anchorMin), so stretched anchors give a different rect in Unity.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}
