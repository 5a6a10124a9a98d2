/*
 * Sets up the content layer at startup. The start step registers the controller types used to
 * build characters and teams, loads the skill, attack and condition tables one after another from
 * paths in AppConfig, and finally creates and prepares SoundManager. The outcome goes to the
 * callback as SUCCEEDED or FAILED. Destroying the manager tears down the factories, the attack and
 * condition tables and SoundManager, then unregisters the prerequisite behaviour registered in
 * _OnAwake.
 */
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Tables;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Factories;
using System;
using System.Collections;

namespace Telreto.ProjectD.Content.Managers
{
    public class ContentManager : BehaviourSingleton<ContentManager>
    {
        protected override void _OnAwake()
        {
            _RegisterPrerequisiteBehaviour();
        }

        protected override void _OnDestroy()
        {
            TeamFactory.DestroyInstance();
            CharacterFactory.DestroyInstance();
            DefaultAttackTable.DestroyInstance();
            ConditionTable.DestroyInstance();
            SoundManager.DestroyInstance();

            _UnregisterPrerequisiteBehaviour();
        }

        /// <summary>
        /// Steps run in order and stop at the first table that fails to load, which reports the
        /// start FAILED.
        /// </summary>
        protected override IEnumerator _OnStart(Action<StartState> onResult)
        {
            // Factory registration has no failure path, so it runs before the table loads that can
            // fail.
            _InitTeamFactory();
            _InitCharacterFactory();

            if (_TryInitTriggerActionSkillStatTable() == false)
            {
                onResult(StartState.FAILED);
                yield break;
            }

            if (_TryInitDefaultAttackTable() == false)
            {
                onResult(StartState.FAILED);
                yield break;
            }

            if (_TryInitConditionTable() == false)
            {
                onResult(StartState.FAILED);
                yield break;
            }

            if (_TryInitActionSkillTable() == false)
            {
                onResult(StartState.FAILED);
                yield break;
            }

            if (_TryInitTriggerActionSkillTable() == false)
            {
                onResult(StartState.FAILED);
                yield break;
            }

            // SoundManager is created only after every table has loaded; if its own preparation
            // fails, FAILED is reported as well.
            SoundManager.CreateInstance();
            if (SoundManager.Instance.TryPrepare() == false)
            {
                onResult(StartState.FAILED);
                yield break;
            }

            // Success is reported before the coroutine yields once more and ends.
            onResult(StartState.SUCCEEDED);
            yield return null;
        }

        private void _InitCharacterFactory()
        {
            var characterFactory = CharacterFactory.Instance;
            // Registered without a key, unlike the team controllers.
            characterFactory.RegisterCharacterController<CharacterController>();
        }

        private void _InitTeamFactory()
        {
            var teamFactory = TeamFactory.Instance;
            // RobotTeamController is the fallback team controller and is also registered under the
            // ROBOT key; HUMAN maps to HumanTeamController.
            teamFactory.RegisterDefaultTeamController<RobotTeamController>();
            teamFactory.RegisterPlayerTeamController<HumanTeamController>("HUMAN");
            teamFactory.RegisterPlayerTeamController<RobotTeamController>("ROBOT");
        }

        private bool _TryInitTriggerActionSkillStatTable()
        {
            // Each table helper creates its singleton first and then loads its file; a false from
            // TryLoadFile passes straight up as the step's result.
            var statTable = TriggerActionSkillStatTable.CreateInstance();
            if (statTable.TryLoadFile(AppConfig.Instance.TriggerActionSkillStatTablePath) == false)
            {
                return false;
            }

            return true;
        }

        private bool _TryInitActionSkillTable()
        {
            // The characters make their action skills from the table through this factory.
            ActionSkillModelFactory.CreateInstance();
            var activeSkillTable = ActionSkillTable.CreateInstance();
            if (activeSkillTable.TryLoadFile(AppConfig.Instance.ActionSkillTablePath) == false)
            {
                return false;
            }

            return true;
        }

        private bool _TryInitTriggerActionSkillTable()
        {
            var triggerActiveSkillTable = TriggerActionSkillTable.CreateInstance();
            if (triggerActiveSkillTable.TryLoadFile(AppConfig.Instance.TriggerActionSkillTablePath) == false)
            {
                return false;
            }

            return true;
        }

        private bool _TryInitDefaultAttackTable()
        {
            var defaultAttackTable = DefaultAttackTable.CreateInstance();
            if (defaultAttackTable.TryLoadFile(AppConfig.Instance.DefaultAttackTablePath) == false)
            {
                return false;
            }

            return true;
        }

        private bool _TryInitConditionTable()
        {
            var conditionTable = ConditionTable.CreateInstance();
            if (conditionTable.TryLoadFile(AppConfig.Instance.ConditionTablePath) == false)
            {
                return false;
            }

            return true;
        }
    }
}
