using System.Collections.Generic;
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Framework.Models
{
    /// <summary>
    /// Actor model of a titan. The titan ID picks its proto; the proto, bound once the titan's pool
    /// is ready, gives the animation types it plays.
    /// </summary>
    [ObjectMapper.Mappable]
    public class TitanModel : ActorModel
    {
        [ObjectMapper.MappingField("titan_id", ObjectMapper.MappingFieldOption.Required)]
        private string _titanID = string.Empty;

        private TitanProto _titanProto;

        public void BindTitanProto(TitanProto titanProto)
        {
            _titanProto = titanProto;
        }

        public string TitanID
        {
            get { return _titanID; }
        }

        /// <summary>
        /// The proto's animation data names, played in order; needs a bound proto.
        /// </summary>
        public List<string> AniTypeNames
        {
            get { return _titanProto.AniNames; }
        }

        public float WorldPositionX
        {
            get { return CurrentPosition.x; }
        }
    }
}
