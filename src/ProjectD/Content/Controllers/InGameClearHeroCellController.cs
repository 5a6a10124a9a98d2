/*
 * Drives one hero's experience gain on the stage-clear screen. After the view and model binds,
 * StartPresentation runs a coroutine that counts up the reward label and fills the exp gauge once
 * per level gained, pausing at each level-up. It then settles on the hero's current exp rate.
 * SkipPresentation stops that coroutine and jumps straight to the final state. Timing comes from
 * AppConfig and is split across the number of gauge fills.
 */
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Models;
using UnityEngine;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Managers;
using System.Collections;

namespace Telreto.ProjectD.Content.Controllers
{
    public class InGameClearHeroCellController : WindowController
    {
        /// <summary>
        /// Snapshot passed in by the caller (the hero before the reward); _curCharModel is looked
        /// up by the same CharID from the user model and holds the post-reward state.
        /// </summary>
        OutGameCharModel _befCharModel;
        OutGameCharModel _curCharModel;

        Telreto.UI.MRDoubleProgressBar _expGauge;
        Telreto.UI.MRTweener _expGaugeTweener;
        Telreto.UI.MRTweener _expSpriteTweener;
        UILabel _level;
        Telreto.UI.MRTweener _levelTweener;
        UILabel _expPercent;
        Telreto.UI.MRTweener _expPercentTweener;
        UILabel _levelUp;
        UILabel _heroRewardExp;

        int _rewardCharExp;

        float _totalDration;
        float _onceDuration;
        float _restartDelay;
        /// <summary>
        /// Number of gauge fills, one per level gained plus the final partial fill.
        /// </summary>
        int _tweenCount;
        /// <summary>
        /// Counts down the level-ups still to show; the loop in _Presentation relies on
        /// _LevelUpPresentation decrementing it.
        /// </summary>
        int _tweenIndex;

        override protected void _OnStartSucceeded()
        {
        }

        /// <summary>
        /// Must run before StartPresentation or SkipPresentation, which use these views and
        /// tweeners unchecked except where tested below.
        /// </summary>
        public void BindViewControll()
        {
            if (TryFindFirstUIView<Telreto.UI.MRDoubleProgressBar>("_CharModel", "ExpGauge", out _expGauge))
            {
                _expGaugeTweener = Telreto.ProjectD.MRTweenerHelper.FindTweener(_expGauge);
                _expSpriteTweener = Telreto.ProjectD.MRTweenerHelper.FindTweener(_expGauge.extensiongroundWidget);
            }

            if(TryFindFirstUIView<UILabel>("_CharModel", "Level", out _level))
            {
                _levelTweener = Telreto.ProjectD.MRTweenerHelper.FindTweener(_level);

                if(_levelTweener == null)
                {
                    // The level label always needs a tweener for the bounce, so one is added if
                    // the prefab has none.
                    _levelTweener = _level.gameObject.AddComponent<Telreto.UI.MRTweener>();
                }
            }

            if (TryFindFirstUIView<UILabel>("_CharModel", "ExpPercent", out _expPercent))
            {
                _expPercentTweener = Telreto.ProjectD.MRTweenerHelper.FindTweener(_expPercent);
            }

            if (TryFindFirstUIView<UILabel>("_HeroRewardExp", out _heroRewardExp))
            {
                _heroRewardExp.text = StringHelper.GetText("Format.RewardExp", 0);
            }

            TryFindFirstUIView<UILabel>("_LevelUp", out _levelUp);
            _levelUp.enabled = false;
        }

        /// <summary>
        /// Call before presenting; both models are read when the timing and level text are
        /// computed.
        /// </summary>
        public void BindCharModel(OutGameCharModel model)
        {
            _befCharModel = model;
            UserModel userModel = ModelManager.Instance.UserModel;
            if (!userModel.TryGetCharModel(_befCharModel.CharID, out _curCharModel))
                return;
        }

        public void SetRewardCharExp(int exp)
        {
            _rewardCharExp = exp;
        }

        public void StartPresentation()
        {
            base.StopAllCoroutines();
            base.StartCoroutine(_Presentation());
        }

        public void SkipPresentation(float duration)
        {
            base.StopAllCoroutines();
            _SkipPresentation(duration);
        }
        
