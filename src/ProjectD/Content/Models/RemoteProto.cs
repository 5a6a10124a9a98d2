/*
 * Mapped record pairing a download URL with a numeric proto version, exposed as public fields.
 */
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Content.Models
{
    [Mappable]
    public class RemoteProto : Document
    {
        [MappingField("download_url", MappingFieldOption.Required)]
        public string DownloadUrl;

        [MappingField("proto_ver", MappingFieldOption.Required)]
        public long ProtoVersion;
    }
}
