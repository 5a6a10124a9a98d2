/*
 * Reads and writes per-user settings in player prefs, keyed by the name of a UserSetting or
 * ContentsType value. The bool and string setters first read the current value. They write, and
 * raise a ConfigChanged event through EventManager, only when the new value differs, so listeners
 * hear only of real changes. Floats go through CryptoPlayerPrefs instead and raise no event. The
 * content-viewed flags are written without any event.
 */
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Content.Types;

namespace Telreto.ProjectD.Framework.Configs
{
    public class UserConfig
    {
        public static void Set(UserSetting settingKey, bool value)
        {
            // The comparison uses Get's default of false. Setting false on a key that was never
            // stored therefore writes nothing and raises no event, and Get still reads false
            // afterwards.
            bool isValueChanged = Get(settingKey) != value;
            if (isValueChanged)
            {
                // The key is the enum member's name, so renaming a member leaves its stored value
                // under the old name.
                PlayPrefsHelper.SetBool(settingKey.ToString(), value);

                EventManager.RaiseEvent(new ConfigChanged(settingKey));
            }
        }

        public static bool Get(UserSetting settingKey, bool defaultValue = false)
        {
            return PlayPrefsHelper.GetBool(settingKey.ToString(), defaultValue);
        }

        public static void SetFloat(UserSetting settingKey, float value)
        {
            CryptoPlayerPrefs.SetFloat(settingKey.ToString(), value);
        }

        public static float GetFloat(UserSetting settingKey, float defaultValue = 0f)
        {
            return CryptoPlayerPrefs.GetFloat(settingKey.ToString(), defaultValue);
        }

        public static void SetString(UserSetting settingKey, string value)
        {
            string currString = GetString(settingKey);
            if (currString != value)
            {
                PlayPrefsHelper.SetString(settingKey.ToString(), value);

                EventManager.RaiseEvent(new ConfigChanged(settingKey));
            }
        }

        public static string GetString(UserSetting settingKey)
        {
            string outString = string.Empty;
            // Both branches return whatever TryGetString wrote to the out value, whether or not
            // the key was found.
            if (PlayPrefsHelper.TryGetString(settingKey.ToString(), out outString))
            {
                return outString;
            }

            return outString;
        }

        public static void SetContentsViewed(ContentsType contentType, bool value)
        {
            // Keys are built per content type, e.g. a member named X is stored under
            // CONTENT_X_VIEWED. This format must match the one in GetContentsViewed, or reads and
            // writes use different keys.
            string settingKey = string.Format("CONTENT_{0}_VIEWED", contentType.ToString());
            bool before = PlayPrefsHelper.GetBool(settingKey);
            bool isValueChanged = before != value;
            if (isValueChanged)
            {
                PlayPrefsHelper.SetBool(settingKey, value);
            }
        }

        public static bool GetContentsViewed(ContentsType contentType)
        {
            string settingKey = string.Format("CONTENT_{0}_VIEWED", contentType.ToString());
            return PlayPrefsHelper.GetBool(settingKey, false);
        }      
    }
}
