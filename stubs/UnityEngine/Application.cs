// Stand-in for Unity's UnityEngine (5.x), part: Time, Input, Screen, Application, SystemInfo and Debug.
using System;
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
		public static float time { get { return (float)Engine.s_Time; } }
		/// <summary>The sum of the unscaled frame steps (not the wall clock), so runs repeat.</summary>
		public static float realtimeSinceStartup { get { return (float)Engine.s_UnscaledTime; } }
		public static float timeSinceLevelLoad { get { return (float)(Engine.s_Time - Engine.s_LevelLoadTime); } }

		public static float timeScale
		{
			get { return Engine.s_TimeScale; }
			set { Engine.s_TimeScale = Math.Max(0f, value); }
		}
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Canceled = 4
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public class Gyroscope
	{
		public Quaternion attitude { get { return Quaternion.identity; } }
	}

	/// <summary>Reports what the host gives (Engine.PressKey, SetTouches, SetMouse); nothing otherwise.</summary>
	public static class Input
	{
		private static readonly Gyroscope s_Gyro = new Gyroscope();

		public static bool GetKey(KeyCode key) { return Engine.s_KeysHeld.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return Engine.s_KeysHeld.Contains(key) && !Engine.s_KeysHeldBefore.Contains(key); }

		/// <summary>A number key by its name ("1"), as the code asks for it.</summary>
		public static bool GetKey(string name)
		{
			if (name == null || name.Length != 1 || name[0] < '0' || name[0] > '9')
				throw new ArgumentException("Input Key named: " + name + " is unknown");
			return GetKey(KeyCode.Alpha0 + (name[0] - '0'));
		}

		/// <summary>Only the left button (0) is ever held: the host sets no other.</summary>
		public static bool GetMouseButton(int button) { return button == 0 && Engine.s_MouseHeld; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && Engine.s_MouseHeld && !Engine.s_MouseHeldBefore; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !Engine.s_MouseHeld && Engine.s_MouseHeldBefore; }
		public static Vector3 mousePosition { get { return Engine.s_MousePosition; } }

		public static int touchCount { get { return Engine.s_Touches.Length; } }
		public static Touch[] touches { get { return (Touch[])Engine.s_Touches.Clone(); } }
		public static Gyroscope gyro { get { return s_Gyro; } }
	}

	public enum KeyCode
	{
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
		LeftBracket = 91,
		RightBracket = 93,
		BackQuote = 96,
		A = 97, D = 100, S = 115, W = 119, Z = 122,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		F11 = 292, F12 = 293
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
		IPhonePlayer = 8,
		Android = 11
	}

	public enum SystemLanguage
	{
		English = 10,
		Korean = 23
	}

	public enum DeviceType
	{
		Handheld = 1
	}

	public static class Application
	{
		private static int s_TargetFrameRate = -1;

		/// <summary>The game's platform: the build defines UNITY_ANDROID, so it runs as an Android player.</summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isPlaying { get { return true; } }
		public static string persistentDataPath { get { return Engine.PersistentDataPath; } }
		/// <summary>The folder of the running program.</summary>
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string productName { get { return "ProjectD"; } }
		public static string bundleIdentifier { get { return "com.example.projectd"; } }
		/// <summary>The host runs as an English-language device.</summary>
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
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

		public static void LogWarning(object message)
		{
			Console.Out.WriteLine("Warning: " + Text(message));
		}

		public static void LogError(object message)
		{
			string text = Text(message);
			Console.Out.WriteLine("Error: " + text);
			Engine.Internal_RecordError(text, null);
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
