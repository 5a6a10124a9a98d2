// Stands in for CryptoPlayerPrefs, the PlayerPrefs wrapper that stores typed values under keys mixed
// with a salt. Values are kept in UnityEngine.PlayerPrefs as written (a long as its decimal text);
// each stored key is a hash of the key and the salt, so it differs from the plain key.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class CryptoPlayerPrefs
{
	private static int _salt;

	public static void setSalt(int s)
	{
		_salt = s;
	}

	private static string _MixKey(string key)
	{
		byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(key + "_" + _salt.ToString(CultureInfo.InvariantCulture)));
		return Convert.ToHexString(hash);
	}

	public static bool HasKey(string key)
	{
		return PlayerPrefs.HasKey(_MixKey(key));
	}

	public static void DeleteKey(string key)
	{
		PlayerPrefs.DeleteKey(_MixKey(key));
	}

	public static void DeleteAll()
	{
		PlayerPrefs.DeleteAll();
	}

	public static void SetString(string key, string val)
	{
		PlayerPrefs.SetString(_MixKey(key), val);
	}

	public static string GetString(string key)
	{
		return GetString(key, string.Empty);
	}

	public static string GetString(string key, string defaultValue)
	{
		return PlayerPrefs.GetString(_MixKey(key), defaultValue);
	}

	public static void SetInt(string key, int val)
	{
		PlayerPrefs.SetInt(_MixKey(key), val);
	}

	public static int GetInt(string key)
	{
		return GetInt(key, 0);
	}

	public static int GetInt(string key, int defaultValue)
	{
		return PlayerPrefs.GetInt(_MixKey(key), defaultValue);
	}

	public static void SetFloat(string key, float val)
	{
		PlayerPrefs.SetFloat(_MixKey(key), val);
	}

	public static float GetFloat(string key)
	{
		return GetFloat(key, 0f);
	}

	public static float GetFloat(string key, float defaultValue)
	{
		return PlayerPrefs.GetFloat(_MixKey(key), defaultValue);
	}

	public static void SetLong(string key, long val)
	{
		PlayerPrefs.SetString(_MixKey(key), val.ToString(CultureInfo.InvariantCulture));
	}

	public static long GetLong(string key)
	{
		return GetLong(key, 0L);
	}

	public static long GetLong(string key, long defaultValue)
	{
		string mixedKey = _MixKey(key);
		if (PlayerPrefs.HasKey(mixedKey) == false)
		{
			return defaultValue;
		}

		return long.Parse(PlayerPrefs.GetString(mixedKey), CultureInfo.InvariantCulture);
	}
}
