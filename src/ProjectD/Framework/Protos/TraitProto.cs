/*
 * Data a trait refers to: an immunity type, an effect value, a target selection rule, a triggered
 * skill ID and a condition ID, all optional. EmptyTrait hands out one shared instance with default
 * values, and ToString prints the fields in a readable form.
 */
namespace Telreto.ProjectD.Framework.Protos
{
    using Telreto.ObjectMapper;
    using Telreto.ProjectD.Framework.Types;

    /// <summary>
    /// Immune Effecter 참조용 데이타 클래스
    /// </summary>
    [Mappable]
    public class TraitProto
    {
        /// <summary>
        /// Created on the first read of EmptyTrait and reused after that.
        /// </summary>
        private static TraitProto _emptyTrait = null;

        [MappingField("immune_type", MappingFieldOption.Optional)]
        public ImmuneType ImmuneType;

        [MappingField("trait_affect_value", MappingFieldOption.Optional)]
        public float TraitConditionAffectValue;

        /// <summary>
        /// Defaults to NONE when the data leaves it out.
        /// </summary>
        [MappingField("target_select_rule", MappingFieldOption.Optional)]
        public TargetSelectRule TargetSelectRule = TargetSelectRule.NONE;

        [MappingField("trigger_action_skill_id", MappingFieldOption.Optional)]
        public string TriggerActionSkillID = string.Empty;

        [MappingField("trait_condition_id", MappingFieldOption.Optional)]
        public string TraitConditionID = string.Empty;

        public static TraitProto EmptyTrait
        {
            get
            {
                if (_emptyTrait == null)
                {
                    _emptyTrait = new TraitProto();
                }

                return _emptyTrait;
            }
        }

        /// <summary>
        /// Puts four fields on separate lines; TraitConditionAffectValue is not included.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "IMMUNE:{0}\nTARGET_SELECT:{1}\nTRIGGER_SKILL_ID:{2}\nCONDITION_ID:{3}",
                this.ImmuneType, this.TargetSelectRule, this.TriggerActionSkillID, this.TraitConditionID
            );
        }
    }
}
