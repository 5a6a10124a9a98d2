/*
 * Describes one character's static data as mapped from a record: identity, role and reach, combat
 * stats, movement and sight, body positions, icon names, attack timing and skill lists. Most
 * members are public fields that callers read directly. A few private fields are exposed through
 * properties that supply fallbacks when data is missing. TryPrepare passes preparation on to the
 * exterior data when one was mapped.
 */
using System.Collections.Generic;
using UnityEngine;

using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Configs;

namespace Telreto.ProjectD.Framework.Protos
{
	[Mappable]
	public class CharacterProto
	{
		#region 필드
		// 캐릭터 네임
		[MappingField("char_id", MappingFieldOption.Required)]
		public string CharacterID = "CHAR0000";

		/// <summary>
		/// CharacterName is filled from the record's "__COMMENT__" key, not a dedicated name key,
		/// and that key is marked Required.
		/// </summary>
		[MappingField("__COMMENT__", MappingFieldOption.Required)]
		public string CharacterName = string.Empty;

		[MappingField("memory_id", MappingFieldOption.Optional)]
		public string MemoryID = string.Empty;

		[MappingField("reach", MappingFieldOption.Optional)]
		public CharacterReachType Reach;

		[MappingField("role", MappingFieldOption.Optional)]
		public CharacterRoleType Role;

		[MappingField("team_sort_order", MappingFieldOption.Optional)]
		public int TeamSortOrder = 0;

		[MappingField("base_star", MappingFieldOption.Optional)]
		public int BaseStar = 1;

		[MappingField("approachable_limit", MappingFieldOption.Optional)]
		public int ApproachableLimit = -1;

		// 기본 공격
		[MappingField("default_attack_range", MappingFieldOption.Optional)]
		public int DefaultAttackRange = 2;

		/// <summary>
		/// Carries no MappingField attribute, unlike its neighbours; CorpseRemainingTime is the
		/// same.
		/// </summary>
		public float ThinkingTimeSpan = 0.1f;

		[MappingField("approachable_radius", MappingFieldOption.Optional)]
		public float ApproachableRadius = 10.0f;

		public float CorpseRemainingTime = 2.5f;

		[MappingField("move_speed", MappingFieldOption.Required)]
		public float MoveSpeed = 1.5f;

		[MappingField("sight_range", MappingFieldOption.Optional)]
		public float SightRange = 5.0f;

		[MappingField("foot_pos", MappingFieldOption.Optional)]
		Vector3 _footPos = Vector3.zero;

		[MappingField("shoot_pos", MappingFieldOption.Optional)]
		public Vector3 ShootPos = new Vector3(0f, 0f, 0f);

		[MappingField("hit_effect_id", MappingFieldOption.Optional)]
		public string HitEffectID = string.Empty;

		[MappingField("health_point", MappingFieldOption.Optional)]
		public float MaxHealthPoint = 0;

		[MappingField("attack_point", MappingFieldOption.Optional)]
		public float AttackPoint = 0;

		[MappingField("defence_point", MappingFieldOption.Optional)]
		public float DefencePoint = 0;

		[MappingField("default_skill_ids", MappingFieldOption.Optional)]
		string[] _defaultSkillIDs;

		[MappingField("exterior_info", MappingFieldOption.Optional)]
		CharExteriorProto _exteriorProto;

		/// <summary>
		/// GetCharacterClassIconName indexes this list and returns an empty string for any index
		/// outside it.
		/// </summary>
		[MappingField("ingame_slot_icon_names", MappingFieldOption.Required)]
		public List<string> _inGameClassIconNames = new List<string>();

		[MappingField("ingame_twinkle_icon_name", MappingFieldOption.Required)]
		public string InGameTwinkleClassInconName = string.Empty;

		[MappingField("attack_period", MappingFieldOption.Required)]
		public List<float> DefaultAttackDelay;

		// 수동 스킬
		[MappingField("action_skill_ids", MappingFieldOption.Optional)]
		public List<string> ActionSkillIDs = new List<string>();

		// 자동 스킬
		[MappingField("auto_action_skill_sequence", MappingFieldOption.Optional)]
		public List<int> AutoActionSkillSequence = new List<int>();

		[MappingField("auto_action_skill_cooltime", MappingFieldOption.Optional)]
		public List<float> AutoActionSkillCoolTime = new List<float>();

		[MappingField("elemental_type", MappingFieldOption.Optional)]
		public ElementalType ElementalType;

		[MappingField("is_dir_flip", MappingFieldOption.Optional)]
		public bool IsDirectionFlip = false;

		[MappingField("manual_action_skill_cooltime", MappingFieldOption.Optional)]
		float _manualActionPointCoolTime = 0;
		#endregion
		#region 프로퍼티
		/// <summary>
		/// Returns string.Empty for negative or too-large indices: with two names, index 2 or -1
		/// gives an empty string and index 1 gives the second name.
		/// </summary>
		public string GetCharacterClassIconName(int index)
		{
			if(index < 0 || index >= _inGameClassIconNames.Count)
			{
				return string.Empty;
			}

			if(_inGameClassIconNames.Count <= index)
			{
				return InGameTwinkleClassInconName;
			}

			return _inGameClassIconNames[index];
		}

		public float ActionPointTimeDelta
		{
			get
			{
				// A zero cooldown marks a character with no manual skill; returning 0 here also
				// keeps the division below from dividing by zero.
				if (_manualActionPointCoolTime == 0f)
				{
					// 수동 스킬이 없는 대상
					return 0f;
				}

				// Turns the cooldown into a share of 100: a cooldown of 20 yields 100 / 20 = 5, so
				// twenty steps of 5 add up to 100.
				return 100f / _manualActionPointCoolTime;
			}
		}

		/// <summary>
		/// Always returns true; when no exterior data was mapped it does nothing else.
		/// </summary>
		public bool TryPrepare()
		{
			if(_exteriorProto != null)
			{
				_exteriorProto.TryPrepare();
			}
			return true;
		}

		public Vector3 FootPosition => _footPos;

		/// <summary>
		/// Falls back to unit scale (1, 1, 1) when no exterior data was mapped.
		/// </summary>
		public Vector3 BodyScale => _exteriorProto != null ? _exteriorProto.BodyScale : Vector3.one;

		/// <summary>
		/// Hands out the array itself, so a caller that changes its elements changes this proto's
		/// data; the field has no initializer and stays null unless mapping fills it.
		/// </summary>
		public string[] DefaultSkillIDs => _defaultSkillIDs;

		/// <summary>
		/// Guards against both a null and an empty array, returning string.Empty instead of
		/// indexing.
		/// </summary>
		public string FirstDefaultSkillID => _defaultSkillIDs != null && _defaultSkillIDs.Length > 0 ? _defaultSkillIDs[0] : string.Empty;

		public CharExteriorProto ExteriorProto => _exteriorProto;
		#endregion
	}
}
