/*
 * Describes a JSON-RPC style reply as mapped objects. The envelope carries the protocol tag and
 * request ID, plus either a result or an error part. Every field is optional, so whatever the
 * reply omits keeps the default set here.
 */
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Framework.Protos
{

    [Mappable]
    public class ApiResponseProto
    {
        public ApiResponseProto() { }

        [MappingField("jsonrpc", MappingFieldOption.Optional)]
        public string JsonRpc = string.Empty;
        [MappingField("id", MappingFieldOption.Optional)]
        public string ApiID = string.Empty;
        [MappingField("result", MappingFieldOption.Optional)]
        public ApiResultResponse Result;
        [MappingField("error", MappingFieldOption.Optional)]
        public ApiErrorResponse Error;
    }

    [Mappable]
    public class ApiErrorResponse
    {
        public ApiErrorResponse() { }

        /// <summary>
        /// Stays -1000 when the error object has no "code" entry.
        /// </summary>
        [MappingField("code", MappingFieldOption.Optional)]
        public int Code = -1000;
        [MappingField("message", MappingFieldOption.Optional)]
        public string Message = string.Empty;
    }

    [Mappable]
    public class ApiResultResponse
    {
        public ApiResultResponse() { }

        /// <summary>
        /// Both payload fields are mapped as plain object, so their structure is not fixed by this
        /// class.
        /// </summary>
        [MappingField("data", MappingFieldOption.Optional)]
        public object Data = null;
        [MappingField("rpc", MappingFieldOption.Optional)]
        public object Rpc = null;
    }

}
