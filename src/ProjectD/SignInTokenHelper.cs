/*
 * Saves, reads and deletes a sign-in token in CryptoPlayerPrefs under a key that ends with the
 * current ApiManager server key, so each server keeps its own token.
 */
using Telreto.ProjectD.Framework.Api;

namespace Telreto.ProjectD
{
    public class SignInTokenHelper
    {
        private const string SIGNIN_TOKEN_KEY = "signin_token";

        public static bool HasToken()
        {
            var key = _GetKey();

            return CryptoPlayerPrefs.HasKey(key);
        }

        public static bool TryGetToken(out string outToken)
        {
            outToken = string.Empty;
            // A missing token returns false with outToken left empty.
            if (HasToken() == false)
            {
                return false;
            }

            outToken = CryptoPlayerPrefs.GetString(_GetKey(), string.Empty);
            return true;
        }

        public static void SaveToken(string token)
        {
            CryptoPlayerPrefs.SetString(_GetKey(), token);
        }

        public static void DeleteToken()
        {
            CryptoPlayerPrefs.DeleteKey(_GetKey());
        }

        /// <summary>
        /// ApiManager.Instance must be available whenever any of these methods runs.
        /// </summary>
        private static string _GetKey()
        {
            return SIGNIN_TOKEN_KEY + ApiManager.Instance.ServerKey;
        }
    }
}
