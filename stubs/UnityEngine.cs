// A plain stand-in for the Unity engine, which runs only inside its own editor and player. It holds
// the members that the game's scripts, the example and the tests call, written from those callers:
// a scene of objects and components, a frame loop (Engine.Step) that calls Start and Update, and
// boxes for raycasts. It draws nothing and plays no sound: an AudioSource records what it would play.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public virtual string name { get; set; }
		internal bool destroyed;

		// As in the engine, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b) {
			return Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		static bool Alive(Object o) { return o is not null && !o.destroyed; }

		/// <summary>Copies a GameObject with its components (their field values) and children into the scene.</summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			GameObject copy = Copy((GameObject)original);
			copy.name = original.name + "(Clone)";
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}
		static GameObject Copy(GameObject original) {
			GameObject copy = new GameObject(original.name) { layer = original.layer };
			copy.transform.position = original.transform.position;
			copy.transform.rotation = original.transform.rotation;
			copy.transform.localScale = original.transform.localScale;
			foreach (Component c in original.components) {
				if (c is Transform) continue;
				Component clone = (Component)c.MemberwiseClone();
				clone.gameObject = copy;
				copy.Add(clone);
			}
			foreach (Transform child in original.transform) Copy(child.gameObject).transform.parent = copy.transform;
			return copy;
		}

		/// <summary>Removes a GameObject (with its children) or a Component at the end of the frame.</summary>
		public static void Destroy(Object obj) {
			if (obj != null) Engine.doomed.Add(obj);
		}
		internal virtual void Remove() { destroyed = true; }
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		public Transform transform;
		public int layer;
		public GameObject gameObject { get { return this; } }

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}
		public T GetComponent<T>() where T : Component {
			return (T)components.Find(c => c is T);
		}
		public T AddComponent<T>() where T : Component, new() {
			T c = new T();
			c.gameObject = this;
			Add(c);
			return c;
		}
		internal void Add(Component c) {
			components.Add(c);
			if (c is MonoBehaviour b) {
				b.started = false;
				Engine.behaviours.Add(b);
			}
		}
		public static GameObject Find(string name) {
			return Engine.objects.Find(o => o.name == name);
		}
		public static GameObject CreatePrimitive(PrimitiveType type) {
			GameObject cube = new GameObject(type.ToString());
			cube.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
			cube.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
			cube.AddComponent<BoxCollider>();
			return cube;
		}
		internal override void Remove() {
			foreach (Transform child in transform) child.gameObject.Remove();
			transform.parent = null;
			foreach (Component c in components.ToArray()) c.Remove();
			Engine.objects.Remove(this);
			base.Remove();
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		public override string name {
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		internal override void Remove() {
			gameObject.components.Remove(this);
			base.Remove();
		}
	}

	public class MonoBehaviour : Component {
		internal bool started;
		/// <summary>Runs the routine up to its first yield now, and on from each yield a frame later.</summary>
		public void StartCoroutine(IEnumerator routine) {
			if (routine.MoveNext()) Engine.routines.Add(routine);
		}
		internal void Call(string method) {
			MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			m?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
		}
	}

	/// <summary>The engine's part: the scene and its frame loop.</summary>
	public static class Engine {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Object> doomed = new List<Object>();
		internal static List<IEnumerator> routines = new List<IEnumerator>();

		/// <summary>One frame: Start on each new behaviour, Update on each, the routines, then the frame's Destroy calls.</summary>
		public static void Step(float deltaTime) {
			Time.deltaTime = deltaTime;
			List<MonoBehaviour> now = new List<MonoBehaviour>(behaviours);
			foreach (MonoBehaviour b in now) {
				if (!b.started) {
					b.started = true;
					b.Call("Start");
				}
			}
			foreach (MonoBehaviour b in now) b.Call("Update");
			routines.RemoveAll(r => !r.MoveNext());
			foreach (Object o in doomed) {
				if (!o.destroyed) o.Remove();
			}
			doomed.Clear();
			behaviours.RemoveAll(b => b.destroyed);
		}
		/// <summary>Empties the scene.</summary>
		public static void Clear() {
			foreach (GameObject o in objects.ToArray()) {
				if (!o.destroyed) o.Remove();
			}
			behaviours.Clear();
			doomed.Clear();
			routines.Clear();
		}
	}

	public class Transform : Component, IEnumerable {
		public Vector3 position;
		public Quaternion rotation;
		public Vector3 localScale = new Vector3(1, 1, 1);
		Transform parentTransform;
		List<Transform> children = new List<Transform>();

		public Vector3 localEulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation.eulerAngles = value; }
		}
		/// <summary>Setting it keeps the world position; a parent's later moves are not passed on.</summary>
		public Transform parent {
			get { return parentTransform; }
			set {
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
			}
		}
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		/// <summary>Adds the angles, which is exact for the turns about one axis that the scripts make.</summary>
		public void Rotate(float xAngle, float yAngle, float zAngle) {
			Vector3 e = rotation.eulerAngles;
			rotation.eulerAngles = new Vector3((e.x + xAngle) % 360f, (e.y + yAngle) % 360f, (e.z + zAngle) % 360f);
		}
		/// <summary>Turns v by the rotation: about z, then x, then y, as the engine applies Euler angles.</summary>
		public Vector3 TransformDirection(Vector3 v) {
			Vector3 e = rotation.eulerAngles;
			Turn(ref v.x, ref v.y, e.z);
			Turn(ref v.y, ref v.z, e.x);
			Turn(ref v.z, ref v.x, e.y);
			return v;
		}
		static void Turn(ref float a, ref float b, float degrees) {
			double r = degrees * Math.PI / 180;
			float c = (float)Math.Cos(r), s = (float)Math.Sin(r), t = a * c - b * s;
			b = a * s + b * c;
			a = t;
		}
	}

	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public override string ToString() { return $"({x:0.####}, {y:0.####})"; }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
		public static Vector3 right { get { return new Vector3(1, 0, 0); } }
		public float this[int i] { get { return i == 0 ? x : i == 1 ? y : z; } }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static float Distance(Vector3 a, Vector3 b) {
			Vector3 d = a - b;
			return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
		}
		public override string ToString() { return $"({x:0.###}, {y:0.###}, {z:0.###})"; }
	}

	/// <summary>A rotation, held as its Euler angles in degrees.</summary>
	public struct Quaternion {
		public Vector3 eulerAngles;
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public static class Mathf {
		public static float Abs(float f) { return Math.Abs(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
	}

	public static class Time {
		public static float deltaTime;
	}

	public enum CursorLockMode { None, Locked }

	public static class Cursor {
		public static CursorLockMode lockState;
		public static bool visible = true;
	}

	public enum PrimitiveType { Cube }

	public class HideInInspector : Attribute { }

	public class Texture : Object {
		public int width, height;
	}

	public class Texture2D : Texture {
		Color[] pixels;
		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}
		/// <summary>Coordinates outside the texture are clamped to its edge.</summary>
		public Color GetPixel(int x, int y) {
			return pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
		}
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
			Color[] block = new Color[blockWidth * blockHeight];
			for (int i = 0; i < block.Length; i++) block[i] = GetPixel(x + i % blockWidth, y + i / blockWidth);
			return block;
		}
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) {
			for (int i = 0; i < colors.Length; i++) pixels[(y + i / blockWidth) * width + x + i % blockWidth] = colors[i];
		}
	}

	public class Mesh : Object {
		public Vector3[] vertices;
		public Vector2[] uv;
		public int[] triangles;
		// Bounds and normals serve a renderer, which this stand-in has not.
		public void RecalculateBounds() { }
		public void RecalculateNormals() { }
	}

	public class MeshFilter : Component {
		public Mesh sharedMesh;
		public Mesh mesh {
			get { return sharedMesh; }
			set { sharedMesh = value; }
		}
	}

	public class MeshRenderer : Component {
		public Material material;
		public bool receiveShadows = true;
	}

	public class Shader : Object {
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object {
		public Shader shader;
		Dictionary<string, object> properties = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; }

		public void SetTexture(string name, Texture value) { properties[name] = value; }
		public void SetTextureOffset(string name, Vector2 value) { properties[name + " offset"] = value; }
		public void SetTextureScale(string name, Vector2 value) { properties[name + " scale"] = value; }
		public void SetFloat(string name, float value) { properties[name] = value; }
		public Texture GetTexture(string name) { return (Texture)Get(name); }
		public Vector2 GetTextureOffset(string name) { return (Vector2)Get(name + " offset"); }
		object Get(string key) { return properties.GetValueOrDefault(key); }
	}

	public class BoxCollider : Component { }

	public class AudioClip : Object { }

	public class AudioSource : Component {
		/// <summary>The clips played, in order: the speaker's stand-in.</summary>
		public List<AudioClip> played = new List<AudioClip>();
		public void PlayOneShot(AudioClip clip) { played.Add(clip); }
	}

	public static class Physics {
		/// <summary>
		/// True when the ray meets, within maxDistance, the box of a BoxCollider (its position plus or
		/// minus half its localScale) on any layer but 2, Ignore Raycast. A ray that starts inside a box
		/// does not hit it.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) {
			float length = Vector3.Distance(direction, Vector3.zero);
			foreach (GameObject o in Engine.objects) {
				if (o.layer == 2 || o.GetComponent<BoxCollider>() is null) continue;
				float near = 0, far = maxDistance;
				bool inside = true;
				for (int i = 0; i < 3; i++) {
					float p = origin[i], d = direction[i] / length;
					float lo = o.transform.position[i] - o.transform.localScale[i] / 2, hi = lo + o.transform.localScale[i];
					inside &= p >= lo && p <= hi;
					if (d == 0) {
						if (p < lo || p > hi) far = -1;
						continue;
					}
					near = Math.Max(near, Math.Min((lo - p) / d, (hi - p) / d));
					far = Math.Min(far, Math.Max((lo - p) / d, (hi - p) / d));
				}
				if (!inside && near <= far) return true;
			}
			return false;
		}
	}
}
