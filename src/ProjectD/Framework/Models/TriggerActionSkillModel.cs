using Telreto.ProjectD.Content.Tables;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Models
{
    /// <summary>
    /// Base of the skills a character's trait sets off by itself when a trigger happens (its death,
    /// damage taken...). It is described by a trigger action skill proto instead of an action skill
    /// proto, and its stats come from the trigger action skill stat table.
    /// </summary>
    public class TriggerActionSkillModel : ActionSkillModel
    {
        private TriggerActionSkillProto _triggerActionSkillProto;

        public TriggerActionSkillModel() : base()
        {
        }

        public void BindTriggerActionSkillProto(TriggerActionSkillProto triggerActionSkillProto)
        {
            _triggerActionSkillProto = triggerActionSkillProto;
        }

        public ActionSkillTriggerType TriggerType
        {
            get { return _triggerActionSkillProto.TriggerType; }
        }

        public override string ActionSkillID
        {
            get
            {
                if (_triggerActionSkillProto == null)
                {
                    return string.Empty;
                }
                return _triggerActionSkillProto.TriggerActionSkillID;
            }
        }

        public override ElementalType ElementalType
        {
            get
            {
                if (_triggerActionSkillProto == null)
                {
                    return ElementalType.Normal;
                }
                return _triggerActionSkillProto.ElementalType;
            }
        }

        /// <summary>
        /// A trigger skill has no action skill proto or skill text to load, so it is ready once its
        /// proto is bound.
        /// </summary>
        public override bool TryPrepare()
        {
            _skillElementalProto = Managers.TableManager.Instance.SkillElementalTable.GetSkillElementalProto(ElementalType);
            return _triggerActionSkillProto != null;
        }

        /// <summary>
        /// Maps the skill's entry of the trigger action skill stat table; false when the table has
        /// none.
        /// </summary>
        protected override bool _TryGetSkillStat<StatType>(out StatType skillStat)
        {
            skillStat = StaticSingleton<TriggerActionSkillStatTable>.Instance.GetSkillStat<StatType>(ActionSkillID);
            return skillStat != null;
        }
    }
}
