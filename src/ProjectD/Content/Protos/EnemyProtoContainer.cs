/*
 * Mapped data for one enemy category: skins keyed by string, a list of stat blocks, and an
 * optional growth block read from enemy_infinite_stat. EnemySkin and EnemyStat hold the values
 * that EnemyProto exposes. GrowthStatElement turns a base value and a per-level increment into a
 * value for any level.
 */
using System.Collections.Generic;
using UnityEngine;
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Content.Protos
{
    [Mappable]
    public class EnemyProtoContainer
    {
        [MappingField("enemy_category", MappingFieldOption.Required)]
        public string EnemyCategory = string.Empty;

        [MappingField("enemy_skin", MappingFieldOption.Required)]
        public Dictionary<string, EnemySkin> MapSkinDict = new Dictionary<string, EnemySkin>();

        [MappingField("enemy_stat", MappingFieldOption.Required)]
        public List<EnemyStat> StatList = new List<EnemyStat>();

        /// <summary>
        /// Optional; when the key is absent, the default holds elements whose base and increment
        /// are zero, so every GetTotal returns 0.
        /// </summary>
        [MappingField("enemy_infinite_stat", MappingFieldOption.Optional)]
        public EnemyGrowthStat InfiniteStat = new EnemyGrowthStat();
    }

    [Mappable]
    public class EnemySkin
    {
        [MappingField("spine_file_name", MappingFieldOption.Required)]
        public string SpinePath = string.Empty;

        [MappingField("spine_ani_prefix", MappingFieldOption.Required)]
        public string AniPrefix = string.Empty;

        [MappingField("body_scale", MappingFieldOption.Required)]
        public Vector3 BodyScale = Vector3.one;

        [MappingField("icon_file_name", MappingFieldOption.Required)]
        public string IconFileName = string.Empty;
    }

    [Mappable]
    public class EnemyStat
    {
        [MappingField("hp", MappingFieldOption.Required)]
        public float MaxHp = 0.0f;

        [MappingField("moving_speed", MappingFieldOption.Required)]
        public float MovingSpeed = 0.0f;

        [MappingField("exp", MappingFieldOption.Required)]
        public float Exp = 100.0f;
        
        [MappingField("drop_money", MappingFieldOption.Required)]
        public int DropMoney = 0;

        [MappingField("score", MappingFieldOption.Required)]
        public int Score = 0;

        /// <summary>
        /// The defense rates are optional and default to 0 when missing.
        /// </summary>
        [MappingField("def_attack_rate", MappingFieldOption.Optional)]
        public float AttackDefenseRate = 0.0f;

        [MappingField("def_skill_rate", MappingFieldOption.Optional)]
        public float SkillDefenseRate = 0.0f;
    }

    [Mappable]
    public class EnemyGrowthStat
    {
        [MappingField("hp", MappingFieldOption.Optional)]
        public GrowthStatElement MaxHp = new GrowthStatElement();

        [MappingField("moving_speed", MappingFieldOption.Optional)]
        public GrowthStatElement MovingSpeed = new GrowthStatElement();

        [MappingField("exp", MappingFieldOption.Optional)]
        public GrowthStatElement Exp = new GrowthStatElement();

        [MappingField("drop_money", MappingFieldOption.Optional)]
        public GrowthStatElement DropMoney = new GrowthStatElement();

        [MappingField("score", MappingFieldOption.Optional)]
        public GrowthStatElement Score = new GrowthStatElement();

        [MappingField("def_attack_rate", MappingFieldOption.Optional)]
        public GrowthStatElement AttackDefenseRate = new GrowthStatElement();

        [MappingField("def_skill_rate", MappingFieldOption.Optional)]
        public GrowthStatElement SkillDefenseRate = new GrowthStatElement();
    }

    /// <summary>
    /// Linear per-level growth; its private fields are filled only through their mapping
    /// attributes.
    /// </summary>
    [Mappable]
    public class GrowthStatElement
    {
        [MappingField("base_value", MappingFieldOption.Required)]
        float _startValue;

        [MappingField("add_value", MappingFieldOption.Optional)]
        float _addValue;

        /// <summary>
        /// Level 1 or below gives the base value, and each level above 1 adds one increment. A base
        /// of 100 with an increment of 10 gives 140 at level 5.
        /// </summary>
        public float GetTotal(int lv)
        {
            if(lv > 0)
            {
                return _startValue + (_addValue * (float)(lv - 1));
            }
            else
            {
                return _startValue;
            }
        }
    }
}
