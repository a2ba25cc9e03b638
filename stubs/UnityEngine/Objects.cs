// Stand-in for the Unity engine's object model: Object (fake null, deferred Destroy, Instantiate
// with reference remapping), GameObject, Component, Behaviour, MonoBehaviour and Transform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's object model: Object gives fake-null comparison and a destroy queue,
	/// GameObject owns a Transform plus a component list, Instantiate clones a tree and points its
	/// references at the copies, and Transform composes local position, rotation and scale up the
	/// parent chain.
	/// </summary>
	public class Object
	{
		string _name;
		internal bool destroyed;

		public string name { get { return _name; } set { _name = value; } }

		public static bool operator ==(Object a, Object b)
		{
			bool an = (object)a == null || a.destroyed, bn = (object)b == null || b.destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }
		/// <summary>
		/// This returns the bare name, whereas Unity adds the type in parentheses.
		/// </summary>
		public override string ToString() { return name; }

		public static void Destroy(Object obj) { if ((object)obj != null) Engine.destroyQueue.Add(obj); }

		public static T FindObjectOfType<T>() where T : Object
		{
			T[] all = FindObjectsOfType<T>();
			return all.Length > 0 ? all[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var list = new List<T>();
			foreach (GameObject go in Engine.Live())
			{
				if (!go.activeInHierarchy) continue;
				if (go is T) list.Add(go as T);
				foreach (Component c in go.components)
					if (c is T && c != null) list.Add(c as T);
			}
			return list.ToArray();
		}

		public static Object Instantiate(Object original)
		{
			// Only a GameObject or a Component can be copied here, because any other Object, such
			// as a Material, fails this cast, while Unity clones it.
			GameObject src = original is Component ? ((Component)original).gameObject : (GameObject)original;
			var map = new Dictionary<Object, Object>();
			GameObject copy = Clone(src, map);
			foreach (var pair in map)
				if (pair.Key is Component && !(pair.Key is Transform)) Remap((Component)pair.Key, (Component)pair.Value, map);
			copy.transform.parent = null;
			copy.transform.localPosition = src.transform.position;
			copy.transform.localRotation = src.transform.rotation;
			foreach (var pair in map)
				if (pair.Value is Component && ((Component)pair.Value).gameObject.activeInHierarchy) Engine.Awaken((Component)pair.Value);
			return map[original];
		}

		static GameObject Clone(GameObject src, Dictionary<Object, Object> map)
		{
			// Each copy keeps the source name, whereas Unity appends "(Clone)" to the root copy.
			var go = new GameObject(src.name);
			go.tag = src.tag;
			go.layer = src.layer;
			go.activeSelf = src.activeSelf;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (Component c in src.components)
			{
				if (c is Transform) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType());
				nc.Attach(go);
				go.components.Add(nc);
				map[c] = nc;
			}
			foreach (Transform child in src.transform)
				Clone(child.gameObject, map).transform.SetParentRaw(go.transform);
			return go;
		}

		static object MapValue(object v, Dictionary<Object, Object> map)
		{
			Object o = v as Object;
			if ((object)o != null) return map.TryGetValue(o, out Object m) ? m : o;
			if (v is Array arr && typeof(Object).IsAssignableFrom(arr.GetType().GetElementType()))
			{
				var na = (Array)arr.Clone();
				for (int i = 0; i < na.Length; i++) na.SetValue(MapValue(na.GetValue(i), map), i);
				return na;
			}
			if (v is IList list && v.GetType().IsGenericType)
			{
				var nl = (IList)Activator.CreateInstance(v.GetType());
				foreach (object item in list) nl.Add(MapValue(item, map));
				return nl;
			}
			return v;
		}

		// Copies the fields that the component's own classes declare, pointing references into the
		// copied tree at the copies.
		static void Remap(Component src, Component dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsNotSerialized) f.SetValue(dst, MapValue(f.GetValue(src), map));
			if (src is Behaviour) ((Behaviour)dst).enabled = ((Behaviour)src).enabled;
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool inScene = true;
		/// <summary>
		/// Any string is accepted as a tag here, unlike Unity, which throws for a tag that is not
		/// defined.
		/// </summary>
		public string tag = "Untagged";
		public int layer;
		public bool activeSelf { get; internal set; } = true;
		public Transform transform { get; private set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			transform.Attach(this);
			components.Add(transform);
			Engine.objects.Add(this);
		}

		public bool activeInHierarchy
		{
			get { return !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value) { activeSelf = value; }

		public T AddComponent<T>() where T : Component, new()
		{
			var c = new T();
			c.Attach(this);
			components.Add(c);
			c.OnAdded();
			if (activeInHierarchy) Engine.Awaken(c);
			return c;
		}

		public T GetComponent<T>() where T : class
		{
			foreach (Component c in components) if (c is T && !c.destroyed) return c as T;
			return null;
		}

		public T[] GetComponents<T>() where T : class
		{
			var list = new List<T>();
			foreach (Component c in components) if (c is T && !c.destroyed) list.Add(c as T);
			return list.ToArray();
		}

		public T[] GetComponentsInChildren<T>() where T : class
		{
			var list = new List<T>();
			Collect(transform, list);
			return list.ToArray();
		}

		static void Collect<T>(Transform t, List<T> list) where T : class
		{
			if (!t.gameObject.activeInHierarchy || t.destroyed) return;
			foreach (Component c in t.gameObject.components) if (c is T && !c.destroyed) list.Add(c as T);
			foreach (Transform child in t) Collect(child, list);
		}
	}

	public class Component : Object
	{
		GameObject go;
		internal void Attach(GameObject owner) { go = owner; name = owner.name; }
		internal virtual void OnAdded() { }
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public Renderer renderer { get { return go.GetComponent<Renderer>(); } }
		public Camera camera { get { return go.GetComponent<Camera>(); } }
		public Rigidbody2D rigidbody2D { get { return go.GetComponent<Rigidbody2D>(); } }
		public T GetComponent<T>() where T : class { return go.GetComponent<T>(); }
		public T[] GetComponents<T>() where T : class { return go.GetComponents<T>(); }
		public T[] GetComponentsInChildren<T>() where T : class { return go.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine(routine);
			coroutines.Add(co);
			co.Step();
			return co;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			// A method name that is not found throws a NullReferenceException here, whereas Unity
			// logs an error.
			return StartCoroutine((IEnumerator)m.Invoke(this, null));
		}
	}

	public class Transform : Component, IEnumerable
	{
		Transform _parent;
		readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int i) { return children[i]; }

		internal void SetParentRaw(Transform p)
		{
			if (_parent != null) _parent.children.Remove(this);
			_parent = p;
			if (p != null) p.children.Add(this);
		}

		public Transform parent
		{
			get { return _parent; }
			set
			{
				if (value == _parent) return;
				for (Transform t = value; t != null; t = t._parent) if (t == this) return;
				Vector3 pos = position, scale = lossyScale;
				Quaternion rot = rotation;
				SetParentRaw(value);
				position = pos;
				rotation = rot;
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
			}
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			for (Transform t = this; t != null; t = t._parent) p = t.localPosition + t.localRotation * Vector3.Scale(t.localScale, p);
			return p;
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (_parent != null) p = _parent.InverseTransformPoint(p);
			p = Quaternion.Inverse(localRotation) * (p - localPosition);
			return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
		}

		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); } }
	}

	public class ContextMenu : Attribute
	{
		public ContextMenu(string name) { }
	}
}
