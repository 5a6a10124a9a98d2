// Stand-in for Unity's UnityEngine (5.x), part: Time, Input, Screen, Application, SystemInfo and Debug.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
	/// <summary>Frame time as the host steps it (Engine.FrameTime per frame, scaled by timeScale).</summary>
	public static class Time
	{
		public static float deltaTime { get { return (float)Engine.s_DeltaTime; } }
		public static float unscaledDeltaTime { get { return (float)Engine.s_UnscaledDeltaTime; } }
		public static float smoothDeltaTime { get { return (float)Engine.s_DeltaTime; } }
		public static float time { get { return (float)Engine.s_Time; } }
		public static float unscaledTime { get { return (float)Engine.s_UnscaledTime; } }
		/// <summary>The sum of the unscaled frame steps (not the wall clock), so runs repeat.</summary>
		public static float realtimeSinceStartup { get { return (float)Engine.s_UnscaledTime; } }
		public static float timeSinceLevelLoad { get { return (float)(Engine.s_Time - Engine.s_LevelLoadTime); } }
		public static int frameCount { get { return Engine.s_FrameCount; } }

		public static float timeScale
		{
			get { return Engine.s_TimeScale; }
			set { Engine.s_TimeScale = Math.Max(0f, value); }
		}

		public static float fixedDeltaTime
		{
			get { return Engine.s_FixedDeltaTime; }
			set { Engine.s_FixedDeltaTime = value; }
		}
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public class Gyroscope
	{
		public Quaternion attitude { get { return Quaternion.identity; } }
		public bool enabled { get; set; }
	}

	/// <summary>Reports what the host gives (Engine.PressKey, Tap, SetTouches, SetMouse); nothing otherwise.</summary>
	public static class Input
	{
		private static readonly Gyroscope s_Gyro = new Gyroscope();

		public static bool GetKey(KeyCode key) { return Engine.s_KeysHeld.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return Engine.s_KeysHeld.Contains(key) && !Engine.s_KeysHeldBefore.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !Engine.s_KeysHeld.Contains(key) && Engine.s_KeysHeldBefore.Contains(key); }
		public static bool GetKey(string name) { return GetKey(KeyName(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(KeyName(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(KeyName(name)); }

		/// <summary>Unity's key names: "a", "1", "space", "up", "left shift", "escape"...</summary>
		private static KeyCode KeyName(string name)
		{
			string n = (name ?? "").Trim().ToLowerInvariant();
			if (n.Length == 1 && n[0] >= '0' && n[0] <= '9')
				return KeyCode.Alpha0 + (n[0] - '0');
			switch (n)
			{
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
				case "enter": return KeyCode.Return;
				case "`": return KeyCode.BackQuote;
				case "[": return KeyCode.LeftBracket;
				case "]": return KeyCode.RightBracket;
			}
			KeyCode key;
			if (Enum.TryParse(n.Replace(" ", ""), true, out key))
				return key;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		public static bool GetMouseButton(int button) { return button >= 0 && button < 3 && Engine.s_MouseHeld[button]; }
		public static bool GetMouseButtonDown(int button) { return GetMouseButton(button) && !Engine.s_MouseHeldBefore[button]; }
		public static bool GetMouseButtonUp(int button) { return button >= 0 && button < 3 && !Engine.s_MouseHeld[button] && Engine.s_MouseHeldBefore[button]; }
		public static Vector3 mousePosition { get { return Engine.s_MousePosition; } }

		public static int touchCount { get { return Engine.s_Touches.Length; } }
		public static Touch[] touches { get { return (Touch[])Engine.s_Touches.Clone(); } }
		public static Touch GetTouch(int index) { return Engine.s_Touches[index]; }
		public static Gyroscope gyro { get { return s_Gyro; } }
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Pause = 19,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
		Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		LeftBracket = 91,
		Backslash = 92,
		RightBracket = 93,
		BackQuote = 96,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		Delete = 127,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
		Menu = 319,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
		Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}

	public enum DeviceType
	{
		Unknown = 0,
		Handheld = 1,
		Console = 2,
		Desktop = 3
	}

	public static class Application
	{
		private static int s_TargetFrameRate = -1;

		/// <summary>The game's platform: the build defines UNITY_ANDROID, so it runs as an Android player.</summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static string persistentDataPath { get { return Engine.PersistentDataPath; } }
		/// <summary>The folder of the running program.</summary>
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string productName { get { return "ProjectD"; } }
		public static string bundleIdentifier { get { return "com.example.projectd"; } }
		public static SystemLanguage systemLanguage { get { return Engine.SystemLanguage; } }
		public static string loadedLevelName { get { return Engine.s_LoadedLevelName; } }

		public static int targetFrameRate
		{
			get { return s_TargetFrameRate; }
			set { s_TargetFrameRate = value; }
		}

		public static void LoadLevel(string name)
		{
			Engine.Internal_RequestLoad(name, false, false);
		}

		public static void LoadLevelAdditive(string name)
		{
			Engine.Internal_RequestLoad(name, true, false);
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			return Engine.Internal_RequestLoad(levelName, false, true);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			return Engine.Internal_RequestLoad(levelName, true, true);
		}

		/// <summary>Asks the host to end: it sends OnApplicationQuit and stops (Engine.QuitRequested).</summary>
		public static void Quit()
		{
			Engine.QuitRequested = true;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		internal static void Internal_Reset()
		{
			s_TargetFrameRate = -1;
		}
	}

	public static class SystemInfo
	{
		private static string s_DeviceId;

		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }

		/// <summary>A stable id for this machine (a hash of its name).</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (s_DeviceId == null)
				{
					byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
					s_DeviceId = Convert.ToHexString(hash).ToLowerInvariant();
				}
				return s_DeviceId;
			}
		}
	}

	/// <summary>Writes to the console: warnings and errors with a prefix; errors and exceptions are also kept in Engine.Errors.</summary>
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.Out.WriteLine(Text(message));
		}

		public static void Log(object message, Object context)
		{
			Log(message);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Log(string.Format(format, args));
		}

		public static void LogWarning(object message)
		{
			Console.Out.WriteLine("Warning: " + Text(message));
		}

		public static void LogWarning(object message, Object context)
		{
			LogWarning(message);
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			LogWarning(string.Format(format, args));
		}

		public static void LogError(object message)
		{
			string text = Text(message);
			Console.Out.WriteLine("Error: " + text);
			Engine.Internal_RecordError(text, null);
		}

		public static void LogError(object message, Object context)
		{
			LogError(message);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			LogError(string.Format(format, args));
		}

		public static void LogException(Exception exception)
		{
			string text = exception.ToString();
			Console.Out.WriteLine("Exception: " + text);
			Engine.Internal_RecordError(text, exception);
		}

		public static void LogException(Exception exception, Object context)
		{
			LogException(exception);
		}

		/// <summary>Pauses the editor in Unity; nothing here.</summary>
		public static void Break()
		{
		}

		private static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}
	}
}
