using System.Collections.Generic;

namespace Telreto.ProjectD
{
    public static class CollectionHelper
    {
        /// <summary>
        /// Typed lookup in a parsed JSON dictionary: false when the key is missing or its value is
        /// not a T, and the output is then default(T).
        /// </summary>
        public static bool TryGetValue<T>(Dictionary<string, object> dict, string key, out T value)
        {
            object found;
            if (dict.TryGetValue(key, out found) && found is T)
            {
                value = (T)found;
                return true;
            }

            value = default(T);
            return false;
        }
    }
}
