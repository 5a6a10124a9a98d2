/*
 * Stat block filled by the object mapper for an earthquake skill, holding a confuse duration and
 * an optional condition ID, duration and affect value. Every field is optional, so missing keys
 * leave the defaults: 0 for the numbers and an empty condition ID.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Telreto.ProjectD.Framework.Models
{
    [ObjectMapper.Mappable]
    public class EarthquakeSkillStat
    {
        [ObjectMapper.MappingField("confuse_duration", ObjectMapper.MappingFieldOption.Optional)]
        public float ConfuseDuration;
      
        [ObjectMapper.MappingField("condition_id", ObjectMapper.MappingFieldOption.Optional)]
        public string ConditionID = string.Empty;
      
        [ObjectMapper.MappingField("condition_duration", ObjectMapper.MappingFieldOption.Optional)]
        public float ConditionDuration;
      
        [ObjectMapper.MappingField("condition_affect_value", ObjectMapper.MappingFieldOption.Optional)]
        public float ConditionAffectValue;
    }
}
