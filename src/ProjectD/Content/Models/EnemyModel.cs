/*
 * Tracks one enemy's hit points, combo count and how it was finished, and turns these into a score
 * and a bonus. Damage goes through DecreaseHp, which lessens it by a defense rate for normal or
 * skill hits and flags a one-hit kill from full health. Damage and combo changes each refresh the
 * matching bound views. The score is doubled for a skill finish or a one-hit kill and otherwise
 * gets one extra multiplier step at the combo cap.
 */
using Telreto.ProjectD.Content.Configs;
using Telreto.ProjectD.Content.Protos;
using UnityEngine;

namespace Telreto.ProjectD.Content.Models
{
    public class EnemyModel : Document
    {
        /// <summary>
        /// Starts at full HP with no combo, then refreshes both views; the HP gauge stays hidden at
        /// full health.
        /// </summary>
        public EnemyModel(EnemyProto protoData)
        {
            _maxHp = protoData.MaxHp;
            _curHP = protoData.MaxHp;
            _defaultScore = protoData.Score;
            _curCombo = 0;
            _isOneKilled = false;
            _isSkilled = false;

            TrySyncAttrUIViews("HpGauge");
            TrySyncAttrUIViews("Combo");
        }

        public bool IsEmptyHp
        {
            get
            {
                return _curHP <= 0f;
            }
        }

        /// <summary>
        /// The raw combo is clamped to 1 through 5, so a fresh enemy with combo 0 still scores as
        /// combo 1.
        /// </summary>
        public int Combo
        {
            get
            {
                return Mathf.Clamp(_curCombo, 1, 5);
            }
        }

        /// <summary>
        /// Tests the raw count, so any combo of 5 or more counts as capped.
        /// </summary>
        public bool IsMaxCombo
        {
            get
            {
                return _curCombo >= 5;
            }
        }

        public bool IsOneKill
        {
            get
            {
                return _isOneKilled;
            }
        }

        public int DefaultScore
        {
            get
            {
                return _defaultScore;
            }
        }

        public bool IsPunished
        {
            get
            {
                return _isSkilled;
            }
        }

        /// <summary>
        /// Uses the same multiplier that CurScore applies to the default score.
        /// </summary>
        public int Bonus
        {
            get
            {
                if (_isSkilled == true)
                {
                    return Combo * 2;
                }

                if (_isOneKilled == true)
                {
                    return Combo * 2;
                }

                if (IsMaxCombo)
                {
                    return Combo + 1;
                }

                return Combo;
            }
        }

        /// <summary>
        /// With a default score of 10, combo 3 gives 30, or 60 if the last hit was a skill or a
        /// one-hit kill; a raw combo of 5 or more gives 10 × (5 + 1) = 60. The skill and one-kill
        /// cases are checked before the cap, so a skill finish at combo 5 gives 100.
        /// </summary>
        public int CurScore
        {
            get
            {
                if (_isSkilled == true)
                {
                    return (_defaultScore * Combo) * 2;
                }

                if (_isOneKilled == true)
                {
                    return (_defaultScore * Combo) * 2;
                }

                if (IsMaxCombo)
                {
                    return _defaultScore * (Combo + 1);
                }

                return _defaultScore * Combo;
            }
        }

        // 체력바
        private float _maxHp = 0f;
        private float _curHP = 0f;

        // 스코어
        private int _defaultScore = 0;

        // 콤보
        private int _curCombo = 0;

        // 한방 퀘스트를 완료했는가? (맥스밸류만큼 한번에 hp가 달았느냐?)
        private bool _isOneKilled = false;

        // 페널티 받았는가?
        private bool _isSkilled = false;

        // defense Rate
        private float _attackDefenseRate = 0f;
        private float _skillDefenseRate = 0;

        /// <summary>
        /// The defense rate is the fraction of the hit that is absorbed: with a rate of 0.25 a hit
        /// of 40 removes 30, and with 0 it removes all 40. HP is not floored at 0.
        /// </summary>
        public void DecreaseHp(float hpDelta, bool isSkill)
        {
            float prevHp = _curHP;

            float reduceDelta = 0f;
            if (isSkill)
            {
                reduceDelta = hpDelta * _skillDefenseRate;
            }
            else
            {
                reduceDelta = hpDelta * _attackDefenseRate;
            }

            _curHP -= hpDelta - reduceDelta;

            // A one-hit kill needs HP at or above the maximum before the hit, 0 or less after it,
            // and a maximum above 1. A full 50-HP enemy hit for 60 qualifies; one already at 49
            // does not.
            if (prevHp >= _maxHp && _curHP <= 0f && _maxHp > 1f)
            {
                _isOneKilled = true;
            }

            // Overwritten on each hit, so the skill doubling and IsPunished depend on the last hit
            // only.
            _isSkilled = isSkill;

            TrySyncAttrUIViews("HpGauge");
        }

        /// <summary>
        /// Sets HP to 0 and leaves the one-kill and skill flags as they are.
        /// </summary>
        public void ClearHp()
        {
            _curHP = 0;
            TrySyncAttrUIViews("HpGauge");
        }

        public void IncreaseCombo()
        {
            _curCombo++;
            TrySyncAttrUIViews("Combo");
        }

        public void ClearCombo()
        {
            _curCombo = 0;

            TrySyncAttrUIViews("Combo");
        }

        #region UIView
        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch (attrName)
            {
                case "HpGauge":
                    {
                        UIProgressBar progressBar = null;
                        // Views without a progress bar are treated as handled and left alone.
                        if (!_TryGetUIContainer<UIProgressBar>(view, out progressBar))
                        {
                            return true;
                        }

                        // A zero maximum hides the gauge and returns before the division below.
                        if(_maxHp == 0f)
                        {
                            view.gameObject.SetActive(false);
                            return true;
                        }
                        else
                        {
                            // The gauge is visible only while the enemy is damaged but alive; it
                            // stays hidden at full and at empty HP.
                            if (IsEmptyHp)
                            {
                                view.gameObject.SetActive(false);
                            }
                            else if(_curHP >= _maxHp)
                            {
                                view.gameObject.SetActive(false);
                            }
                            else
                            {
                                view.gameObject.SetActive(true);
                            }
                        }

                        progressBar.value = (_curHP / _maxHp);
                        return true;
                    }

                case "Combo":
                    {
                        // Shows the clamped Combo, so raw counts above 5 still show 5.
                        SpriteNumLabel spriteNumLabel = view.GetComponent<SpriteNumLabel>();
                        if(Combo > 1)
                        {
                            spriteNumLabel.SetNumber(Combo);
                        }
                        else
                        {
                            // 콤보가 0 또는 1이면 숨김
                            spriteNumLabel.SetEmpty();
                        }

                        return true;
                    }
            }
            return base._TrySyncUIView(attrName, view);
        }
        #endregion UIView


    }
}
