/*
 * Integer status codes for API results: zero means success, small positive values name failure
 * kinds, -1000 means unknown.
 */
namespace Telreto.ProjectD.Framework.Api
{
    public class ApiState
    {
        public const int STATUS_OFFLINE_MODE_ERROR = 4;
        public const int STATUS_JSON_FORMAT_ERROR = 3;
        public const int STATUS_JSON_ERROR = 2;
        public const int STATUS_WWW_ERROR = 1;
        public const int STATUS_SUCCEED = 0;
        public const int STATUS_UNKNOWN_ERROR = -1000;
    }
}
