/*
 * Models a summoned character whose life depends on its own timer, its summoner and its team. On
 * each AI tick while it is alive, it checks the summon duration, then the summoner, then team
 * defeat, and any of these can kill it. The base update runs afterward whether or not it died.
 */
using Telreto.ObjectMapper;

using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.States;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable]
    public class SummonedModel : CharacterModel
    {
        private float _summonDuration;
        private float _summonActiveTime;

        private CharacterModel _summonerCharModel;

        private bool _dieWithSummoner;

        // 소환을 할당시에 참조했던 skill ID
        private string _cachedSummonSkillID = string.Empty;

        public float SummonDuration
        {
            get { return _summonDuration; }
        }

        public void SetSummonDuration(float summonDuration)
        {
            _summonDuration = summonDuration;

            // Setting a duration also restarts the elapsed time at zero.
            _summonActiveTime = 0.0f;
        }

        public void SetDieWithSummoner(bool dieWithSummoner)
        {
            _dieWithSummoner = dieWithSummoner;
        }
        
        public void BindSummonerModel(CharacterModel summonerCharModel, string summonSkillID)
        {
            _summonerCharModel = summonerCharModel;
            _cachedSummonSkillID = summonSkillID;
        }

        public override void BindCharacterProto(CharacterProto charProto)
        {
            // Copies the proto's base stats into the stat fields before the base binding runs.
            _maxHealthPoint = charProto.MaxHealthPoint;
            _attackPoint = charProto.AttackPoint;
            _defencePoint = charProto.DefencePoint;

            base.BindCharacterProto(charProto);
        }

        public override void UpdateTimeForAI(float timeDelta)
        {
            if (IsAlive)
            {
                _UpdateSummonDurationTimes(timeDelta);

                _CheckSummonerState();

                _CheckEntireTeamState();
            }

            base.UpdateTimeForAI(timeDelta);
        }

        private void _UpdateSummonDurationTimes(float timeDelta)
        {
            // The timer pauses while the summon is RESTING, and a duration of zero or less means
            // no time limit. With a duration of 10, it dies on the tick where elapsed time reaches
            // 10, with itself as the killer.
            if (IsStateID(ActorState.RESTING))
            {
                return;
            }

            // 소환 지속시간이 있을때는,
            if (SummonDuration > 0.0f)
            {
                // 지속 시간을 저장하고
                _summonActiveTime += timeDelta;

                // 지속시간을 넘기면 소멸
                if (_summonActiveTime >= SummonDuration)
                {
                    Die(this);
                }
            }
        }

        private void _CheckSummonerState()
        {
            // When this flag is set, BindSummonerModel must have run, because the summoner is
            // dereferenced here; the summoner is then passed as the killer.
            if (!_dieWithSummoner)
            {
                return;
            }

            if (!_summonerCharModel.IsAlive)
            {
                Die(_summonerCharModel);
            }
        }

        private void _CheckEntireTeamState()
        {
            if (TeamModel.IsTeamDefeated())
            {
                Die(this);
            }
        }

        public override void Die(CharacterModel killer)
        {
            base.Die(killer);
        }
    }
}
