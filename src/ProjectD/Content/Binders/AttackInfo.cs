/*
 * Holds one attack's values: its type, damage, knockback ratio, line number, knockback jump force,
 * combo flag and hit-effect ID. The constructor sets the four given values and then fills the rest
 * with defaults. Public setters can later overwrite everything except the type, which only the
 * constructor sets. AttackInfoBuilder wraps this constructor so callers can chain the optional
 * settings.
 */
using UnityEngine;

using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Configs;

namespace Telreto.ProjectD.Content.Binders
{
    /// <summary>
    /// 공격값 값을 보유하는 클래스
    /// </summary>
    public class AttackInfo
    {

        public AttackInfo(AttackType type, float damage, float knockbackRatio, int lineNum)
        {

            AttackType = type;
            AttackDamage = damage;
            KnockbackRatio = knockbackRatio;
            LineNum = lineNum;

            // Init
            SetHitEffectID(RunConfig.DEFAULT_HIT_EFFECT);
            SetComboEnable(true);
            SetJumpForce(10);

        }
        

        #region Properties

        public AttackType AttackType
        {
            get; private set;
        }

        public float AttackDamage
        {
            get; private set;
        }

        public float KnockbackRatio
        {
            get; private set;
        }

        public float KnockbackJumpForce
        {
            get; private set;
        }

        public int LineNum
        {
            get; private set;
        }

        public bool UseCombo
        {
            get; private set;
        }

        public string HitEffectID
        {
            get; private set;
        }

        #endregion


        #region Setter

        public void SetDamage(float damage)
        {
            AttackDamage = damage;
        }

        public void SetKnockbackRatio(float ratio)
        {
            KnockbackRatio = ratio;
        }

        public void SetLineNum(int lineNum)
        {
            LineNum = lineNum;
        }

        public void SetHitEffectID(string hitEffectID)
        {
            HitEffectID = hitEffectID;
        }

        public void SetJumpForce(float jumpForce)
        {
            KnockbackJumpForce = jumpForce;
        }

        public void SetComboEnable(bool comboEnable)
        {
            UseCombo = comboEnable;
        }
        #endregion

    }
}
