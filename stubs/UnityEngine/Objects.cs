// Stand-in for the engine's scene: objects, game objects, components and the transform hierarchy,
// meshes, renderers, cameras, lights, audio and particles. Only the members that the game and its
// start call; state is kept so that the game can read it back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine{

	public class Object{

		private string ObjectName = "";
		internal bool Destroyed;

		public virtual string name { get { return ObjectName; } set { ObjectName = value; } }

		// As in the engine, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b){
			bool aGone = (object)a == null || a.Destroyed, bGone = (object)b == null || b.Destroyed;
			return aGone || bGone ? aGone && bGone : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b){ return !(a == b); }
		public override bool Equals(object other){ return other is Object ? this == (Object)other : other == null && Destroyed; }
		public override int GetHashCode(){ return base.GetHashCode(); }

		public static void Destroy(Object obj){
			GameObject gameObject = obj as GameObject;
			// The object is marked destroyed at once, so it compares equal to null straight away,
			// whereas the engine destroys it only at the end of the frame.
			if(gameObject != null) gameObject.DestroyTree();
			else if((object)obj != null) obj.Destroyed = true;
		}

		/// <summary>A deep copy of a game object with its components and children.</summary>
		public static Object Instantiate(Object original){
			// Only a game object can be copied here: any other object fails the cast, whereas the
			// engine also copies components and other assets.
			GameObject copy = ((GameObject)original).Copy();
			copy.name = original.name + "(Clone)";
			return copy;
		}

		public static Object[] FindObjectsOfType(Type type, bool includeInactive){
			List<Object> found = new List<Object>();
			// Only components are collected, so asking for GameObject or for assets such as Mesh
			// finds nothing here, unlike the engine.
			foreach(GameObject gameObject in GameObject.All.ToArray())
				if(includeInactive || gameObject.activeInHierarchy)
					foreach(Component component in gameObject.Components) if(type.IsInstanceOfType(component)) found.Add(component);
			return found.ToArray();
		}

		internal Object ShallowCopy(){ Object copy = (Object)MemberwiseClone(); copy.Destroyed = false; return copy; }

	}

	public class GameObject : Object{

		internal static List<GameObject> All = new List<GameObject>();
		internal List<Component> Components = new List<Component>();
		private bool ActiveSelf = true;

		public int layer;
		public Transform transform { get; private set; }

		public GameObject(string name){
			this.name = name;
			Attach(new Transform());
			All.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public bool activeInHierarchy { get { return ActiveSelf && !Destroyed && (transform.Parent == null || transform.Parent.gameObject.activeInHierarchy); } }
		public Renderer renderer { get { return (Renderer)GetComponent(typeof(Renderer)); } }

		public void SetActive(bool value){ ActiveSelf = value; }

		public Component AddComponent(Type type){ return Attach((Component)Activator.CreateInstance(type)); }

		public Component GetComponent(Type type){
			foreach(Component component in Components) if(type.IsInstanceOfType(component)) return component;
			return null;
		}

		/// <summary>The first active game object of that name.</summary>
		public static GameObject Find(string name){
			// The whole name must match: a path with '/' finds nothing here, while the engine
			// walks such a path through the hierarchy.
			foreach(GameObject gameObject in All) if(gameObject.name == name && gameObject.activeInHierarchy) return gameObject;
			return null;
		}

		private Component Attach(Component component){
			component.gameObject = this;
			if(component is Transform) transform = (Transform)component;
			Components.Add(component);
			MonoBehaviour behaviour = component as MonoBehaviour;
			if(behaviour != null) MonoBehaviour.All.Add(behaviour);
			return component;
		}

		internal void DestroyTree(){
			if(Destroyed) return;
			foreach(Transform child in transform.Children.ToArray()) child.gameObject.DestroyTree();
			if(transform.Parent != null) transform.Parent.Children.Remove(transform);
			foreach(Component component in Components) component.Destroyed = true;
			Destroyed = true;
			All.Remove(this);
		}

		internal GameObject Copy(){
			GameObject copy = new GameObject(name);
			copy.layer = layer;
			copy.ActiveSelf = ActiveSelf;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localRotation = transform.localRotation;
			copy.transform.localScale = transform.localScale;
			// Each component is a member-wise copy, so fields that point to other objects still
			// point at the originals. The engine instead points references within the copied
			// hierarchy at their copies.
			foreach(Component component in Components) if(!(component is Transform)) copy.Attach((Component)component.ShallowCopy());
			foreach(Transform child in transform.Children){
				GameObject childCopy = child.gameObject.Copy();
				childCopy.transform.Parent = copy.transform;
				copy.transform.Children.Add(childCopy.transform);
			}
			return copy;
		}

	}

	public class Component : Object{

		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public Renderer renderer { get { return gameObject.renderer; } }
		public Camera camera { get { return (Camera)GetComponent(typeof(Camera)); } }
		public Light light { get { return (Light)GetComponent(typeof(Light)); } }

		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public Component GetComponent(Type type){ return gameObject.GetComponent(type); }
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

	}

	public class Transform : Component, IEnumerable{

		internal Transform Parent;
		internal List<Transform> Children = new List<Transform>();

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Vector3 position{
			get { return Parent == null ? localPosition : Parent.TransformPoint(localPosition); }
			set { localPosition = Parent == null ? value : Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation{
			get { return Parent == null ? localRotation : Parent.rotation * localRotation; }
			set { localRotation = Parent == null ? value : Quaternion.Inverse(Parent.rotation) * value; }
		}

		public Vector3 eulerAngles { set { rotation = Quaternion.Euler(value); } }

		public int childCount { get { return Children.Count; } }

		private Vector3 lossyScale { get { return Parent == null ? localScale : Vector3.Scale(Parent.lossyScale, localScale); } }

		private Vector3 TransformPoint(Vector3 point){ return position + rotation * Vector3.Scale(lossyScale, point); }

		private Vector3 InverseTransformPoint(Vector3 point){
			Vector3 scale = lossyScale;
			return Vector3.Scale(new Vector3(1 / scale.x, 1 / scale.y, 1 / scale.z), Quaternion.Inverse(rotation) * (point - position));
		}

		/// <summary>Keeps the world position, rotation and scale, as the engine does.</summary>
		public void SetParent(Transform parent){
			Vector3 worldPosition = position, worldScale = lossyScale;
			Quaternion worldRotation = rotation;
			if(Parent != null) Parent.Children.Remove(this);
			Parent = parent;
			if(parent != null) parent.Children.Add(this);
			position = worldPosition;
			rotation = worldRotation;
			Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
			localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
		}

		public void Translate(Vector3 translation){ position += rotation * translation; }

		public void Translate(Vector3 translation, Space relativeTo){
			if(relativeTo == Space.World) position += translation;
			else Translate(translation);
		}

		public void Rotate(Vector3 eulers){ localRotation = localRotation * Quaternion.Euler(eulers); }

		public void LookAt(Vector3 worldPosition){ rotation = Quaternion.LookRotation(worldPosition - position); }

		/// <summary>The corners of a local box, carried into world space (not an engine member).</summary>
		internal Bounds ToWorld(Bounds local){
			Vector3[] corners = new Vector3[8];
			for(int i = 0; i < 8; i++) corners[i] = TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)));
			return Bounds.Around(corners);
		}

		public IEnumerator GetEnumerator(){ return Children.ToArray().GetEnumerator(); }

	}

	public class Mesh : Object{

		private Vector3[] Vertices = new Vector3[0];
		private Color[] Colors = new Color[0];

		private int[] Triangles = new int[0];

		public Vector3[] vertices { get { return (Vector3[])Vertices.Clone(); } set { Vertices = (Vector3[])value.Clone(); } }
		public Color[] colors { get { return (Color[])Colors.Clone(); } set { Colors = (Color[])value.Clone(); } }
		// As in the engine, setting the triangles also recalculates the bounds.
		public int[] triangles { set { Triangles = (int[])value.Clone(); RecalculateBounds(); } }
		/// <summary>
		/// The array is kept and handed back as it is, while the engine copies it both on set and
		/// on get.
		/// </summary>
		public Vector2[] uv { get; set; }
		public Vector3[] normals { get; private set; }
		public Bounds bounds { get; private set; }

		public void RecalculateBounds(){ bounds = Bounds.Around(Vertices); }

		/// <summary>Each vertex gets the normalised sum of the faces that use it.</summary>
		public void RecalculateNormals(){
			Vector3[] sums = new Vector3[Vertices.Length];
			for(int i = 0; i + 2 < Triangles.Length; i += 3){
				int a = Triangles[i], b = Triangles[i + 1], c = Triangles[i + 2];
				Vector3 face = Vector3.Cross(Vertices[b] - Vertices[a], Vertices[c] - Vertices[a]);
				sums[a] += face; sums[b] += face; sums[c] += face;
			}
			for(int i = 0; i < sums.Length; i++) sums[i] = sums[i].normalized;
			normals = sums;
		}

	}

	public class Material : Object{

		public Color color = Color.white;

	}

	public class MeshFilter : Component{

		public Mesh mesh;

	}

	public class Renderer : Component{

		public Material material;

		/// <summary>The mesh's box in world space.</summary>
		public Bounds bounds{
			get {
				MeshFilter filter = (MeshFilter)GetComponent(typeof(MeshFilter));
				return transform.ToWorld(filter == null || filter.mesh == null ? new Bounds() : filter.mesh.bounds);
			}
		}

	}

	public class MeshRenderer : Renderer{}

	public class Camera : Component{

		public float fieldOfView = 60;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000;

		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		/// <summary>The point at screen pixel (x, y), z units in front of the camera.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 position){
			float tanV = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float x = (position.x / pixelWidth * 2 - 1) * tanV * aspect * position.z;
			float y = (position.y / pixelHeight * 2 - 1) * tanV * position.z;
			return transform.position + transform.rotation * new Vector3(x, y, position.z);
		}

	}

	public class Light : Component{

		public float intensity = 1;

	}

	public class AudioSource : Component{

		public float pitch = 1;
		public float volume = 1;
		public bool isPlaying { get; private set; }

		/// <summary>
		/// No clip is played, so isPlaying stays true until Stop is called, whereas the engine
		/// clears it when a clip that does not loop ends.
		/// </summary>
		public void Play(){ isPlaying = true; }
		public void Stop(){ isPlaying = false; }

	}

	public static class AudioListener{

		public static float volume = 1;

	}

	public class ParticleSystem : Component{

		public bool isPlaying { get; private set; }
		public bool isPaused { get; private set; }

		public void Play(){ isPlaying = true; isPaused = false; }
		public void Pause(){ isPlaying = false; isPaused = true; }
		// No particles are simulated, so there are none to clear.
		public void Clear(){}

	}

	public class TextAsset : Object{

		public string text { get; internal set; }

	}

	public static class Resources{

		/// <summary>A text file from the Resources folder beside the program, or null.</summary>
		public static Object Load(string path){
			// Only .txt files are found, and each comes back as a TextAsset, while the engine
			// loads any kind of asset from its Resources folders.
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
			if(!File.Exists(file)) return null;
			TextAsset asset = new TextAsset();
			asset.name = Path.GetFileName(path);
			asset.text = File.ReadAllText(file);
			return asset;
		}

	}

}
