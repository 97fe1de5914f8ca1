// Stand-in for the Unity engine's services: time, logging, assets (Resources), the player
// settings (Application, Screen, Cursor), PlayerPrefs and input. Host-side setters let the
// start (example/) and tests play the part of the engine, the player and the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float timeScale = 1f;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float fixedDeltaTime = 0.02f;
		public static float fixedTime { get { return time; } }
		public static float smoothDeltaTime { get { return deltaTime; } }

		internal static void Advance(float step)
		{
			unscaledDeltaTime = step;
			unscaledTime += step;
			deltaTime = step * timeScale;
			time += deltaTime;
		}
		internal static void Reset() { timeScale = 1f; time = deltaTime = unscaledTime = unscaledDeltaTime = 0; }
	}

	public static class Debug
	{
#if DEBUG
		public static bool isDebugBuild { get { return true; } }
#else
		public static bool isDebugBuild { get { return false; } }
#endif
		static void Write(string prefix, object message)
		{
			string text = prefix + message;
			Console.WriteLine(text);
		}
		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
	}

	public static class Resources
	{
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		/// <summary>Host side: makes the object an asset that Load(path) returns.</summary>
		public static void RegisterPrefab(string path, GameObject prefab)
		{
			MarkAsset(prefab);
			prefabs[path] = prefab;
		}
		static void MarkAsset(GameObject go)
		{
			go.isAsset = true;
			foreach (var child in go.transform.children) MarkAsset(child.gameObject);
		}
		internal static void Reset() { prefabs.Clear(); loaded.Clear(); }

		public static Object Load(string path)
		{
			if (path == null) return null;
			if (prefabs.TryGetValue(path, out var prefab)) return prefab;
			return LoadText(path);
		}

		public static T Load<T>(string path) where T : Object
		{
			if (path == null) return null;
			if (typeof(T) == typeof(GameObject)) return prefabs.TryGetValue(path, out var p) ? (T)(Object)p : null;
			if (typeof(T) == typeof(TextAsset)) return (T)(Object)LoadText(path);
			string key = typeof(T).Name + ":" + path;
			if (!loaded.TryGetValue(key, out var asset))
			{
				asset = (Object)Activator.CreateInstance(typeof(T), true);
				asset.name = Path.GetFileName(path);
				loaded[key] = asset;
			}
			return (T)asset;
		}

		static TextAsset LoadText(string path)
		{
			string dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir)) return null;
			string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault();
			if (file == null) return null;
			return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
		}
	}

	public class TextAsset : Object
	{
		public byte[] bytes { get; private set; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public TextAsset() { bytes = new byte[0]; }
		public TextAsset(byte[] data) { bytes = data; }
		public TextAsset(string text) { bytes = System.Text.Encoding.UTF8.GetBytes(text); }
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3,
		WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13,
		LinuxEditor = 16,
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
		Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
		Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian,
		SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese,
		ChineseSimplified, ChineseTraditional, Unknown,
	}

	public static class Application
	{
		static string ProgramDir { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string dataPath { get; set; } = ProgramDir + "/Data";
		// Unity makes these two folders before the first script runs, so the game writes into them directly.
		static string persistent = ProgramDir + "/Persistent", cache = ProgramDir + "/Cache";
		public static string persistentDataPath { get { Directory.CreateDirectory(persistent); return persistent; } set { persistent = value; } }
		public static string temporaryCachePath { get { Directory.CreateDirectory(cache); return cache; } set { cache = value; } }
		public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static string webSecurityHostUrl { get; set; } = "";
		public static bool isWebPlayer { get { return platform == RuntimePlatform.OSXWebPlayer || platform == RuntimePlatform.WindowsWebPlayer; } }
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static bool QuitRequested { get; set; }
		public static readonly List<string> Log = new List<string>();

		static void Record(string what)
		{
			Log.Add(what);
			Console.WriteLine(what);
		}
		public static void OpenURL(string url) { Record("[Application.OpenURL] " + url); }
		public static void ExternalEval(string script) { Record("[Application.ExternalEval] " + script); }
		public static void ExternalCall(string functionName, params object[] args)
		{
			Record("[Application.ExternalCall] " + functionName + "(" + string.Join(", ", args.Select(a => Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture))) + ")");
		}
		public static void Quit() { QuitRequested = true; Console.WriteLine("[Application.Quit]"); }
		internal static void Reset() { QuitRequested = false; Log.Clear(); }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> values = new Dictionary<string, JsonElement>();
		static string filePath;

		/// <summary>Host side: where the prefs are kept; loads them when set.</summary>
		public static string FilePath
		{
			get { return filePath; }
			set
			{
				filePath = value;
				values = value != null && File.Exists(value)
					? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(value))
					: new Dictionary<string, JsonElement>();
			}
		}

		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0)
		{
			return values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue;
		}
		public static string GetString(string key, string defaultValue = "")
		{
			return values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
		}
		public static void SetInt(string key, int value) { Set(key, JsonSerializer.SerializeToElement(value)); }
		public static void SetString(string key, string value) { Set(key, JsonSerializer.SerializeToElement(value)); }
		static void Set(string key, JsonElement value) { values[key] = value; Save(); }
		public static void Save()
		{
			if (filePath == null) return;
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
			File.WriteAllText(filePath, JsonSerializer.Serialize(values));
		}
	}

	public enum KeyCode
	{
		None = 0, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Home = 278, F10 = 291,
		RightShift = 303, LeftShift = 304,
	}

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressOnce = new HashSet<KeyCode>();
		static HashSet<KeyCode> now = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();
		static readonly bool[] mouseHeld = new bool[3], mouseNow = new bool[3], mouseBefore = new bool[3];
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly Dictionary<string, KeyCode[]> bindings = new Dictionary<string, KeyCode[]>();

		public static Vector3 mousePosition { get; set; }
		public static Vector2 mouseScrollDelta { get; set; }
		public static string inputString { get; set; } = "";
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }
		public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }

		// Host side.
		public static void PressKey(KeyCode key) { pressOnce.Add(key); }
		public static void SetKey(KeyCode key, bool down) { if (down) held.Add(key); else held.Remove(key); }
		public static void SetMouseButton(int button, bool down) { mouseHeld[button] = down; }
		public static void SetAxis(string name, float value) { if (value == 0) axes.Remove(name); else axes[name] = value; }
		/// <summary>The project's input settings: an axis reads 1 while one of its keys is held.</summary>
		public static void BindAxis(string name, params KeyCode[] keys) { bindings[name] = keys; }

		internal static void BeginFrame()
		{
			now = new HashSet<KeyCode>(held);
			now.UnionWith(pressOnce);
			pressOnce.Clear();
			Array.Copy(mouseHeld, mouseNow, 3);
		}
		internal static void EndFrame()
		{
			before = now;
			Array.Copy(mouseNow, mouseBefore, 3);
			mouseScrollDelta = Vector2.zero;
			inputString = "";
		}
		internal static void Reset()
		{
			held.Clear(); pressOnce.Clear(); now.Clear(); before.Clear(); axes.Clear(); bindings.Clear();
			for (int i = 0; i < 3; i++) mouseHeld[i] = mouseNow[i] = mouseBefore[i] = false;
			mousePosition = Vector3.zero; mouseScrollDelta = Vector2.zero; inputString = "";
		}

		public static bool GetKey(KeyCode key) { return now.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return now.Contains(key) && !before.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !now.Contains(key) && before.Contains(key); }
		public static bool GetMouseButton(int button) { return mouseNow[button]; }
		public static bool GetMouseButtonDown(int button) { return mouseNow[button] && !mouseBefore[button]; }
		public static bool GetMouseButtonUp(int button) { return !mouseNow[button] && mouseBefore[button]; }
		public static bool anyKeyDown { get { return now.Except(before).Any() || Enumerable.Range(0, 3).Any(GetMouseButtonDown); } }
		public static float GetAxis(string axisName)
		{
			return axes.TryGetValue(axisName, out var v) ? v : bindings.TryGetValue(axisName, out var keys) && keys.Any(GetKey) ? 1f : 0f;
		}
	}

	public struct Resolution
	{
		public int width, height;
	}

	public static class Screen
	{
		public static int width { get; set; } = 1024;
		public static int height { get; set; } = 768;
		public static bool fullScreen { get; set; }
		public static Resolution currentResolution { get { return new Resolution { width = 1920, height = 1080 }; } }
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}
}