        IEnumerator _Presentation()
        {
            // Recomputes timing each run, since the tween count depends on the bound models.
            _InitPresentation();

            int curExpPercent;
            // The gauge starts from whatever percent the label already shows, or 0 if it cannot be
            // parsed.
            if(!StringHelper.TryGetIntParseText(_expPercent.text, out curExpPercent))
            {
                curExpPercent = 0;
            }

            _heroRewardExp.text = StringHelper.GetText("Format.RewardExp", 0);

            Telreto.UI.MRTweener heroExpTweener = Telreto.ProjectD.MRTweenerHelper.FindTweener(_heroRewardExp);
            if(heroExpTweener != null)
            {
                heroExpTweener.duration = AppConfig.Instance.ExpPTTime;
                heroExpTweener.SetTweenLabel(0, _rewardCharExp, StringHelper.GetText("Format.RewardExp"));
                heroExpTweener.ResetToBeginning();
                heroExpTweener.PlayForward();
            }
            
            // Example: levels 5 to 7 give _tweenCount 3, so _tweenIndex starts at 2. Each pass
            // fills to 100%, and _LevelUpPresentation drops it to 1, then 0. That gives two passes
            // showing levels 6 and 7.
            for (_tweenIndex = _tweenCount - 1; _tweenIndex > 0; )
            {
                _expGauge.FillTweenBar(1f);
                _expPercent.TweenFromTo(curExpPercent, 100, StringHelper.GetText("Format.Percent"));

                yield return new WaitForSeconds(_onceDuration);

                _LevelUpPresentation();

                yield return new WaitForSeconds(_restartDelay);

                _levelUp.enabled = false;
                _expPercent.enabled = true;

                // Later fills start from an empty bar.
                curExpPercent = 0;
                _expGauge.ResetValue();
            }

            _expGauge.FillTweenBar(_curCharModel.ExpRate);
            _expPercent.TweenFromTo(curExpPercent, _curCharModel.ExpPercent, StringHelper.GetText("Format.Percent"));

            bool isLevelChanged = _curCharModel.CurLevel != _befCharModel.CurLevel;
            if(isLevelChanged)
            {
                // Here _tweenIndex is already 0 and clamped, so the label shows the current level.
                _LevelUpPresentation();
            }

            yield return null;
        }

        void _InitPresentation()
        {
            AppConfig appConfig = AppConfig.Instance;

            _totalDration = appConfig.ExpPTTime;
            _restartDelay = appConfig.LevelUpPTTime;

            _tweenCount = _curCharModel.CurLevel - _befCharModel.CurLevel + 1;

            // Example: ExpPTTime 3 and LevelUpPTTime 0.5 over 3 fills give (3 - 1.5) / 3 = 0.5
            // before _RoundFloat.
            _onceDuration = (_totalDration - (_restartDelay * _tweenCount)) / _tweenCount;

            _onceDuration = _RoundFloat(_onceDuration, 2);

            _expSpriteTweener.duration = _restartDelay;

            // When a fill would be one second or less, the level-up pauses are dropped and the
            // whole time is split evenly across the fills.
            if (_onceDuration <= 1)
            {
                _restartDelay = 0;
                _expGaugeTweener.delay = 0;
                _onceDuration = _RoundFloat(_totalDration / _tweenCount, 1);

                _expSpriteTweener.duration = _onceDuration;
            }

            _expGaugeTweener.duration = _onceDuration;
            _expPercentTweener.duration = _onceDuration;

            // The coroutine's wait also covers the gauge tweener's start delay.
            _onceDuration += _expGaugeTweener.delay;
        }

        void _LevelUpPresentation()
        {
            // Clamped so the final level-up call after the loop leaves the index at 0.
            _tweenIndex = Mathf.Max(0, _tweenIndex - 1);

            _expPercent.enabled = false;
            _levelUp.enabled = true;

            if (_level != null)
            {
                // Shows the level reached by this fill, counting up to CurLevel as the index
                // reaches 0.
                _level.text = string.Format("{0}", _curCharModel.CurLevel - _tweenIndex);
            }

            if (_levelTweener != null)
            {
                Vector3 bounceScale = AppConfig.Instance.BounceScale;

                _levelTweener.SetTweenScale(Vector3.one, bounceScale);
                _levelTweener.ResetToBeginning();
                _levelTweener.PlayForward();
            }

            if(_expSpriteTweener != null)
            {
                _expSpriteTweener.SetTweenColor();
                _expSpriteTweener.ResetToBeginning();
                _expSpriteTweener.PlayForward();
            }

            ObjectEventManager.RaiseEvent(new SoundPlayObjectEvent(AppConfig.Instance.CharacterLevelUpSound, 0f));
        }

        void _SkipPresentation(float duration)
        {
            base.StopAllCoroutines();

            // With _tweenIndex set to 0, a level-up shown here labels the final level.
            bool isLevelChanged = _curCharModel.CurLevel != _befCharModel.CurLevel;

            _tweenIndex = 0;

            _expGaugeTweener.duration = duration;
            _expSpriteTweener.duration = duration;
            _expPercentTweener.duration = duration;

            _expPercent.text = StringHelper.GetText("Format.Percent", _curCharModel.ExpPercent);

            _heroRewardExp.text = StringHelper.GetText("Format.RewardExp", _rewardCharExp);

            // The gauge is reset, then filled directly to the final rate over the given duration.
            _expGauge.ResetValue();
            _expGauge.FillTweenBar(_curCharModel.ExpRate);

            if(isLevelChanged)
            {
                _LevelUpPresentation();
            }
            else
            {
                // With no level change, the percent label is shown and the level-up label hidden.
                _expPercent.enabled = !isLevelChanged;
                _levelUp.enabled = isLevelChanged;
            }
        }

        float _RoundFloat(float value, int digits)
        {
            int digitValue = (int)Mathf.Pow(10, digits);

            float val = value * digitValue;

            val -= value;

            return val / digitValue;
        }
    }
}
