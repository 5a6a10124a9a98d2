/*
 * Computes the damage of one hit from a giver character. The constructor reads the giver's attack
 * or mind point and critical chance once, and the setters adjust scales, type and flags. Generate
 * then rolls the critical and stores the result in TotalGiverDamage. All setters must run before
 * Generate, because it reads DamageType and the scales at that moment. Knock-back, dodge and
 * element values are only carried on the model for whatever consumes it.
 */
using UnityEngine;

using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Models
{
    public class DamageModel
    {
        private CharacterModel _giverModel;
        private float _criticalProb;
        private float _skillDamage;
        private float _attackPoint;
        private float _criticalScaleAdd;
        private float _attackScale = 1f;
        private float _defaultAttackScale = 1f;
        private float _totalMultiplier = 1f;
        private int _totalAOETic = 1;

        private const float _CRITICAL_BASE_RATIO_FACTOR = 1.5f;

        /// <summary>
        /// useMindPoint picks MindPoint instead of AttackPoint as the base. Both floats are read
        /// once here, so later changes on the giver do not reach this model.
        /// </summary>
        public DamageModel(float skillDamage, CharacterModel giver, bool useMindPoint = false)
        {
            _skillDamage = skillDamage;
            _giverModel = giver;

            if (!useMindPoint)
            {
                _attackPoint = _giverModel.AttackPoint;
            }
            else
            {
                _attackPoint = _giverModel.MindPoint;
            }

            _criticalProb = _giverModel.CriticalProb;
        }

        public CharacterModel GiverModel
        {
            get
            {
                return _giverModel;
            }
        }

        public void SetDefaulAttackScale(float scale)
        {
            _defaultAttackScale = scale;
        }

        public void SetAttackScale(float attackScale)
        {
            _attackScale = attackScale;
        }

        public void SetDamageType(DamageType damageType)
        {
            DamageType = damageType;
        }

        public void SetElementalType(ElementalType elementalType)
        {
            ElementalType = elementalType;
        }

        /// <summary>
        /// A range of exactly 0 turns knock-back off and leaves KnockBackFrom and KnockBackRange at
        /// their earlier values. Any other range, negative included, turns it on.
        /// </summary>
        public void SetKnockBack(Vector3 from, float range)
        {
            if (range != 0f)
            {
                KnockBack = true;
                KnockBackFrom = from;
                KnockBackRange = range;
            }
            else
            {
                KnockBack = false;
            }
        }

        public void SetIgnoreDodge(bool ignoreDodge)
        {
            IgnoreDodge = ignoreDodge;
        }

        /// <summary>
        /// Unlike the value taken from the giver in the constructor, a probability set here is
        /// clamped to 0..1.
        /// </summary>
        public void SetCriticalProb(float criticalProb)
        {
            _criticalProb = Mathf.Clamp(criticalProb, 0f, 1f);
        }

        public void SetTotalAOETic(int totalTic)
        {
            _totalAOETic = totalTic;
        }

        public void SetTotalMultiplier(float multiplier)
        {
            _totalMultiplier = multiplier;
        }

        public float TotalGiverDamage { get; private set; }
        public DamageType DamageType { get; private set; }
        public ElementalType ElementalType { get; private set; }
        public bool IsCritical { get; private set; }
        public bool KnockBack { get; private set; }
        public Vector3 KnockBackFrom { get; private set; }
        public float KnockBackRange { get; private set; }
        public bool IgnoreDodge { get; private set; }
        public bool IgnoreDefence { get; private set; }


        /// <summary>
        /// Only Default and SkillDamage roll a critical. Other types keep IsCritical at its earlier
        /// value, which is false on a fresh model. With no giver nothing is computed, and
        /// TotalGiverDamage keeps its previous value.
        /// </summary>
        public void Generate()
        {
            if (_giverModel == null)
            {
                return;
            }

            if (DamageType == DamageType.Default
                || DamageType == DamageType.SkillDamage)
            {
                // Random.value lies in 0..1, so a probability of 1 or more always gives a
                // critical.
                IsCritical = Random.value <= _criticalProb ? true : false;
            }

            TotalGiverDamage = _GetTotalDamage();
        }

        /// <summary>
        /// Worked example for AOEDamage: attack 100, attack scale 1.2, skill damage 20 and 4 tics
        /// give 100×1.2+20 = 140, then /4 = 35. Noise of ±1% puts it between 34.65 and 35.35, a
        /// critical multiplies it by 1.5, and it is finally multiplied by _totalMultiplier. Any
        /// DamageType outside the three cases keeps the raw base point.
        /// </summary>
        private float _GetTotalDamage()
        {
            float easyDamage = _attackPoint;

            // 치명타 데미지 배율
            float totalCriticalDamageRatio = _CRITICAL_BASE_RATIO_FACTOR + _criticalScaleAdd;

            switch (DamageType)
            {
                case DamageType.Default:
                    {
                        easyDamage *= _defaultAttackScale;
                        break;
                    }
                case DamageType.SkillDamage:
                    {
                        easyDamage *= _attackScale;
                        easyDamage += _skillDamage;
                        break;
                    }
                case DamageType.AOEDamage:
                    {
                        easyDamage *= _attackScale;
                        easyDamage += _skillDamage;
                        // A tic count of 0 makes this a float division by zero, which gives
                        // infinity.
                        easyDamage /= _totalAOETic; // 사거리 내 타격 가능한 횟수로 나눠준다

                        float randomScale = Random.Range(-0.01f, 0.01f);
                        easyDamage += easyDamage * randomScale;
                        break;
                    }
            }

            if (IsCritical)
            {
                easyDamage *= totalCriticalDamageRatio;
            }

            return easyDamage * _totalMultiplier;
        }
    }
}
