// Stand-in for Unity's UnityEngine (5.x), part: Camera (its projection maths), and the state holders
// of rendering, audio, particles and immediate-mode GUI. Nothing is drawn or played: each keeps what
// is set on it and no more.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Depth = 3
	}

	/// <summary>A camera on a 1280 x 720 screen; orthographic or perspective, looking along its transform's forward.</summary>
	public class Camera : Behaviour
	{
		[SerializeField] private bool m_Orthographic;
		[SerializeField] private float m_OrthographicSize = 5f;
		[SerializeField] private float m_FieldOfView = 60f;
		[SerializeField] private float m_NearClipPlane = 0.3f;
		[SerializeField] private float m_Depth;
		[SerializeField] private int m_CullingMask = -1;
		[SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
		[SerializeField] private Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

		public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
		public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
		public float depth { get { return m_Depth; } set { m_Depth = value; } }
		public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
		public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }
		public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }

		private static bool IsLive(Camera camera)
		{
			return !camera.m_IsDestroyed && camera.enabled && camera.m_GameObject.activeInHierarchy;
		}

		/// <summary>The first enabled camera (on an active object) tagged "MainCamera"; null if none.</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera camera in Engine.s_Cameras)
				{
					if (IsLive(camera) && camera.m_GameObject.CompareTag("MainCamera"))
						return camera;
				}
				return null;
			}
		}

		/// <summary>The enabled cameras on active objects, in creation order.</summary>
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> cameras = new List<Camera>();
				foreach (Camera camera in Engine.s_Cameras)
				{
					if (IsLive(camera))
						cameras.Add(camera);
				}
				return cameras.ToArray();
			}
		}

		/// <summary>A point in the camera's own frame (its transform's position and rotation; scale doesn't count, as in Unity).</summary>
		private Vector3 ToCameraSpace(Vector3 world)
		{
			Transform t = transform;
			return Quaternion.Inverse(t.rotation) * (world - t.position);
		}

		private Vector3 FromCameraSpace(Vector3 local)
		{
			Transform t = transform;
			return t.position + t.rotation * local;
		}

		private float HalfHeightAt(float distance)
		{
			return m_Orthographic ? m_OrthographicSize : (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
		}

		/// <summary>x, y in 0..1 across the view; z the distance in front of the camera.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = ToCameraSpace(position);
			float halfHeight = HalfHeightAt(local.z);
			if (halfHeight == 0f)
				return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(local.x / (halfHeight * aspect) * 0.5f + 0.5f, local.y / halfHeight * 0.5f + 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfHeight = HalfHeightAt(position.z);
			return FromCameraSpace(new Vector3((position.x - 0.5f) * 2f * halfHeight * aspect, (position.y - 0.5f) * 2f * halfHeight, position.z));
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
		}

		/// <summary>From the near plane through the screen point (along forward for an orthographic camera).</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
			Vector3 direction = m_Orthographic ? transform.forward : origin - transform.position;
			return new Ray(origin, direction);
		}
	}

	public class Renderer : Component
	{
		[SerializeField] private bool m_Enabled = true;
		[SerializeField] private Material m_SharedMaterial;
		[SerializeField] private int m_SortingOrder;
		[SerializeField] private string m_SortingLayerName = "Default";
		private Material m_Material;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
		public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }

		/// <summary>Visible to a camera in Unity; here: enabled on an active object.</summary>
		public bool isVisible { get { return m_Enabled && m_GameObject.activeInHierarchy; } }

		/// <summary>There is no mesh: a box of the object's scale around its position.</summary>
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }

		/// <summary>This renderer's own copy of the shared material, made on first use (as Unity does).</summary>
		public Material material
		{
			get
			{
				if (m_Material == null)
				{
					m_Material = m_SharedMaterial != null ? new Material(m_SharedMaterial) : new Material((Shader)null);
					m_SharedMaterial = m_Material;
				}
				return m_Material;
			}
			set
			{
				m_Material = value;
				m_SharedMaterial = value;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private Color m_Color = Color.white;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
	}

	public class Shader : Object
	{
		private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		/// <summary>The shader of that name (one object per name).</summary>
		public static Shader Find(string name)
		{
			Shader shader;
			if (!s_Shaders.TryGetValue(name, out shader) || shader.m_IsDestroyed)
			{
				shader = new Shader();
				shader.m_Name = name;
				s_Shaders[name] = shader;
			}
			return shader;
		}
	}

	/// <summary>Keeps the properties set on it by name.</summary>
	public class Material : Object
	{
		[SerializeField] private Shader m_Shader;
		private readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();

		public Material(Shader shader)
		{
			m_Shader = shader;
			m_Name = shader != null ? shader.name : "";
		}

		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			m_Name = source.m_Name;
			foreach (KeyValuePair<string, object> property in source.m_Properties)
				m_Properties[property.Key] = property.Value;
		}

		private Material()
		{
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return Get("_MainTex_Scale", Vector2.one); } set { m_Properties["_MainTex_Scale"] = value; } }

		private T Get<T>(string name, T fallback)
		{
			object value;
			return m_Properties.TryGetValue(name, out value) && value is T ? (T)value : fallback;
		}

		public void SetColor(string propertyName, Color color) { m_Properties[propertyName] = color; }
		public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
		public void SetFloat(string propertyName, float value) { m_Properties[propertyName] = value; }
		public void SetVector(string propertyName, Vector4 vector) { m_Properties[propertyName] = vector; }
		public void SetTexture(string propertyName, Texture texture) { m_Properties[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
	}

	public class Texture : Object
	{
		[SerializeField] internal int m_Width;
		[SerializeField] internal int m_Height;

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
	}

	public class Texture2D : Texture
	{
		private static Texture2D s_White;

		public Texture2D(int width, int height)
		{
			m_Width = width;
			m_Height = height;
		}

		private Texture2D()
		{
		}

		/// <summary>A 4 x 4 white texture.</summary>
		public static Texture2D whiteTexture
		{
			get
			{
				if (s_White == null)
				{
					s_White = new Texture2D(4, 4);
					s_White.m_Name = "UnityWhite";
				}
				return s_White;
			}
		}
	}

	public class Sprite : Object
	{
		[SerializeField] private Texture2D m_Texture = null;
		[SerializeField] private Rect m_Rect;
		[SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
		[SerializeField] private float m_PixelsPerUnit = 100f;

		public Texture2D texture { get { return m_Texture; } }

		/// <summary>The sprite's rectangle in world units around its pivot.</summary>
		public Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f);
				Vector3 center = new Vector3((0.5f - m_Pivot.x) * size.x, (0.5f - m_Pivot.y) * size.y, 0f);
				return new Bounds(center, size);
			}
		}
	}

	public class Font : Object
	{
		/// <summary>Glyphs are never rendered here, so there is nothing to prepare.</summary>
		public void RequestCharactersInTexture(string characters, int size)
		{
		}
	}

	public class TextMesh : Component
	{
		[SerializeField] private string m_Text = "";

		public string text { get { return m_Text; } set { m_Text = value; } }
	}

	public class Light : Behaviour
	{
		[SerializeField] private Color m_Color = Color.white;

		public Color color { get { return m_Color; } set { m_Color = value; } }
	}

	public class AudioClip : Object
	{
	}

	public class AudioListener : Behaviour
	{
	}

	/// <summary>Plays nothing: isPlaying is true between Play and Stop.</summary>
	public class AudioSource : Behaviour
	{
		[SerializeField] private AudioClip m_Clip;
		[SerializeField] private bool m_Loop;
		[SerializeField] private bool m_Mute;
		[SerializeField] private bool m_PlayOnAwake = true;
		[SerializeField] private float m_Volume = 1f;
		private bool m_Playing;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public bool mute { get { return m_Mute; } set { m_Mute = value; } }
		public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public bool isPlaying { get { return m_Playing && m_Clip != null; } }

		public void Play()
		{
			m_Playing = true;
		}

		public void Stop()
		{
			m_Playing = false;
		}
	}

	public class ParticleSystem : Component
	{
		/// <summary>There are no particles here, so there is nothing to advance.</summary>
		public void Simulate(float t, bool withChildren, bool restart)
		{
		}
	}

	public class RectOffset
	{
	}

	public class GUIStyle
	{
		public float fixedWidth { get; set; }
		public float fixedHeight { get; set; }
	}

	public class GUISkin : ScriptableObject
	{
		private readonly GUIStyle m_Button = new GUIStyle();

		public GUIStyle button { get { return m_Button; } }
	}

	public sealed class GUILayoutOption
	{
		internal GUILayoutOption()
		{
		}
	}

	/// <summary>
	/// Immediate-mode GUI draws nothing here. The engine runs one OnGUI pass a frame; the controls drawn in it
	/// are remembered (Controls, the host's `gui`), and a press given by Press(text, nth) is answered by the
	/// nth button or toggle of that text drawn in a later pass (the host's `press`).
	/// </summary>
	public static class GUI
	{
		private static readonly GUISkin s_Skin = new GUISkin();
		private static List<string> s_Drawn = new List<string>();
		private static string s_PressText;
		private static int s_PressNth;
		private static int s_Seen;

		public static Color color { get; set; } = Color.white;
		public static GUISkin skin { get { return s_Skin; } }

		/// <summary>The controls of the last OnGUI pass, as "button: TEXT", "toggle: TEXT (on)", "box: TEXT"...</summary>
		public static IList<string> Controls { get { return s_Drawn; } }

		/// <summary>True while a press waits for its control.</summary>
		public static bool PressPending { get { return s_PressText != null; } }

		/// <summary>The nth (from 1) button or toggle of that text drawn in a later pass answers as pressed.</summary>
		public static void Press(string text, int nth)
		{
			s_PressText = text;
			s_PressNth = nth;
			s_Seen = 0;
		}

		internal static void BeginPass()
		{
			s_Drawn = new List<string>();
			s_Seen = 0;
		}

		internal static void ResetControls()
		{
			BeginPass();
			s_PressText = null;
		}

		/// <summary>Records the control; true when it is the one a press waits for (the press is then taken).</summary>
		internal static bool Record(string kind, string text)
		{
			s_Drawn.Add(kind + ": " + text);
			if (s_PressText == null || (kind != "button" && !kind.StartsWith("toggle", StringComparison.Ordinal)) || text != s_PressText || ++s_Seen != s_PressNth)
				return false;
			s_PressText = null;
			return true;
		}

		public static bool Button(Rect position, string text) { return Record("button", text); }
		public static string TextArea(Rect position, string text) { Record("text", text); return text; }
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
		public static void EndScrollView() { }
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Record("button", text); }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.Record(value ? "toggle (on)" : "toggle (off)", text) ? !value : value; }
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { GUI.Record("slider", value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)); return value; }
		public static void Box(string text, params GUILayoutOption[] options) { GUI.Record("box", text); }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}
	}
}
