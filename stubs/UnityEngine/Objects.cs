// Stand-in for the game engine's object model (UnityEngine): objects, the hierarchy, components and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class Object
    {
        private string _name = "";
        [NonSerialized] internal bool destroyed;

        public virtual string name { get { return _name; } set { _name = value; } }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            if (other == null) return destroyed;
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var go = original as GameObject ?? ((Component)(object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var clone = Clone(go, map);
            clone.name = go.name + "(Clone)";
            clone.transform.SetParent(parent);
            clone.Wake();
            return (T)map[original];
        }

        static GameObject Clone(GameObject original, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(original.name);
            map[original] = clone;
            clone.activeSelf = original.activeSelf;
            foreach (var c in original.components)
            {
                var copy = c is Transform ? clone.transform : (Component)Activator.CreateInstance(c.GetType());
                if (!(c is Transform))
                {
                    copy.gameObject = clone;
                    clone.components.Add(copy);
                }
                map[c] = copy;
            }
            if (original.transform is RectTransform && !(clone.transform is RectTransform))
            {
                clone.AddComponent<RectTransform>();
                map[original.transform] = clone.transform;
            }
            foreach (var child in original.transform.children)
            {
                Clone(child.gameObject, map).transform.SetParent(clone.transform);
            }
            for (var i = 0; i < original.components.Count; i++)
            {
                CopyFields(original.components[i], (Component)map[original.components[i]], map);
            }
            return clone;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != typeof(Component) && type != typeof(Transform); type = type.BaseType)
            {
                var engine = type.Assembly == typeof(Object).Assembly;
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || !(engine || f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    object value;
                    if (TryCopy(f.FieldType, f.GetValue(from), map, out value)) f.SetValue(to, value);
                }
            }
            if (from is Transform)
            {
                var t = (Transform)from;
                to.transform.localPosition = t.localPosition;
                to.transform.localScale = t.localScale;
                to.transform.localEulerAngles = t.localEulerAngles;
            }
        }

        internal static bool TryCopy(Type type, object value, Dictionary<Object, Object> map, out object copy)
        {
            copy = value;
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || (type.IsValueType && !type.IsGenericType)) return true;
            if (type == typeof(Material)) { copy = value == null ? null : new Material((Material)value); return true; }
            if (typeof(Object).IsAssignableFrom(type))
            {
                Object mapped;
                if (value != null && map.TryGetValue((Object)value, out mapped)) copy = mapped;
                return true;
            }
            var element = type.IsArray ? type.GetElementType()
                : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (element == null || value == null) return false;
            var items = new List<object>();
            foreach (var item in (IEnumerable)value)
            {
                object c;
                if (!TryCopy(element, item, map, out c)) return false;
                items.Add(c);
            }
            var list = type.IsArray ? (IList)Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
            for (var i = 0; i < items.Count; i++)
            {
                if (type.IsArray) list[i] = items[i]; else list.Add(items[i]);
            }
            copy = list;
            return true;
        }

        public static void Destroy(Object obj)
        {
            if (obj != null) Engine.destroyQueue.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            var go = obj as GameObject;
            if (go != null)
            {
                go.DestroyNow();
                return;
            }
            var c = obj as Component;
            if (c != null && !c.destroyed)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                var mb = c as MonoBehaviour;
                if (mb != null && mb.awoken) mb.Call("OnDestroy");
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private Transform _transform;
        private bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            _transform = new Transform();
            _transform.gameObject = this;
            components.Add(_transform);
            Engine.roots.Add(this);
        }

        public Transform transform { get { return _transform; } }
        public bool activeSelf { get { return _activeSelf; } internal set { _activeSelf = value; } }

        public bool activeInHierarchy
        {
            get { return _activeSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            if (value) Wake();
        }

        internal void Wake()
        {
            if (!activeInHierarchy) return;
            foreach (var mb in components.OfType<MonoBehaviour>().ToList())
            {
                if (!mb.awoken && !mb.destroyed && activeInHierarchy)
                {
                    mb.awoken = true;
                    mb.Call("Awake");
                }
            }
            foreach (var child in _transform.children.ToList())
            {
                if (activeInHierarchy) child.gameObject.Wake();
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            if (c is Transform)
            {
                var t = (Transform)c;
                t.CopyFrom(_transform);
                components[components.IndexOf(_transform)] = t;
                _transform = t;
                return c;
            }
            components.Add(c);
            var mb = c as MonoBehaviour;
            if (mb != null && activeInHierarchy)
            {
                mb.awoken = true;
                mb.Call("Awake");
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
            {
                if (c is T) return (T)(object)c;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c));
        }

        public T GetComponentInChildren<T>()
        {
            var all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, list, includeInactive);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> list, bool includeInactive)
        {
            foreach (var c in go.components)
            {
                if (c is T) list.Add((T)(object)c);
            }
            foreach (var child in go._transform.children)
            {
                if (includeInactive || child.gameObject.activeSelf) Collect(child.gameObject, list, includeInactive);
            }
        }

        public static GameObject Find(string name)
        {
            return Engine.All().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            foreach (var child in _transform.children.ToList()) child.gameObject.DestroyNow();
            foreach (var mb in components.OfType<MonoBehaviour>().ToList())
            {
                if (mb.awoken) mb.Call("OnDestroy");
            }
            destroyed = true;
            foreach (var c in components) c.destroyed = true;
            _transform.SetParent(null);
            Engine.roots.Remove(this);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;

        public GameObject gameObject { get { return _gameObject; } internal set { _gameObject = value; } }
        public Transform transform { get { return _gameObject.transform; } }
        public override string name { get { return _gameObject.name; } set { _gameObject.name = value; } }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Transform : Component
    {
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [NonSerialized] private Transform _parent;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles;

        public Transform parent { get { return _parent; } set { SetParent(value); } }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }

        public void SetParent(Transform newParent)
        {
            if (_parent != null) _parent.children.Remove(this);
            else Engine.roots.Remove(gameObject);
            _parent = newParent;
            if (_parent != null) _parent.children.Add(this);
            else if (!gameObject.destroyed) Engine.roots.Add(gameObject);
        }

        public void Translate(Vector3 translation)
        {
            localPosition += translation;
        }

        internal void CopyFrom(Transform t)
        {
            localPosition = t.localPosition;
            localScale = t.localScale;
            localEulerAngles = t.localEulerAngles;
            _parent = t._parent;
            if (_parent != null) _parent.children[_parent.children.IndexOf(t)] = this;
            children.AddRange(t.children);
            foreach (var c in children) c._parent = this;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 sizeDelta;
        public Vector2 offsetMax;

        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal) sizeDelta.x = size; else sizeDelta.y = size;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Func<bool> wait;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string message)
        {
            MethodInfo m;
            if (!methods.TryGetValue((type, message), out m))
            {
                for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == message && x.GetParameters().Length <= 1);
                }
                methods[(type, message)] = m;
            }
            return m;
        }

        internal bool Call(string message, object argument = null)
        {
            var m = Find(GetType(), message);
            if (m == null) return false;
            var result = m.Invoke(this, m.GetParameters().Length == 1 ? new[] { argument } : null);
            if (result is IEnumerator) StartCoroutine((IEnumerator)result);
            return true;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            Engine.coroutines.Add(c);
            Engine.Step(c);
            return c;
        }
    }
}
