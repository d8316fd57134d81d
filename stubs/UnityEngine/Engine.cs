// Stand-in for the rest of UnityEngine the game calls: Application, Screen, Time, Debug, Camera,
// audio, animation, rendering state, colliders, Input, Resources, LayerMask and attributes. Nothing
// is drawn or heard: each keeps the state the game sets and reads. Settings come from the
// environment (see README).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// Settings are read from the process environment when each class is first used, where Unity
	/// takes them from the device or the project.
	/// </summary>
	static class Env
	{
		internal static string Text(string name, string fallback)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}

		internal static int Int(string name, int fallback)
		{
			int value;
			return int.TryParse(Text(name, string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor,
		OSXPlayer,
		WindowsPlayer,
		WindowsEditor,
		IPhonePlayer,
		Android,
		LinuxPlayer,
		WindowsWebPlayer
	}

	public enum ThreadPriority
	{
		Low,
		BelowNormal,
		Normal,
		High
	}

	public static class Application
	{
		/// <summary>UNITY_PLATFORM: Android, IPhonePlayer, WindowsEditor or LinuxPlayer (default).</summary>
		public static RuntimePlatform platform { get; set; } = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), Env.Text("UNITY_PLATFORM", "LinuxPlayer"), true);

		public static int targetFrameRate { get; set; }
		public static ThreadPriority backgroundLoadingPriority { get; set; }

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			return PlayerLoop.QueueLoad(levelName);
		}

		public static void OpenURL(string url)
		{
			Console.WriteLine("[OpenURL] " + url);
		}

		public static void ExternalCall(string functionName, params object[] args)
		{
			Console.WriteLine("[ExternalCall] " + functionName + "(" + string.Join(", ", args) + ")");
		}
	}

	public static class Screen
	{
		static readonly string[] size = Env.Text("SCREEN", "640x960").Split('x');

		/// <summary>SCREEN: width x height, 640x960 by default.</summary>
		public static int width { get; set; } = int.Parse(size[0], CultureInfo.InvariantCulture);
		public static int height { get; set; } = int.Parse(size[1], CultureInfo.InvariantCulture);
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float fixedTime { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static float timeScale { get; set; } = 1f;
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}

		public static void LogException(Exception exception)
		{
			string trace = exception.StackTrace ?? string.Empty;
			int end = trace.IndexOf('\n');
			Console.WriteLine("Exception: " + exception.GetType().Name + ": " + exception.Message + " " + (end > 0 ? trace.Substring(0, end) : trace).Trim());
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		/// <summary>
		/// The type is ignored here, while Unity adds the required component whenever a class
		/// carrying this attribute is added.
		/// </summary>
		public RequireComponent(Type requiredComponent) { }
	}

	public static class LayerMask
	{
		public static int NameToLayer(string layerName)
		{
			// This is a fixed table, while Unity reads the layer names set in the project, so here
			// any other name gives -1.
			switch (layerName)
			{
			case "Default": return 0;
			case "TransparentFX": return 1;
			case "Ignore Raycast": return 2;
			case "Water": return 4;
			case "Mask": return 13;
			default: return -1;
			}
		}
	}

	public static class Resources
	{
		/// <summary>Every resource is a blank placeholder prefab with the asked name.</summary>
		public static Object Load(string path)
		{
			// Unity returns null when nothing is stored at the path, while here a load never
			// fails.
			return PlayerLoop.MakePrefab(new GameObject(path));
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation { isDone = true };
		}
	}

	public static class Input
	{
		static bool pressed;
		static int changedFrame = -1;

		/// <summary>Where the finger is, in pixels; set by the host.</summary>
		public static Vector3 mousePosition { get; set; }

		/// <summary>The device tilt; set by the host.</summary>
		public static Vector3 acceleration { get; set; }

		/// <summary>The host presses or lifts the finger; Down and Up hold for the next frame.</summary>
		public static void SetMouseButton(bool isPressed)
		{
			pressed = isPressed;
			changedFrame = PlayerLoop.FrameCount;
		}

		public static bool GetMouseButton(int button) { return button == 0 && pressed; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && pressed && changedFrame == PlayerLoop.FrameCount; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !pressed && changedFrame == PlayerLoop.FrameCount; }
	}

	public sealed class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float orthographicSize = 5f;
		public bool orthographic = true;
		public Color backgroundColor;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		/// <summary>The enabled camera on an active object tagged MainCamera.</summary>
		public static Camera main
		{
			get
			{
				foreach (GameObject go in PlayerLoop.AllObjects())
				{
					if (!go.active || go.isAsset || go.tag != "MainCamera")
						continue;
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled)
						return c;
				}
				return null;
			}
		}

		public static Camera mainCamera { get { return main; } }

		public float pixelWidth { get { return Screen.width * rect.width; } }
		public float pixelHeight { get { return Screen.height * rect.height; } }

		float HalfWidth { get { return orthographicSize * pixelWidth / pixelHeight; } }

		// One orthographic mapping both ways: the screen's centre is the camera's position.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			// The camera's rotation, its rect offset and the orthographic flag are not used here,
			// while Unity projects through all of them.
			Vector3 origin = transform.position;
			return new Vector3(
				origin.x + (position.x / pixelWidth * 2f - 1f) * HalfWidth,
				origin.y + (position.y / pixelHeight * 2f - 1f) * orthographicSize,
				origin.z + position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 origin = transform.position;
			return new Vector3(
				((position.x - origin.x) / HalfWidth + 1f) * 0.5f * pixelWidth,
				((position.y - origin.y) / orthographicSize + 1f) * 0.5f * pixelHeight,
				position.z - origin.z);
		}
	}

	public class AudioClip : Object
	{
		public float length = 1f;
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public bool ignoreListenerVolume;
		public float minDistance = 1f;
		[NonSerialized] bool playing;

		public bool isPlaying { get { return playing; } }

		/// <summary>
		/// isPlaying stays true until Stop, while Unity clears it once a clip that does not loop
		/// has finished.
		/// </summary>
		public void Play() { playing = true; }
		public void Stop() { playing = false; }

		public void PlayOneShot(AudioClip oneShot) { PlayOneShot(oneShot, 1f); }
		public void PlayOneShot(AudioClip oneShot, float volumeScale) { }
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}

	public sealed class AnimationState
	{
		public string name;
		public float speed = 1f;
		public float time;
		public float length = 1f;
		public bool enabled;

		public float normalizedTime
		{
			get { return time / length; }
			set { time = value * length; }
		}

		public float normalizedSpeed
		{
			get { return speed / length; }
			set { speed = value * length; }
		}
	}

	public sealed class Animation : Behaviour, System.Collections.IEnumerable
	{
		// Each clip is a blank one second long, made the first time it is asked for.
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		[NonSerialized] string playing;

		public AnimationState this[string name]
		{
			get
			{
				AnimationState state;
				if (!states.TryGetValue(name, out state))
				{
					state = new AnimationState { name = name };
					states[name] = state;
				}
				return state;
			}
		}

		public bool isPlaying { get { return playing != null; } }
		public bool IsPlaying(string name) { return playing == name; }

		public System.Collections.IEnumerator GetEnumerator()
		{
			return new List<AnimationState>(states.Values).GetEnumerator();
		}

		public bool Play()
		{
			return Play("default");
		}

		public bool Play(string name)
		{
			// A name with no clip makes a new state and returns true here, while Unity returns
			// false. A clip here never ends by itself.
			AnimationState state = this[name];
			state.enabled = true;
			state.time = 0f;
			playing = name;
			return true;
		}

		public void Stop()
		{
			foreach (AnimationState state in states.Values)
				state.enabled = false;
			playing = null;
		}

		public void Stop(string name)
		{
			this[name].enabled = false;
			if (playing == name)
				playing = null;
		}
	}

	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			// Unity returns null for a shader name it cannot find, while here every name gives a
			// shader.
			return new Shader { name = name };
		}
	}

	public class Texture : Object
	{
		public int width;
		public int height;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public Shader shader;
		public Color color = Color.white;

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			color = source.color;
			textures = new Dictionary<string, Texture>(source.textures);
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			textures[propertyName] = texture;
		}

		public Texture GetTexture(string propertyName)
		{
			Texture texture;
			return textures.TryGetValue(propertyName, out texture) ? texture : null;
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Bounds bounds;
		Material materialValue;

		public Material material
		{
			get
			{
				if (materialValue == null)
					materialValue = new Material(Shader.Find("Diffuse"));
				return materialValue;
			}
			set { materialValue = value; }
		}

	}

	public class MeshRenderer : Renderer
	{
	}

	public class Mesh : Object
	{
		public Bounds bounds;
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public static class RenderSettings
	{
		public static Color fogColor { get; set; }
	}

	public static class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}
	}

	public class ParticleSystem : Component
	{
		[NonSerialized] bool playing;

		public bool isPlaying { get { return playing; } }
		public void Play() { playing = true; }
		public void Stop() { playing = false; }
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}
}
