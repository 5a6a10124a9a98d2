/*
 * Holds one area-of-effect definition mapped from data: its ID, shape type, area size, effect
 * interval and team filters. Every field is marked required, so each must be present in the source
 * data.
 */
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Protos
{
    [Mappable]
    public class AoeProto
    {
        public AoeProto() { }

        [MappingField("aoe_id", MappingFieldOption.Required)]
        private string _aoeID = string.Empty;
        [MappingField("aoe_type", MappingFieldOption.Required)]
        private AoeType _aoeType;
        [MappingField("area_size", MappingFieldOption.Required)]
        private int _areaSize;
        [MappingField("effect_gap", MappingFieldOption.Required)]
        private float _effectGap;
        /// <summary>
        /// Together with the flag below, this decides whether allies or enemies inside the area are
        /// skipped.
        /// </summary>
        [MappingField("is_ignore_same_team", MappingFieldOption.Required)]
        private bool _isIgnoreSameTeam;
        [MappingField("is_ignore_enemy", MappingFieldOption.Required)]
        private bool _isIgnoreEnemy;

        public string AoeID { get { return _aoeID; } }
        public string EffectID { get { return _aoeID; } }
        public AoeType AoeType { get { return _aoeType; } }
        public int AreaSize { get { return _areaSize; } }
        public float EffectGap { get { return _effectGap; } }
        public bool IsIgnoreSameTeam { get { return _isIgnoreSameTeam; } }
        public bool IsIgnoreEnemy { get { return _isIgnoreEnemy; } }
    
    }
}
