/*
 * Drives the boss HUD during a battle. While the window is enabled, it subscribes to window and
 * object events and filters each one by the bound boss's object ID. From these events it tweens
 * the HP gauge, flashes the wound and skill-blink tweeners, refreshes the prepared action skill,
 * and fades the HUD out when the boss dies. When the final wave starts moving, a coroutine fades
 * the BGM down, shows the boss warning, fades the HUD in, plays the boss sound, and raises the BGM
 * back. It raises BossOverlayStart and BossOverlayEnd events around this sequence. SetBossModel
 * must be called before the boss handlers do anything, because each of them returns while
 * _bossModel is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.States;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Content.Events;
using Telreto.UI;

namespace Telreto.ProjectD.Content.Controllers
{
	public class InGameBossHUDController : WindowController
	{
		/// <summary>
		/// Taken from the "HPGauge" view under "Tween", and its MRTweener is stored as
		/// _progressTweener for the animated HP changes.
		/// </summary>
		private UIProgressBar _hpGauge = null;
		/// <summary>
		/// Alpha tweener of the whole boss HUD group, used by _AlphaTweenBoard to fade the HUD in
		/// and out.
		/// </summary>
		private MRTweener tweener = null;
        private MRTweener _progressTweener = null;

		private MRTweener _hpWoundTweener = null;
		private MRTweener _skillIconBlinkTweener = null;

        private CharacterModel _bossModel = null;
        /// <summary>
        /// Set only when the boss's action skill is reset. While it is null, _SyncSkillState does
        /// nothing.
        /// </summary>
        private ActionSkillModel _curPrepareActionSkill = null;

        private Dictionary<string, WindowController> _skillCellCtrls = new Dictionary<string, WindowController>();

        protected override WindowType WindowType
        {
            get { return WindowType.INGAME_HUD; }
        }

        /// <summary>
        /// If the gauge exists without an MRTweener, or the boss HUD group is missing, this returns
        /// before any events are registered.
        /// </summary>
        protected override void _OnEnable()
        {
            if (TryFindFirstUIView("Tween", "HPGauge", out _hpGauge))
            {
                _progressTweener = _hpGauge.GetComponent<MRTweener>();
                if (_progressTweener == null)
                    return;

                _progressTweener.enabled = true;
            }

            UIWidget widget;
            if (TryFindFirstUIView("_BossHUDGroup", out widget))
            {
                tweener = widget.GetComponent<MRTweener>();
                // The group starts fully transparent and becomes visible only through
                // _AlphaTweenBoard(true) in the boss wave sequence.
                widget.alpha = 0;
            }
            else
                return;

            if (TryFindFirstUIView("_GaugeBar", out widget))
            {
                _hpWoundTweener = MRTweenerHelper.FindTweener(widget);
            }
            
            if(TryFindFirstUIView("_Blinker", out widget))
            {
				_skillIconBlinkTweener = MRTweenerHelper.FindTweener(widget);
            }

            // Registration happens on every enable and is undone in _OnDisable, so the handlers
            // are attached only once while the window is active.
            _RegisterEvents();

			// On re-enable with a boss already bound, the skill view is resynced with the current
			// boss state.
			if (_bossModel == null)
				return;

			_SyncSkillState();
		}

        protected override void _OnDisable()
        {
            _UnregisterEvents();
        }

        protected override void _OnStartSucceeded()
        {
            HideWidget("_BossWarning");
        }

		private void _RegisterEvents()
		{
			WindowEventManager.RegisterEvent<ActionSkillEndWindowEvent>(_OnSkillEndEvent);
			WindowEventManager.RegisterEvent<WaveStateChangedWindowEvent>(_OnWaveStateChanged);
			WindowEventManager.RegisterEvent<ActionSkillResetWindowEvent>(_OnActionSkillReseted);
            WindowEventManager.RegisterEvent<HPGaugeChangedWindowEvent>(_OnHPGaugeChanged);
            WindowEventManager.RegisterEvent<CharacterDiedWindowEvent>(_OnCharacterDied);

			ObjectEventManager.RegisterEvent<ActorWoundedObjectEvent>(_OnActorWounded);
			ObjectEventManager.RegisterEvent<ActionSkillStartObjectEvent>(_OnActionSkillStarted);
		}

		private void _UnregisterEvents()
		{
			WindowEventManager.UnregisterEvent<ActionSkillEndWindowEvent>(_OnSkillEndEvent);
			WindowEventManager.UnregisterEvent<WaveStateChangedWindowEvent>(_OnWaveStateChanged);
			WindowEventManager.UnregisterEvent<ActionSkillResetWindowEvent>(_OnActionSkillReseted);
            WindowEventManager.UnregisterEvent<HPGaugeChangedWindowEvent>(_OnHPGaugeChanged);
            WindowEventManager.UnregisterEvent<CharacterDiedWindowEvent>(_OnCharacterDied);

			ObjectEventManager.UnregisterEvent<ActorWoundedObjectEvent>(_OnActorWounded);
			ObjectEventManager.UnregisterEvent<ActionSkillStartObjectEvent>(_OnActionSkillStarted);
		}
		
		private void _OnSkillEndEvent(ActionSkillEndWindowEvent ev)
		{
			if (_bossModel == null)
				return;

			if (ev.ObjectID != _bossModel.ObjectID)
				return;

			_SyncSkillState();
		}

		private void _OnWaveStateChanged(WaveStateChangedWindowEvent ev)
        {
            // Only the MOVE_START of the wave whose index equals the maximum index starts the boss
            // sequence.
            if (ev.WaveState.Equals(WaveState.MOVE_START))
            {
				if (ev.CurrentWaveIndex == ev.MaxWaveIndex)
					StartCoroutine(_OnDirectionBossWave());
			}
		}

		private void _OnActionSkillReseted(ActionSkillResetWindowEvent ev)
		{
			if (_bossModel == null)
				return;

			if (ev.TargetObjID != _bossModel.ObjectID)
				return;

			string autoActionSkillID = _bossModel.NextAutoActionSkillID;
			// Find returns null when no skill has the next auto ID. The binding is then skipped,
			// and the sync returns early.
			ActionSkillModel actionSkillModel = _bossModel.ActionSkillModels.Find(m => m.ActionSkillID.Equals(autoActionSkillID));

			_curPrepareActionSkill = actionSkillModel;
			
			if (_curPrepareActionSkill != null)
				BindDocument("_SkillModel", _curPrepareActionSkill);

			_SyncSkillState();
		}

		private void _OnActorWounded(ActorWoundedObjectEvent ev)
		{
            if (_bossModel == null)
                return;

			if (!ev.ActorModel.IsObjectID(_bossModel.ObjectID))
				return;

			if (_hpWoundTweener != null)
			{
				_hpWoundTweener.ResetToBeginning();
				_hpWoundTweener.PlayForward();
			}
		}

		private void _OnActionSkillStarted(ActionSkillStartObjectEvent ev)
		{
			if (_bossModel == null)
				return;

            if (!_bossModel.IsObjectID(ev.ObjectID))
                return;

			// The sync is delayed by one frame's delta time and looked up by its method name, so
			// renaming _SyncSkillState breaks this call silently.
			Invoke("_SyncSkillState", Time.deltaTime);

			if (_skillIconBlinkTweener != null)
			{
				_skillIconBlinkTweener.ResetToBeginning();
				_skillIconBlinkTweener.PlayForward();
			}
		}

        private void _OnCharacterDied(CharacterDiedWindowEvent ev)
        {
            if (_bossModel == null)
                return;

            if (!_bossModel.IsObjectID(ev.CharacterModel.ObjectID))
                return;

            _AlphaTweenBoard(false);
        }

        /// <summary>
        /// Showing tweens alpha from 0 to 1 over the show duration, and hiding tweens it from 1 to
        /// 0 over the hide duration. Resetting before playing restarts a tween that is already
        /// running.
        /// </summary>
        private void _AlphaTweenBoard(bool isShow)
        {
            if (tweener == null)
                return;

            if (isShow)
            {
                tweener.SetTweenAlpha(0, 1);
                tweener.duration = StaticSingleton<AppConfig>.Instance.InGameBossHUDShowDuration;
            }
            else
            {
                tweener.SetTweenAlpha(1, 0);
                tweener.duration = StaticSingleton<AppConfig>.Instance.InGameBossHUDHideDuration;
            }

            tweener.ResetToBeginning();
            tweener.PlayForward();
        }

		private void _OnHPGaugeChanged(HPGaugeChangedWindowEvent ev)
		{
            if (_bossModel == null)
                return;

			if (!_bossModel.IsObjectID(ev.ActorModel.ObjectID))
                return;

			if (_progressTweener == null)
				return;

			if (_hpGauge == null)
				return;

			// Animates from the gauge's current value to the event's value, so a new change starts
			// from wherever the bar is at that moment.
			_progressTweener.SetTweenProgressBar(_hpGauge.value, ev.ChangedValue);
			_progressTweener.ResetToBeginning();
			_progressTweener.PlayForward();
		}
		
        private void BindBossModel()
        {
            BindDocument("_CharModel", _bossModel);
            _SyncSkillState();

            UISprite deadMarkSprite;
            if(TryFindFirstUIView("_CharModel", "DeadMark", out deadMarkSprite))
            {
                MRTweener deadMarkTween = deadMarkSprite.GetComponent<MRTweener>();
                // The finish callback is bound by name, so _OnDeadTweenEnd must keep that name.
                MRTweenerHelper.BindOnFinishedEvent(deadMarkTween, this, "_OnDeadTweenEnd");
            }
        }

        public void SetBossModel(CharacterModel bossModel)
        {
			_bossModel = bossModel;
			// _bossModel is assigned first, because BindBossModel binds and syncs from the field.
			BindBossModel();
            BindDocument("_BossModel", _bossModel);
		}

        private void _SyncSkillState()
        {
            if (_bossModel == null)
                return;

			if (_curPrepareActionSkill == null)
				return;

			_curPrepareActionSkill.SyncAllUIViews();
			// The cover is shown while the boss's action points are not charged.
			ChangeWidgetEnable("_ApNotEnoughCover", !_bossModel.IsActionPointCharged);
		}

        private void _OnDeadTweenEnd()
        {
            _bossModel.TrySyncAttrUIViews("BossHP");
        }

		private IEnumerator _OnDirectionBossWave()
		{
            ObjectEventManager.RaiseEvent(new BossOverlayStartObjectEvent());

		    var soundManager = BehaviourSingleton<SoundManager>.Instance;
            // Reads the user's BGM volume, defaulting to 1 if the setting is not stored.
            var oriVol = UserConfig.GetFloat(UserSetting.SYSTEM_BGM_VOLUME, 1f);

            var volumeChangeTime = StaticSingleton<AppConfig>.Instance.BossSoundDirectTime;
            var timeGap = 0.05f;
                            
            // The fade takes about volumeChangeTime / timeGap steps of equal size. For example, a
            // volume of 1 and a time of 1 second give 20 steps of 0.05 each, bringing the volume
            // to about 0.
            var changeVolume = oriVol / (volumeChangeTime / timeGap);
		    var spanTime = 0f;    

            float curVol = oriVol;
        
            while (volumeChangeTime > spanTime)
			{	
                yield return new WaitForSeconds(timeGap);
                soundManager.ChangeBgmVolume( curVol = curVol - changeVolume, false);    
               	spanTime += timeGap;
            }
         
			ShowWidget("_BossWarning");
            // The warning stays on screen for BossWaveDirectTime seconds before the HUD fades in.
            yield return new WaitForSeconds(StaticSingleton<AppConfig>.Instance.BossWaveDirectTime);
            HideWidget("_BossWarning");

            _SyncSkillState();
            _AlphaTweenBoard(true);

            ObjectEventManager.RaiseEvent(new SoundPlayObjectEvent(StaticSingleton<AppConfig>.Instance.BossWaveSoundID, 0f));
		    // spanTime counts back down by the same step, so the volume rises in as many steps as
		    // it fell.
		    while(0f  < spanTime)
            {
                yield return  new WaitForSeconds(timeGap);
              	soundManager.ChangeBgmVolume( curVol = curVol + changeVolume, false);
                spanTime -= timeGap;
            }

		    // Raised only after the volume is restored, which pairs it with the start event raised
		    // at the top of the sequence.
		    ObjectEventManager.RaiseEvent(new BossOverlayEndObjectEvent());
            yield break;
		}
	}
}
