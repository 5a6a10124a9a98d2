using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.States;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Controllers
{
    public class CharacterAutoActionController : WorldObjectController
    {
        private CharacterModel _charModel;
        private bool _autoActionEnabled;
        private AutoActionSkillModel autoActionModel;
        #region Implements

        public CharacterAutoActionController()
        {
        }

        public void BindCharacterModel(CharacterModel charModel)
        {
            _charModel = charModel;

            // A non-human character gets a reservation as soon as it is bound, so its first
            // charged action point already has a skill to use.
            if (_AutoActionEnabled)
            {
                // Initialize AutoAction and set reserved skill
                InitializeAutoSkill();
            }
        }

        public override void OnEnable()
        {
            // Handlers are added here and removed in OnDisable, so a disabled controller receives
            // no events.
            ObjectEventManager.RegisterEvent<CharacterActionPointChargedObjectEvent>(_OnCharacterApCharged);
            ObjectEventManager.RegisterEvent<ActionSkillEndObjectEvent>(_OnEndAction);
            ObjectEventManager.RegisterEvent<ActionSkillCancelObjectEvent>(_OnActionSkillCanceled);
            ObjectEventManager.RegisterEvent<WaveStateChangedObjectEvent>(_OnWaveStateChanged);
        }

        public override void OnDisable()
        {
            ObjectEventManager.UnregisterEvent<CharacterActionPointChargedObjectEvent>(_OnCharacterApCharged);
            ObjectEventManager.UnregisterEvent<ActionSkillEndObjectEvent>(_OnEndAction);
            ObjectEventManager.UnregisterEvent<ActionSkillCancelObjectEvent>(_OnActionSkillCanceled);
            ObjectEventManager.UnregisterEvent<WaveStateChangedObjectEvent>(_OnWaveStateChanged);
        }

        #endregion

        #region Properties
        /// <summary>
        /// Auto action applies only when a character model is bound and its team is not human. It
        /// is read fresh on every call, so a team change takes effect at once.
        /// </summary>
        private bool _AutoActionEnabled
        {
            get
            {
                if (_charModel == null)
                    return false;

                // Set False if human characters
                if (!_charModel.TeamModel.IsHumanTeam)
                    return true;

                return false;
            }
        }
        #endregion

        #region Event Delegates
        private void _OnConfigChanged(ConfigChanged ev)
        {
            // 설정 변경에 대한 대응
            if (ev.SettingKey == UserSetting.INGAME_AUTO_SKILL)
            {
                _autoActionEnabled = UserConfig.Get(ev.SettingKey, false);
            }
        }

        private void _OnCharacterApCharged(CharacterActionPointChargedObjectEvent ev)
        {
            if (!_AutoActionEnabled)
                return;

            // The event is raised for every character, so only this character's own charge is
            // handled.
            if (!_charModel.IsObjectID(ev.ChargedCharObjID))
                return;

            // 예약한 다음 스킬 실행
            // execute next skill
            _UseReservedAutoActionSkill();
        }

        private void _OnEndAction(ActionSkillEndObjectEvent ev)
        {
            if (!_AutoActionEnabled)
                return;

            if (!_charModel.IsObjectID(ev.ObjectID))
                return;

            // 스킬 종료시 다음에 사용할 스킬 예약
            // call reserving action skill next time
            _ReserveNextActionSkill();
        }

        private void _OnActionSkillCanceled(ActionSkillCancelObjectEvent ev)
        {
            // The ID is checked before the enabled flag. Characters whose immune type ignores
            // cancel keep their current reservation.
            if (!_charModel.IsObjectID(ev.ObjectID))
                return;

            // Check the condition for ignoring cancel skill
            if (ImmuneHelper.IsIgnoreConditionAdd(_charModel.ImmuneType, true))
                return;

            // 예약된 스킬 취소
            // call canceling reserved action skill
            _CancelCurrentAutoActionSkill();
        }

        // Wave 시작 시 초기화
        private void _OnWaveStateChanged(WaveStateChangedObjectEvent ev)
        {
            // Only wave entry resets the state. Other wave state changes are ignored.
            if (!ev.WaveState.Equals(WaveState.WAVE_ENTER))
                return;

            if (!_AutoActionEnabled)
                return;

            InitializeAutoSkill();
        }
        #endregion

        #region Methods
        public void InitializeAutoSkill()
        {
            // A fresh model is built on every call, so each wave entry starts skill selection over
            // instead of continuing the previous wave's order.
            autoActionModel = new AutoActionSkillModel(_charModel);

            if (_AutoActionEnabled)
            {
                // 게임 시작시점, 에너지 만땅으로 일단 예약 하기
                _ReserveNextActionSkill();
            }
        }

        /// <summary>
        /// When no next skill is found, nothing is reserved and the character's current reservation
        /// is left as it was.
        /// </summary>
        private void _ReserveNextActionSkill()
        {
            int skillIDKey;
            float chargeTime;

            // find the next skill ID and chargetime
            if (autoActionModel.TryGetNextAutoActionInfo(out skillIDKey, out chargeTime))
            {
                _charModel.ReserveNextAutoActionSkill(skillIDKey, chargeTime);
            }
        }

        private void _UseReservedAutoActionSkill()
        {
            if (!_AutoActionEnabled)
                return;

            // check if ap is charged
            if (!_charModel.IsActionPointCharged)
                return;

            string nextActionSkillID = _charModel.NextAutoActionSkillID;
            // The action point is full but nothing is reserved. The character reserves again, then
            // raises a cancel event with an empty skill ID. If that event reaches this controller,
            // it triggers one more reservation through the cancel handler.
            if (string.IsNullOrEmpty(nextActionSkillID))
            {
                // 예약 다시 하기
                _ReserveNextActionSkill();

                // 자동 스킬 연출 취소
                // canceling auto-action skill
                ObjectEventManager.RaiseEvent(new ActionSkillCancelObjectEvent(_charModel.ObjectID, string.Empty));
                return;
            }

            // 캐릭터가 가진 스킬 중 예약된 스킬 찾아 발동 (key 비교)
            // find and use the next skill ID and after using reserved(next) skill
            var actionSkills = _charModel.ActionSkillModels;
            // Skills are matched by ID. If the reserved ID is not among the character's skills,
            // the reservation is kept and nothing runs.
            ActionSkillModel findSkill = actionSkills.Find(m => m.ActionSkillID.Equals(nextActionSkillID));
            if (findSkill == null)
                return;

            // 액션 스킬 시작
            // use action skill
            CharacterManager charManager = WorldStageControllable.CharacterManager;
            findSkill.StartAutoActionSkill(charManager, _charModel);

            // 예약된 스킬 취소
            // reserve nothing
            _charModel.ReleaseNextAutoActionSkill();
        }

        private void _CancelCurrentAutoActionSkill()
        {
            if (!_AutoActionEnabled)
                return;

            // 예약 다시 하기
            _ReserveNextActionSkill();
        }
        #endregion
    }
}
