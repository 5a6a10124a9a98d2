/*
 * Converts between typed values and plain collection data: marshalling turns a value into a
 * Hashtable or ArrayList, and unmarshalling builds a typed value from an IDictionary or IList. The
 * lookup methods find a handler by exact type first, then, for unmarshalling, by open generic
 * definition, then by base class or implemented interface. Collection and vector handlers call
 * back into the CollectionObjectMapper for each element or field, so nesting is handled by mutual
 * recursion with the mapper. When the input shape is wrong, a handler logs through the mapper and
 * returns null instead of throwing.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

namespace Telreto.ObjectMapper
{
  public static class MarshallTemplates
  {
    /// <summary>
    /// Registered marshaller functions table.
    /// </summary>
    static Dictionary<Type, MarshallFunc> _marshallFuncTable = new Dictionary<Type, MarshallFunc>()
    {
      { typeof(Vector2), new MarshallFunc(_MarshallVector2) },
      { typeof(Vector3), new MarshallFunc(_MarshallVector3) },
      { typeof(IList), new MarshallFunc(_MarshallIList) },
      { typeof(IDictionary), new MarshallFunc(_MarshallIDictionary) },

      { typeof(Rangef), new MarshallFunc(_MarshallRangef) },
      { typeof(Range2f), new MarshallFunc(_MarshallRange2f) },
      { typeof(HexCoord2), new MarshallFunc(_MarshallHexCoord2) },
    };

    /// <summary>
    /// Registered unmarshaller functions table.
    /// </summary>
    static Dictionary<Type, UnmarshallFunc> _unmarshallFuncTable = new Dictionary<Type, UnmarshallFunc>()
    {
      { typeof(Vector2), new UnmarshallFunc(_UnmarshallVector2) },
      { typeof(Vector3), new UnmarshallFunc(_UnmarshallVector3) },
      { typeof(IList), new UnmarshallFunc(_UnmarshallIList) },
      { typeof(IDictionary), new UnmarshallFunc(_UnmarshallIDictionary) },

      { typeof(Rangef), new UnmarshallFunc(_UnmarshallRangef) },
      { typeof(Range2f), new UnmarshallFunc(_UnmarshallRange2f) },
      { typeof(HexCoord2), new UnmarshallFunc(_UnmarshallHexCoord2) },
      
      { typeof(Nullable<>), new UnmarshallFunc(_UnmarshallNullable) },
    };

    /// <summary>
    /// _s the unmarshall nullable.
    /// </summary>
    /// <returns>The unmarshall nullable.</returns>
    /// <param name="mapper">Mapper.</param>
    /// <param name="type">Type.</param>
    /// <param name="obj">Object.</param>
    static object _UnmarshallNullable(CollectionObjectMapper mapper, Type type, object obj)
    {
      // for nullable, only primitive data is considered valid
      if (obj == null)
        return null;

      // For Nullable<int>, targetType is int. A boxed long 5 passes the IConvertible test and
      // becomes Convert.ChangeType(5L, int), giving 5. A struct target such as Vector2 fails the
      // primitive test and is logged.
      Type targetType = type.GetGenericArguments()[0];
      if (( targetType.IsPrimitive || targetType == typeof(string)
          || targetType == typeof(string) ) && (obj == null || obj is IConvertible))
        return Convert.ChangeType(obj, targetType);

      mapper.LogUnmarshallError(string.Format("{0} is not registered type.", type.Name), obj);
      return null;
    }

    /// <summary>
    /// _s the unmarshall I dictionary.
    /// </summary>
    /// <returns>The unmarshall I dictionary.</returns>
    /// <param name="mapper">Mapper.</param>
    /// <param name="type">Type.</param>
    /// <param name="obj">Object.</param>
    static object _UnmarshallIDictionary(CollectionObjectMapper mapper, Type type, object obj)
    {
      // A non-dictionary source is logged and yields null, so the caller receives null rather than
      // an empty dictionary.
      IDictionary srcDict = obj as IDictionary;
      if (srcDict == null)
      {
        mapper.LogUnmarshallError("Data format is not valid for IDictionary.", null);
        return null;
      }

      // Types that do not have exactly two generic arguments, such as Hashtable, fall back to
      // object for both keys and values, so entries pass through mapper.Unmarshall as object.
      Type[] genericTypes = type.GetGenericArguments();
      Type keyType = typeof(object);
      Type valueType = typeof(object);
      if (genericTypes.Length == 2)
      {
        keyType = genericTypes[0];
        valueType = genericTypes[1];
      }

      // The concrete type needs a parameterless constructor for Activator.CreateInstance.
      IDictionary realDict = Activator.CreateInstance(type) as IDictionary;
      foreach (var k in srcDict.Keys)
      {
        // A non-string key is pushed as null. The push and pop bracket both nested Unmarshall
        // calls, so the key stack stays balanced after each entry.
        mapper.PushKeyToKeyStack(k as string);

        object newKey = mapper.Unmarshall(keyType, k);
        object newValue = mapper.Unmarshall(valueType, srcDict[k]);
        // The indexer assignment means a later key that unmarshalls equal to an earlier one
        // overwrites it instead of throwing.
        realDict[newKey] = newValue;

        mapper.PopFromKeyStack();
      }
      return realDict;
    }

    /// <summary>
    /// Only reached for types that implement IDictionary. Keys are copied unchanged and only values
    /// are marshalled recursively. The result is always a Hashtable, whatever the source dictionary
    /// type.
    /// </summary>
    static object _MarshallIDictionary(CollectionObjectMapper mapper, object obj)
    {
      Hashtable newHash = new Hashtable();
      IDictionary dict = obj as IDictionary;
      foreach (var k in dict.Keys)
      {
        newHash[k] = mapper.Marshall(dict[k]);
      }

      return newHash;
    }

    static object _UnmarshallIList(CollectionObjectMapper mapper, Type type, object obj)
    {
      IList srcList = obj as IList;
      if (srcList == null)
      {
        mapper.LogUnmarshallError("Data format is not valid for IList.", null);
        return null;
      }

      // A non-generic list such as ArrayList has no generic arguments, so its elements are
      // unmarshalled as object. For List<float>, each element is unmarshalled as float.
      Type[] genericTypes = type.GetGenericArguments();
      Type elementType = null;
      if (genericTypes.Length == 0) elementType = typeof(object);
      else elementType = genericTypes[0];

      IList realList = Activator.CreateInstance(type) as IList;
      for (int i = 0; i < srcList.Count; ++i)
      {
        // The index is pushed for each element and popped after it, mirroring the dictionary key
        // handling.
        mapper.PushIndexToKeyStack(i);
        object newElement = mapper.Unmarshall(elementType, srcList[i]);
        realList.Add(newElement);
        mapper.PopFromKeyStack();
      }
      return realList;
    }

    /// <summary>
    /// Element order is kept, and each element goes back through mapper.Marshall, so nested vectors
    /// or lists are converted too.
    /// </summary>
    static object _MarshallIList(CollectionObjectMapper mapper, object obj)
    {
      ArrayList newArray = new ArrayList();
      IList list = obj as IList;
      foreach (var item in list)
      {
        newArray.Add(mapper.Marshall(item));
      }
      return newArray;
    }

    static object _UnmarshallVector2(CollectionObjectMapper mapper, Type type, object obj)
    {
      Vector2 v;
      v = new Vector2();

      // Convert Vector2 by list or dictionary
      // example:
      // [394, 44], { 'x' : 394, 'y' : 44 }
      if (obj is IDictionary)
      {
        IDictionary pairs = obj as IDictionary;
        v.x = (float)mapper.Unmarshall(typeof(float), pairs["x"]);
        v.y = (float)mapper.Unmarshall(typeof(float), pairs["y"]);
      }
      else if (obj is IList)
      {
        IList pairs = obj as IList;
        v.x = (float)mapper.Unmarshall(typeof(float), pairs[0]);
        v.y = (float)mapper.Unmarshall(typeof(float), pairs[1]);
      }
      else
      {
        mapper.LogUnmarshallError("Data format is not valid for Vector2.", null);
        return null;
      }
      return v;
    }

    /// <summary>
    /// Components are stored as raw floats rather than passed through mapper.Marshall, since they
    /// are already primitive. The dictionary form is always emitted, never the list form.
    /// </summary>
    static object _MarshallVector2(CollectionObjectMapper mapper, object obj)
    {
      Hashtable hash = new Hashtable();
      Vector2 v = (Vector2)obj;
      hash["x"] = v.x;
      hash["y"] = v.y;

      return hash;
    }

    static object _UnmarshallVector3(CollectionObjectMapper mapper, Type type, object obj)
    {
      Vector3 v;
      v = new Vector3();

      // Convert Vector3 by list or dictionary
      // example:
      // [-0.1, 123.4, -0.1], { 'x' : -0.1, 'y' : 123.4, 'z' : -0.1 }
      if (obj is IDictionary)
      {
        IDictionary pairs = obj as IDictionary;
        v.x = (float)mapper.Unmarshall(typeof(float), pairs["x"]);
        v.y = (float)mapper.Unmarshall(typeof(float), pairs["y"]);
        v.z = (float)mapper.Unmarshall(typeof(float), pairs["z"]);
      }
      else if (obj is IList)
      {
        IList pairs = obj as IList;
        v.x = (float)mapper.Unmarshall(typeof(float), pairs[0]);
        v.y = (float)mapper.Unmarshall(typeof(float), pairs[1]);
        v.z = (float)mapper.Unmarshall(typeof(float), pairs[2]);
      }
      else
      {
        mapper.LogUnmarshallError("Data format is not valid for Vector3.", null);
        return null;
      }

      return v;
    }

    static object _MarshallVector3(CollectionObjectMapper mapper, object obj)
    {
      Hashtable hash = new Hashtable();
      Vector3 v = (Vector3)obj;
      hash["x"] = v.x;
      hash["y"] = v.y;
      hash["z"] = v.z;

      return hash;
    }

    ///////////////////////////////////
    static object _UnmarshallRangef(CollectionObjectMapper mapper, Type type, object obj)
    {
      // Unlike the vectors, only the dictionary form with min and max keys is accepted, and list
      // input is logged.
      IDictionary pairs = obj as IDictionary;
      if (pairs == null)
      {
        mapper.LogUnmarshallError("Data format is not valid for Rangef.", null);
        return null;
      }

      Rangef r = new Rangef();

      // Both bounds are unmarshalled as float and unboxed, then set together through SetMinMax.
      r.SetMinMax((float)mapper.Unmarshall(typeof(float), pairs["min"]),
        (float)mapper.Unmarshall(typeof(float), pairs["max"]));

      return r;
    }

    static object _MarshallRangef(CollectionObjectMapper mapper, object obj)
    {
      Hashtable hash = new Hashtable();
      Rangef v = (Rangef)obj;
      hash["min"] = v.MinValue;
      hash["max"] = v.MaxValue;

      return hash;
    }

    static object _UnmarshallRange2f(CollectionObjectMapper mapper, Type type, object obj)
    {
      IDictionary pairs = obj as IDictionary;
      if (pairs == null)
      {
        mapper.LogUnmarshallError("Data format is not valid for Rangef.", null);
        return null;
      }

      Range2f r = new Range2f();

      // Arguments go to SetMinMax in the order min_x, min_y, max_x, max_y. The keys written by
      // _MarshallRange2f match the ones read here, so a marshalled value reads back to the same
      // four bounds.
      r.SetMinMax((float)mapper.Unmarshall(typeof(float), pairs["min_x"]),
        (float)mapper.Unmarshall(typeof(float), pairs["min_y"])
        , (float)mapper.Unmarshall(typeof(float), pairs["max_x"])
        , (float)mapper.Unmarshall(typeof(float), pairs["max_y"]));

      return r;
    }

    static object _MarshallRange2f(CollectionObjectMapper mapper, object obj)
    {
      Hashtable hash = new Hashtable();
      Range2f v = (Range2f)obj;
      hash["min_x"] = v.MinX;
      hash["min_y"] = v.MinY;
      hash["max_x"] = v.MaxX;
      hash["max_y"] = v.MaxY;

      return hash;
    }

    static object _UnmarshallHexCoord2(CollectionObjectMapper mapper, Type type, object obj)
    {
      IDictionary pairs = obj as IDictionary;
      if (pairs == null)
      {
        mapper.LogUnmarshallError("Data format is not valid for HexCoord2.", null);
        return null;
      }

      // Each coordinate is unmarshalled as int and unboxed before construction, so {x: 3, y: -2}
      // becomes HexCoord2(3, -2).
      return new HexCoord2((int)mapper.Unmarshall(typeof(int), pairs["x"]), (int)mapper.Unmarshall(typeof(int), pairs["y"]));
    }

    /// <summary>
    /// Writes X and Y under the lowercase keys that _UnmarshallHexCoord2 reads.
    /// </summary>
    static object _MarshallHexCoord2(CollectionObjectMapper mapper, object obj)
    {
      Hashtable hash = new Hashtable();
      HexCoord2 v = (HexCoord2)obj;
      hash["x"] = v.X;
      hash["y"] = v.Y;

      return hash;
    }

    /// <summary>
    /// Determines whether there is a registered marshaller function table for the specified type.
    /// </summary>
    /// <returns><c>true</c> if there is registered marshaller function table for the specified type; otherwise, <c>false</c>.</returns>
    /// <param name="type">Type.</param>
    public static bool IsMarshallFuncRegistered(Type type)
    {
      return GetRegisteredMarshallFunc(type) != null;
    }

    public static MarshallFunc GetRegisteredMarshallFunc(Type type)
    {
      // An exact match wins before any inheritance search.
      bool matched = _marshallFuncTable.ContainsKey(type);
      if (matched)
      {
        return _marshallFuncTable[type];
      }
      else
      {
        // searching from inherited function table
        Type registeredType = null;
        // The first key that matches ends the search, so a type that implements several registered
        // interfaces gets whichever one the dictionary enumerates first. Struct keys are neither
        // classes nor interfaces, so they are skipped here.
        foreach (var aType in _marshallFuncTable.Keys)
        {
          if (aType.IsClass == true)
          {
            if (type.IsSubclassOf(aType) == true)
            {
              registeredType = aType;
              break;
            }
          }
          else if (aType.IsInterface == true)
          {
            // GetInterface searches by simple name, and comparing the result to aType rejects a
            // same-named interface from another namespace. For List<int>, looking up IList returns
            // the non-generic System.Collections.IList, which is equal to the key.
            Type iType = type.GetInterface(aType.Name);
            if (iType == aType)
            {
              registeredType = aType;
              break;
            }
          }
        }

        if (registeredType != null)
        {
          return _marshallFuncTable[registeredType];
        }
      }

      return null;
    }

    /// <summary>
    /// Determines whether there is a registered unmarshaller function table for the specified type.
    /// </summary>
    /// <returns><c>true</c> if there is registered unmarshaller function table for the specified type; otherwise, <c>false</c>.</returns>
    /// <param name="type">Type.</param>
    public static bool IsUnmarshallFuncRegistered(Type type)
    {
      return GetRegisteredUnmarshallFunc(type) != null;
    }

    public static UnmarshallFunc GetRegisteredUnmarshallFunc(Type type)
    {
      bool matched = _unmarshallFuncTable.ContainsKey(type);
      if (matched)
      {
        return _unmarshallFuncTable[type];
      }
      else
      {
        // A constructed generic is mapped to its open definition, so Nullable<int> finds the
        // Nullable<> entry. List<int> does not find List<> here and instead falls through to the
        // interface search, which gives IList.
        if ( type.IsGenericType == true )
        {
          Type newType = type.GetGenericTypeDefinition();
          if ( _unmarshallFuncTable.ContainsKey(newType))
          {
            return _unmarshallFuncTable[newType];
          }
        }

        Type registeredType = null;
        // Same inheritance search as the marshaller lookup, run only after both the exact and
        // generic definition checks have missed.
        foreach (var aType in _unmarshallFuncTable.Keys)
        {
          if (aType.IsClass == true)
          {
            if (type.IsSubclassOf(aType))
            {
              registeredType = aType;
              break;
            }
          }
          else if (aType.IsInterface == true)
          {
            Type iType = type.GetInterface(aType.Name);
            if (iType == aType)
            {
              registeredType = aType;
              break;
            }
          }
        }

        if (registeredType != null)
        {
          return _unmarshallFuncTable[registeredType];
        }
      }

      // Null means no handler for this type, which is also how IsUnmarshallFuncRegistered reports
      // false.
      return null;
    }
  }
}
