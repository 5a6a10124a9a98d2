/*
 * Describes a titan's display data: sort order, ID, Spine file, animation names, body scale,
 * starting position, icon and layer name. Missing optional fields keep their initializer values.
 * Spine and icon names are turned into full paths through AppConfig on every read.
 */
namespace Telreto.ProjectD.Framework.Protos
{
    using System.Collections.Generic;
    using Telreto.ObjectMapper;
    using UnityEngine;
    using Telreto.ProjectD.Framework.Configs;
    using Telreto.ProjectD.Framework.Types;

    [Mappable]
    public class TitanProto
    {
        /// <summary>
        /// Optional; 0 when absent.
        /// </summary>
        [MappingField("sort_order", MappingFieldOption.Optional)]
        private int _sortOrder = 0;

        [MappingField("titan_id", MappingFieldOption.Required)]
        public string TitanID = "dragon_head";

        [MappingField("spine_file_name", MappingFieldOption.Required)]
        private string _spineFileName = "dragon_head";

        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        [MappingField("spine_ani_data_names", MappingFieldOption.Required)]
        public List<string> AniNames = new List<string>();

        [MappingField("body_scale", MappingFieldOption.Required)]
        private Vector3 _bodyScale = Vector3.one;

        [MappingField("init_pos", MappingFieldOption.Required)]
        private Vector3 _initPos = Vector3.zero;

        /// <summary>
        /// Optional; the initializer name is used when absent and goes through the same path lookup
        /// as a mapped one.
        /// </summary>
        [MappingField("icon_file_name", MappingFieldOption.Optional)]
        private string _iconFileName = "mask_itemthumb";

        /// <summary>
        /// Optional; read through ParentLayerName and keeps its initializer value when absent.
        /// </summary>
        [MappingField("layer_name", MappingFieldOption.Optional)]
        private string _layerName = "Titan01";

        public string ParentLayerName
        {
            get { return _layerName; }
        }

        /// <summary>
        /// AppConfig builds the path on every access, not once at mapping time.
        /// </summary>
        public string SpineFilePath
        {
            get
            {
                return StaticSingleton<AppConfig>.Instance.GetSpinePath(_spineFileName);
            }
        }

        public Vector3 InitPos
        {
            get { return _initPos; }
        }

        public Vector3 BodyScale
        {
            get { return _bodyScale; }
        }

        public int SortOrder
        {
            get { return _sortOrder; }
        }

        public string IconFilePath
        {
            get
            {
                return StaticSingleton<AppConfig>.Instance.GetCharIconPath(_iconFileName);
            }
        }
    }
}
