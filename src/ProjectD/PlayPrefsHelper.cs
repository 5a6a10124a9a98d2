/*
 * Stores strings, string lists and bools in CryptoPlayerPrefs, which every method here reads and
 * writes. Lists are kept as one string joined with the '|' separator and split apart again on
 * read.
 */
using System.Collections.Generic;
using System.Text;

namespace Telreto.ProjectD
{
    public class PlayPrefsHelper
    {
        public const char LIST_SEPERATOR_CHAR = '|';

        public static void SetString(string key, string value)
        {
            CryptoPlayerPrefs.SetString(key, value);
        }

        public static bool TryGetString(string key, out string value)
        {
            if (CryptoPlayerPrefs.HasKey(key))
            {
                value = CryptoPlayerPrefs.GetString(key);
                return true;
            }

            // A missing key yields an empty string with false.
            value = string.Empty;
            return false;
        }

        public static void SetStringList(string key, List<string> values)
        {
            var builder = new StringBuilder();
            if (values != null)
            {
                foreach (var value in values)
                {
                    // The separator goes in only once the builder holds text, so leading empty
                    // entries vanish: ["", "a"] is stored as "a". A value containing '|' reads
                    // back as two entries.
                    if (builder.Length != 0)
                    {
                        builder.Append(LIST_SEPERATOR_CHAR);
                    }

                    builder.Append(value);
                }
            }

            // A null or empty list stores an empty string.
            SetString(key, builder.ToString());
        }

        public static List<string> GetStringList(string key)
        {
            var list = new List<string>();
            var value = string.Empty;

            if (TryGetString(key, out value) && value.Length != 0)
            {
                // An empty stored string reads back as an empty list.
                list.AddRange(value.Split(LIST_SEPERATOR_CHAR));
            }

            return list;
        }

        public static void SetBool(string key, bool value)
        {
            CryptoPlayerPrefs.SetInt(key, value ? 1 : 0);
        }

        public static bool GetBool(string key, bool defaultValue = false)
        {
            if (!CryptoPlayerPrefs.HasKey(key))
            {
                return defaultValue;
            }

            // Stored as 1 or 0; any nonzero stored int reads as true, and a missing key has
            // already returned defaultValue.
            var value = CryptoPlayerPrefs.GetInt(key, 0);
            return value == 0 ? false : true;
        }
    }
}
