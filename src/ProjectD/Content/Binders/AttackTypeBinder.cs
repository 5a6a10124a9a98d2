/*
 * A behaviour that carries attack data for its object: an AttackInfo and, for skill attacks, the
 * RunnerSkillProto behind it.
 */
using UnityEngine;

using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework;

using Spine.Unity;

namespace Telreto.ProjectD.Content.Binders
{
	public class AttackTypeBinder : BaseBehaviour 
    {
        public AttackInfo AttackInfo { get; private set; }
        public RunnerSkillProto SkillProto { get; private set; }

        /// <summary>
        /// This form clears SkillProto, so a skill bound earlier does not stay attached to a plain
        /// attack.
        /// </summary>
        public void BindAttackInfo(AttackInfo attackInfo)
        {
            AttackInfo = attackInfo;
            SkillProto = null;
        }

        public void BindAttackInfo(AttackInfo attackInfo, RunnerSkillProto skillProto)
        {
            AttackInfo = attackInfo;
            SkillProto = skillProto;
        }

	}
}
