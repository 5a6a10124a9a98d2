/*
 * Debug panel for trying out runner skills. Start copies the initial runner ID, hit type and cast
 * type from the required SkillTestAppController. OnGUI draws a button for every SkillHitType,
 * every SkillActiveType and every runner in the runner table. Each click changes one selection and
 * then calls _TryMakeTestRunnerProto, which looks up the selected runner's proto, overwrites its
 * skill types, affect values, cooldown and damage, and hands it to the first runner controller the
 * RunnerManager finds. Nothing is drawn until that controller exists, so the panel only works once
 * a runner has been spawned.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Telreto;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Tables;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Controllers;

using Telreto.ProjectD.Functors;

namespace Telreto.ProjectD.Content.Managers
{
    [RequireComponent(typeof(SkillTestAppController))]
    public class SkillTest : MonoBehaviour
    {
        [SerializeField]
        private RunnerManager _runnerManager;

        /// <summary>
        /// Start fills both lists with every value of the enum in declaration order, so the button
        /// lists follow the enum definitions.
        /// </summary>
        private List<SkillHitType> _skillTypes = new List<SkillHitType>();
        private List<SkillActiveType> _skillActiveTypes = new List<SkillActiveType>();

        private SkillHitType selectSkillHitType;
        private SkillActiveType selectedSkillActiveType;

        private Rect rect = new Rect();

        private string runnerID = string.Empty;

        /// <summary>
        /// These hold the affect values chosen by the last rebuild for the hit type and for the
        /// cast type; _TryMakeTestRunnerProto merges both into one dictionary.
        /// </summary>
        private Dictionary<string, float> _hitSkillData = new Dictionary<string, float>();
        private Dictionary<string, float> _activeSkillData = new Dictionary<string, float>();

        #region Unity
        private void Start()
        {
            _skillTypes = Enum.GetValues(typeof(SkillHitType)).OfType<SkillHitType>().ToList();
            _skillActiveTypes = Enum.GetValues(typeof(SkillActiveType)).OfType<SkillActiveType>().ToList();

            // RequireComponent guarantees this component exists, so its starting selections are
            // read without a null check.
            var ctl = GetComponent<SkillTestAppController>();
            runnerID = ctl._testRunnerID;
            selectSkillHitType = ctl._skillType;
            selectedSkillActiveType = ctl._skillActiveType;
        }
        #endregion
        //-----------------------------------------------------
        // OnGUI
        //-----------------------------------------------------
        #region OnGUI
        private void OnGUI()
        {
            // OnGUI runs several times per frame, and each call asks the RunnerManager for the
            // first controller again.
            if (_runnerCtrl == null)
                return;

            // The tint is saved so the green highlight of the selected button can be undone for
            // later buttons and at the end.
            var defaultColor = GUI.color;

            GUILayout.BeginHorizontal();

            GUILayout.BeginVertical();
            GUILayout.Box("시전 효과");
            for (int i = 0; i < _skillActiveTypes.Count; i++)
            {
                var skillType = _skillActiveTypes[i];
                GUI.color = skillType == selectedSkillActiveType ? Color.green : defaultColor;

                if (GUILayout.Button(skillType.ToString()))
                {
                    selectedSkillActiveType = skillType;
                    RunnerProto proto;
                    // The new selection is kept even when the rebuild fails, for example when
                    // runnerID is not in the table; only the controller update is skipped.
                    if (_TryMakeTestRunnerProto(out proto))
                    {
                        var ctl = _runnerCtrl;
                        ctl.TryPrepare(proto);
                        ctl.SetFisrtRunner(true);
                    }
                }
            }

            GUILayout.Box("피격 타입");
            for (int i = 0; i < _skillTypes.Count; i++)
            {
                var skillType = _skillTypes[i];
                GUI.color = skillType == selectSkillHitType ? Color.green : defaultColor;

                if (GUILayout.Button(skillType.ToString()))
                {
                    selectSkillHitType = skillType;
                    RunnerProto proto;
                    if (_TryMakeTestRunnerProto(out proto))
                    {
                        var ctl = _runnerCtrl;
                        ctl.TryPrepare(proto);
                        ctl.SetFisrtRunner(true);
                        // Only a hit-type change makes the runner invincible, with a duration of
                        // float.MaxValue.
                        ctl.SetInvincible(float.MaxValue);
                    }
                }
            }
            GUI.color = defaultColor;
            GUILayout.EndVertical();

            // This is the right column, with one button per runner proto in the table; choosing
            // one re-prepares the controller with the current hit and cast types.
            GUILayout.BeginVertical();
            var tableMgr = StaticSingleton<RunGameTableManager>.Instance;
            if (tableMgr != null && tableMgr.RunnerTable != null)
            {
                for (int i = 0; i < tableMgr.RunnerTable.GetAllRunnerProt().Length; i++)
                {
                    var proto = tableMgr.RunnerTable.GetAllRunnerProt()[i];
                    GUI.color = proto.RunnerID == runnerID ? Color.green : defaultColor;

                    if (GUILayout.Button(proto.RunnerID))
                    {
                        runnerID = proto.RunnerID;
                        RunnerProto makeProto;
                        if (_TryMakeTestRunnerProto(out makeProto))
                        {
                            var ctl = _runnerCtrl;
                            ctl.TryPrepare(makeProto);
                            ctl.SetFisrtRunner(true);
                        }
                    }
                }
            }
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();

            GUI.color = defaultColor;
        }
        #endregion

        /// <summary>
        /// The value is not cached: each read calls _FindFirstRunnerController, so it follows
        /// whichever runner the manager currently holds first.
        /// </summary>
        private RunnerController _runnerCtrl
        {
            get
            {
                return _runnerManager._FindFirstRunnerController();
            }
        }

        /// <summary>
        /// Builds the proto in three steps: pick affect values for the current hit and cast types,
        /// fetch the runner's proto by ID, then stamp the selections and merged values onto it. Hit
        /// types without a case, and cast type DEFAULT, leave their dictionary as the previous call
        /// left it. Returns false only when the table has no proto for runnerID, and the
        /// dictionaries have already been replaced by then.
        /// </summary>
        private bool _TryMakeTestRunnerProto(out RunnerProto proto)
        {
            switch (selectSkillHitType)
            {
                case SkillHitType.BASH:
                    _hitSkillData = new Dictionary<string, float>
                    {
                        {"knockback_ratio", 10f },
                        {"exp_multiplier", 2f }
                    };
                    break;
                case SkillHitType.BASH_POSITION:
                    _hitSkillData = new Dictionary<string, float>
                    {
                        {"distance", 20f }
                    };
                    break;
                case SkillHitType.BOWLING:
                    _hitSkillData = new Dictionary<string, float>
                    {
                        {"speed", 25f },
                        {"distance", 5f }
                    };
                    break;
                case SkillHitType.KNOCKBACK_BULLET:
                    // KNOCKBACK_BULLET contributes no affect values.
                    _hitSkillData = new Dictionary<string, float> { };
                    break;
                default:
                    break;
            }

            switch (selectedSkillActiveType)
            {
                case SkillActiveType.DEFAULT:
                default:
                    break;
                case SkillActiveType.MULTILINE:
                    _activeSkillData = new Dictionary<string, float>
                    {
                        {"y_speed", 10f }
                    };
                    break;
            }
            

            var runnerTable = StaticSingleton<RunGameTableManager>.Instance.RunnerTable;
            if (!runnerTable.TryGetRunnerProto(runnerID, out proto))
                return false;

            proto.SkillProto.SkillType = selectSkillHitType;
            proto.SkillProto.SkillActiveType = selectedSkillActiveType;

            // Dictionary.Add throws on a repeated key, but the hit keys (knockback_ratio,
            // exp_multiplier, distance, speed) never include y_speed, the only cast key. Example:
            // BASH with MULTILINE gives knockback_ratio 10, exp_multiplier 2 and y_speed 10.
            Dictionary<string, float> totalSkillData = new Dictionary<string, float>();
            foreach (var data in _hitSkillData)
                totalSkillData.Add(data.Key, data.Value);

            foreach (var data in _activeSkillData)
                totalSkillData.Add(data.Key, data.Value);

            proto.SkillProto.AffectValue = totalSkillData;
            // Every test runner gets the same fixed RunnerGlowStat for cooldown and damage,
            // whatever the table held.
            proto.SkillCool = new RunnerGlowStat(0.1f, 0.1f);
            proto.SkillDamage = new RunnerGlowStat(0.1f, 0.1f);
            return true;
        }
    }
}
