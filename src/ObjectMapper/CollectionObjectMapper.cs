using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Telreto.ObjectMapper
{
	/// <summary>
	/// Maps parsed data (dictionaries, lists, numbers, strings, bools, null) to typed objects and
	/// back. A value that cannot be mapped is logged with its key path and comes back as null, so
	/// one bad entry leaves the rest of the data mapped; a [Mappable] object missing a Required
	/// field is such a value.
	/// </summary>
	public class CollectionObjectMapper
	{
		const BindingFlags FIELD_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// Each entry is a string key, a null key or a boxed int index.
		List<object> _keyStack = new List<object>();

		#region Unmarshall
		public object Unmarshall(Type type, object data)
		{
			if (data == null)
				return null;

			if (type == typeof(object))
				return data;

			if (type.IsEnum)
				return _UnmarshallEnum(type, data);

			if (type.IsPrimitive || type == typeof(string))
				return _UnmarshallPrimitive(type, data);

			// Arrays come before the registered functions: IList would match them, but an array
			// has no parameterless constructor.
			if (type.IsArray)
				return _UnmarshallArray(type, data);

			UnmarshallFunc func = MarshallTemplates.GetRegisteredUnmarshallFunc(type);
			if (func != null)
				return func(this, type, data);

			if (_IsMappable(type))
				return _UnmarshallMappable(type, data);

			LogUnmarshallError(string.Format("{0} is not registered type.", type.Name), data);
			return null;
		}

		object _UnmarshallEnum(Type type, object data)
		{
			// Data names a member ("FIRE") or gives its number (1, or "1" as a dictionary key).
			try
			{
				if (data is string)
					return Enum.Parse(type, (string)data);
				if (data is IConvertible)
					return Enum.ToObject(type, Convert.ToInt64(data, CultureInfo.InvariantCulture));
			}
			catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidCastException || e is OverflowException)
			{
			}

			LogUnmarshallError(string.Format("Data is not valid for {0}.", type.Name), data);
			return null;
		}

		object _UnmarshallPrimitive(Type type, object data)
		{
			// Numbers arrive as long or double and are narrowed here, e.g. 3 to int or 0.5 to float.
			try
			{
				if (data is IConvertible)
					return Convert.ChangeType(data, type, CultureInfo.InvariantCulture);
			}
			catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
			{
			}

			LogUnmarshallError(string.Format("Data is not valid for {0}.", type.Name), data);
			return null;
		}

		/// <summary>
		/// The registered IList function fills a List of the element type, which is copied into the array.
		/// </summary>
		object _UnmarshallArray(Type type, object data)
		{
			Type elementType = type.GetElementType();
			IList list = (IList)Unmarshall(typeof(List<>).MakeGenericType(elementType), data);
			if (list == null)
				return null;

			Array realArray = Array.CreateInstance(elementType, list.Count);
			list.CopyTo(realArray, 0);
			return realArray;
		}

		object _UnmarshallMappable(Type type, object data)
		{
			IDictionary pairs = data as IDictionary;
			if (pairs == null)
			{
				LogUnmarshallError(string.Format("Data format is not valid for {0}.", type.Name), data);
				return null;
			}

			// The constructor's values stay in place for Optional fields the data leaves out.
			object obj = Activator.CreateInstance(type, true);
			bool isValid = true;
			foreach (var mappingField in GetMappingFields(type))
			{
				FieldInfo field = mappingField.Key;
				string key = mappingField.Value.Key;

				PushKeyToKeyStack(key);
				if (pairs.Contains(key))
				{
					field.SetValue(obj, Unmarshall(field.FieldType, pairs[key]));
				}
				else if (mappingField.Value.Option == MappingFieldOption.Required)
				{
					// Every missing field is reported before the object is given up.
					LogUnmarshallError(string.Format("Required field is missing for {0}.", type.Name), null);
					isValid = false;
				}
				PopFromKeyStack();
			}

			if (!isValid)
				return null;

			return obj;
		}
		#endregion

		#region Marshall
		public object Marshall(object obj)
		{
			if (obj == null)
				return null;

			Type type = obj.GetType();

			// Enums are written by name, which Unmarshall reads back.
			if (type.IsEnum)
				return obj.ToString();

			if (type.IsPrimitive || type == typeof(string))
				return obj;

			MarshallFunc func = MarshallTemplates.GetRegisteredMarshallFunc(type);
			if (func != null)
				return func(this, obj);

			if (_IsMappable(type))
			{
				Dictionary<string, object> pairs = new Dictionary<string, object>();
				foreach (var mappingField in GetMappingFields(type))
				{
					pairs[mappingField.Value.Key] = Marshall(mappingField.Key.GetValue(obj));
				}
				return pairs;
			}

			return obj;
		}
		#endregion

		#region Error report
		public void LogUnmarshallError(string message, object data)
		{
			Debug.LogError(string.Format("[ObjectMapper] {0} key: {1} data: {2}", message, _MakeKeyPath(), data));
		}

		public void PushKeyToKeyStack(string key)
		{
			_keyStack.Add(key);
		}

		public void PushIndexToKeyStack(int index)
		{
			_keyStack.Add(index);
		}

		public void PopFromKeyStack()
		{
			_keyStack.RemoveAt(_keyStack.Count - 1);
		}

		/// <summary>
		/// e.g. runners[3].name; a null key shows nothing.
		/// </summary>
		string _MakeKeyPath()
		{
			StringBuilder path = new StringBuilder();
			foreach (var entry in _keyStack)
			{
				if (entry is int)
				{
					path.AppendFormat("[{0}]", entry);
				}
				else if (entry != null)
				{
					if (path.Length > 0)
						path.Append('.');
					path.Append(entry);
				}
			}
			return path.ToString();
		}
		#endregion

		#region Fields
		static bool _IsMappable(Type type)
		{
			return type.IsDefined(typeof(MappableAttribute), true);
		}

		/// <summary>
		/// [MappingField] fields of the type and all its base classes, public or not.
		/// </summary>
		internal static List<KeyValuePair<FieldInfo, MappingFieldAttribute>> GetMappingFields(Type type)
		{
			var mappingFields = new List<KeyValuePair<FieldInfo, MappingFieldAttribute>>();
			for (Type aType = type; aType != null && aType != typeof(object); aType = aType.BaseType)
			{
				foreach (var field in aType.GetFields(FIELD_FLAGS))
				{
					// A derived class's field hides a base field mapped under the same key (RandomPickTextProto's lists over TextProto's strings).
					var attr = field.GetCustomAttribute<MappingFieldAttribute>();
					if (attr != null && !mappingFields.Exists(pair => pair.Value.Key == attr.Key))
						mappingFields.Add(new KeyValuePair<FieldInfo, MappingFieldAttribute>(field, attr));
				}
			}
			return mappingFields;
		}
		#endregion
	}
}
