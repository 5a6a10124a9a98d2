/*
 * Authentication schemes: Basic, Digest, and Unknown as the zero value.
 */
namespace BestHTTP.Authentication
{
    public enum AuthenticationTypes
    {
        Unknown,
        Basic,
        Digest,
    }
}
