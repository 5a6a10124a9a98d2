/*
 * Holds the local account's level and experience, turns gained experience into level-ups from a
 * per-level requirement table capped at level 20, and derives bonus values from the level. AddExp
 * records the level and fill ratio before each gain so that GetLevelInfo can report a before and
 * after pair. _TrySyncUIView feeds name, level, experience, profile image and bonuses to bound
 * views by attribute name.
 */
using Telreto.ProjectD.Content.Singletons;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Telreto.ProjectD.Content.Models
{
    public class AccountModel : Document
    {
        // 로드와 이전 데이터 (= 그 이전 레벨까지의 진척도)
        private int _prevLevel = 1;

        /// <summary>
        /// Fill ratio of the level held before the last gain, from 0 to 1.
        /// </summary>
        private float _prevRatio = 0f;

        // 갱신된 데이터(= 그 이후 레벨까지의 진척도)
        private int _currentLevel = 1;

        /// <summary>
        /// Experience gathered inside the current level.
        /// </summary>
        private float _currentExp = 0f;

        // 레벨 별 요구 경험치
        private List<float> _reqExpList = new List<float>()
        {
            20f,
            20f,
            20f,
            20f,
            20f,
            40f,
            40f,
            40f,
            40f,
            40f,
            40f,
            40f,
            40f,
            40f,
            40f,
            100f,
            100f,
            100f,
            100f,
            100f
        };

        /// <summary>
        /// Previous and current level start equal, so GetLevelInfo shows no change until AddExp is
        /// called.
        /// </summary>
        public AccountModel(ILocalUser localUser, int level, float exp)
        {
            _localUser = localUser;
            _currentLevel = level;
            _currentExp = exp;

            _prevLevel = level;

            // At max level _maxExp is 0, so the ratio is taken as full.
            _prevRatio = IsMaxLevel ? 1f : _currentExp / _maxExp;

            Texture2D image = _localUser.image;
        }
        // 계정 유저
        private ILocalUser _localUser = null;

        // 현재 경험치 최대치
        private float _maxExp
        {
            get
            {
                if (_currentLevel > 0 && !IsMaxLevel)
                {
                    // The index is level minus 1, clamped to the table, so levels 1 to 5 need 20,
                    // levels 6 to 15 need 40 and levels 16 to 19 need 100; level 0 or below and
                    // level 20 get 0.
                    float reqExp = _reqExpList[Mathf.Clamp(_currentLevel - 1, 0, _reqExpList.Count - 1)];
                    return reqExp;
                }
                return 0f;
            }
        }

        /// <summary>
        /// Level 20 is the cap; AddExp and the views treat it as a full bar.
        /// </summary>
        public bool IsMaxLevel
        {
            get
            {
                return _currentLevel >= 20;
            }
        }

        /// <summary>
        /// Each bonus is the level divided by a step and rounded up, so level 7 gives distance 3,
        /// survival 2 and stage pass 2.
        /// </summary>
        public int DistanceBonus
        {
            get
            {
                return Mathf.CeilToInt(_currentLevel / 3f);
            }
        }

        public int SurvivalBonus
        {
            get
            {
                return Mathf.CeilToInt(_currentLevel / 5f);
            }
        }

        public int StagePassBonus
        {
            get
            {
                return Mathf.CeilToInt(_currentLevel / 4f);
            }
        }

        /// <summary>
        /// Grows by 0.2 per level from 1, so level 5 gives 2.0, which the view shows as 200.
        /// </summary>
        public float InfiniteAttackBonus
        {
            get
            {
                float bonusRatio = 1f + (_currentLevel * 0.2f);
                return bonusRatio;
            }
        }

        /// <summary>
        /// 경험치 추가
        /// </summary>
        /// <param name="deltaExp"></param>
        public void AddExp(float deltaExp, out int curLevel, out float curExp)
        {
            // Level and ratio are stored before anything changes, so a gain at max level still
            // resets the before pair to the current state.
            _prevLevel = _currentLevel;
            _prevRatio = IsMaxLevel ? 1f : _currentExp / _maxExp;

            // 맥스레벨은 경험치 증가 영향 없음.
            if (IsMaxLevel)
            {
                curLevel = 20;
                curExp = 0f;
                return;
            }
            // Overflow carries across levels in one call: at level 5 with 15 exp, adding 30 gives
            // 45, which pays 20 to reach level 6 and leaves 25, below the 40 needed there.
            // Reaching level 20 stops the loop and keeps the leftover, so level 19 with 90 plus 30
            // ends at level 20 with 20.
            _currentExp += deltaExp;
            while (_currentExp >= _maxExp)
            {
                _currentExp -= _maxExp;

                _currentLevel++;

                if (IsMaxLevel)
                {
                    break;
                }
            }

            curLevel = _currentLevel;
            curExp = _currentExp;
        }

        /// <summary>
        /// Both exp outputs are fill ratios between 0 and 1, not experience amounts; at max level
        /// the current one is 1.
        /// </summary>
        public void GetLevelInfo(out int prevLevel, out int curLevel, out float prevExp, out float curExp)
        {
            prevLevel = _prevLevel;
            curLevel = _currentLevel;
            prevExp = _prevRatio;
            curExp = IsMaxLevel ? 1f : _currentExp / _maxExp;
        }

        #region UIView
        /// <summary>
        /// Unknown attribute names fall through to the base Document handler.
        /// </summary>
        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch (attrName)
            {
                case "Name":
                    {
                        if (_localUser == null)
                        {
                            return _TrySetLabel(view, string.Empty);
                        }

                        return _TrySetLabel(view, _localUser.userName);
                    }

                case "Level":
                    return _TrySetLabel(view, StringHelper.GetText("Format.Level", _currentLevel));

                case "Exp":
                    {
                        if (IsMaxLevel)
                        {
                            return _TrySetLabel(view, string.Empty);
                        }
                        return _TrySetLabel(view, string.Format("{0} / {1}", _currentExp, _maxExp));
                    }
                case "ExpProgress":
                    {
                        // At max level _maxExp is 0, so this ratio is replaced by a full bar
                        // below.
                        float progress = Mathf.Clamp01(_currentExp / _maxExp);

                        if (IsMaxLevel)
                        {
                            progress = 1f;
                        }
                        return _TrySetProgressBar(view, progress);
                    }

                case "ProfileImage":
                    {
                        // Returns true even when there is no view, UITexture or profile image, so
                        // the attribute always counts as handled.
                        if (view != null)
                        {
                            Texture2D profile = _localUser.image;
                            UITexture uiTexture = view.GetComponent<UITexture>();
                            if (uiTexture != null && profile != null)
                            {
                                uiTexture.mainTexture = profile;
                            }
                        }
                        return true;
                    }

                case "DistanceBonus":
                    return _TrySetLabel(view, StringHelper.GetText("AccountInfo.DistanceBonus", DistanceBonus));

                case "SurvivalBonus":
                    return _TrySetLabel(view, StringHelper.GetText("AccountInfo.SurvivalBonus", SurvivalBonus));

                case "StagePassBonus":
                    return _TrySetLabel(view, StringHelper.GetText("AccountInfo.StagePassBonus", StagePassBonus));

                case "InfiniteAttackBonus":
                    // The bonus ratio is shown as a rounded-up percentage.
                    return _TrySetLabel(view, StringHelper.GetText("AccountInfo.InfiniteAttackBonus", Mathf.CeilToInt(InfiniteAttackBonus * 100)));
            }
            return base._TrySyncUIView(attrName, view);
        }
        #endregion UIView
    }
}
