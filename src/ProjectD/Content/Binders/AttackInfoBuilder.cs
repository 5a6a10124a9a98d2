/*
 * Builds an AttackInfo by chaining: the constructor creates the instance with its required values,
 * each setter changes it and returns the builder, and Build hands back that same instance. Build
 * makes no copy, so a setter called after Build still changes the object already returned.
 */
using Telreto.ProjectD.Content.Types;

namespace Telreto.ProjectD.Content.Binders
{
    /// <summary>
    /// 공격정보 클래스의 체이닝 패턴 구현
    /// </summary>
    public class AttackInfoBuilder
    {
        private AttackInfo _attackInfo;

        public AttackInfoBuilder(AttackType attackType, float damage, float knockbackRatio, int lineNum)
        {
            _attackInfo = new AttackInfo(attackType, damage, knockbackRatio, lineNum);
        }

        public AttackInfoBuilder SetHitEffect(string effectID)
        {
            _attackInfo.SetHitEffectID(effectID);
            return this;
        }

        public AttackInfoBuilder SetJumpForce(float jumpForce)
        {
            _attackInfo.SetJumpForce(jumpForce);
            return this;
        }

        public AttackInfoBuilder DisableCombo()
        {
            _attackInfo.SetComboEnable(false);
            return this;
        }

        public AttackInfo Build()
        {
            return _attackInfo;
        }

    }
}
