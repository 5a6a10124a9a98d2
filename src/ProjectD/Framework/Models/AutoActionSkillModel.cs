/*
 * Yields the next automatic skill slot and its cooldown by stepping one shared counter through the
 * character's skill sequence and cooldown list. Each list wraps on its own length, and ResetCount
 * restarts both from their first entries.
 */
#region

using System.Collections.Generic;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using UnityEngine;

#endregion

namespace Telreto.ProjectD.Framework.Models
{
    public class AutoActionSkillModel
    {
        private int _autoSkillCount;
        private List<int> _skillSequence;
        private List<float> _skillCooltime;

        public AutoActionSkillModel(CharacterModel charModel)
        {
            _skillSequence = charModel.ActionSkillSequence;
            _skillCooltime = charModel.AutoActionCooltime;
            _autoSkillCount = 0;
        }

        public void ResetCount()
        {
            _autoSkillCount = 0;
        }

        public bool TryGetNextAutoActionInfo(out int skillIdx, out float cooltime)
        {
            skillIdx = 0;
            cooltime = 0f;
            if (_skillSequence == null || _skillSequence.Count == 0)
            {
                return false;
            }

            if (_skillCooltime == null || _skillCooltime.Count == 0)
            {
                return false;
            }

            // Sequence entries are 1-based. For example, sequence [2, 1, 3] with cooldowns [1.5,
            // 3.0] gives (1, 1.5), (0, 3.0), (2, 1.5), then (1, 3.0). Null or empty lists return
            // false without advancing the counter.
            skillIdx = _skillSequence[_autoSkillCount % _skillSequence.Count] - 1;
            cooltime = _skillCooltime[_autoSkillCount % _skillCooltime.Count];
            _autoSkillCount++;

            return true;
        }
    }
}
