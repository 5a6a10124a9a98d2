/*
 * Ways of encoding form data: automatic, URL-encoded, multipart or Unity.
 */
namespace BestHTTP.Forms
{
    public enum HTTPFormUsage
    {
        Automatic,
        UrlEncoded,
        Multipart,
        Unity,
    }
}
