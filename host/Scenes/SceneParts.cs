// The objects every scene file of the game holds: a camera, and the NGUI root (UIRoot with the
// WindowManager on the same object, the UI camera under it). The scene builders in this folder
// make them in code, each scene in its own file, and Program.Scenes names them.
using System.Reflection;
using Telreto.ProjectD.Framework.Managers;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class SceneParts
	{
		/// <summary>The scene's main camera, tagged "MainCamera" as Unity's default one is.</summary>
		public static Camera MakeCamera(Transform parent = null)
		{
			var go = new GameObject("Main Camera");
			go.tag = "MainCamera";
			if (parent != null)
				go.transform.parent = parent;
			return go.AddComponent<Camera>();
		}

		/// <summary>
		/// The NGUI root: UIRoot and WindowManager on one object, a "Camera" child with Camera and
		/// UICamera. No widget under it, so AppController builds the scene rather than a UI test.
		/// </summary>
		public static WindowManager MakeUIRoot(Transform parent = null)
		{
			var root = new GameObject("UI Root");
			if (parent != null)
				root.transform.parent = parent;
			root.AddComponent<UIRoot>();
			var uiCamera = new GameObject("Camera");
			uiCamera.transform.parent = root.transform;
			uiCamera.AddComponent<Camera>();
			uiCamera.AddComponent<UICamera>();
			return root.AddComponent<WindowManager>();
		}

		/// <summary>
		/// The hex grid's config as the tactics scenes hold it (a HexConfigController with its cell
		/// size): the battle's stage and positions are laid out on it.
		/// </summary>
		public static void MakeHexConfig(Transform parent = null)
		{
			var go = new GameObject("HexConfigController");
			if (parent != null)
				go.transform.parent = parent;
			go.AddComponent<Telreto.ProjectD.Framework.HexConfigController>().ReplaceUnit(new Vector2(2f, 1f));
		}

		/// <summary>Sets a serialized field by name, private ones too, as the scene file's values would.</summary>
		public static void SetField(object target, string field, object value)
		{
			var type = target.GetType();
			FieldInfo info = null;
			while (info == null && type != null)
			{
				info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				type = type.BaseType;
			}
			info.SetValue(target, value);
		}
	}
}
