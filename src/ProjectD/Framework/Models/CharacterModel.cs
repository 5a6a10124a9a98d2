/*
 * Holds the battle state of one character and advances it over time: stats from mapped fields and
 * a character proto, an action-point gauge that queues the next automatic action skill, timed
 * status conditions, a damage shield, targeting, death, and the UI views bound to its attributes.
 * BindCharacterProto has to run before preparation or any stat, skill or UI access, because most
 * members read the proto. Preparation then fills health to the maximum, builds the action skills,
 * and resolves immunity and the target rule. The per-frame and AI updates tick the condition,
 * shield, untargetable and corpse timers and the default attack. Damage and healing enter through
 * AddHp, pass through the shield into health, and may end in Die. Every change is reported through
 * window and object events and through TrySyncAttrUIViews, which is handled in the attribute
 * switch of _TrySyncUIView.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Factories;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.States;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Events;
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Framework.Models
{
    /// <summary>
    /// Fields with a MappingField attribute are tied to the listed keys. _healthPoint has no
    /// attribute and gets its value only from preparation, from TryPrepare(hp), or from damage,
    /// healing and death.
    /// </summary>
    [Mappable]
    public class CharacterModel : ActorModel
    {
        [MappingField("id", MappingFieldOption.Required)]
        public string CharacterID = string.Empty;

        [MappingField("lv", MappingFieldOption.Required)]
        protected int _curExpLevel = 0;

        [MappingField("star", MappingFieldOption.Required)]
        private int _curStar = 0;

        [MappingField("rank", MappingFieldOption.Optional)]
        private int _curRank = 0;

        /// <summary>
        /// Current health, starting at zero. _OnTryPrepare sets it to _maxHealthPoint.
        /// _DamageHealthPoint lowers it with a floor of zero, _RecoverHealthPoint raises it up to
        /// MaxHealthPoint, and Die or _TryReserveDie set it to zero.
        /// </summary>
        private float _healthPoint = 0.0f;
        [MappingField("hp", MappingFieldOption.Optional)]
        protected float _maxHealthPoint = 0.0f;
        [MappingField("attack", MappingFieldOption.Optional)]
        protected float _attackPoint = 0.0f;
        [MappingField("defence", MappingFieldOption.Optional)]
        protected float _defencePoint = 0.0f;
        [MappingField("hp_regen", MappingFieldOption.Optional)]
        protected float _hpRegen = 0.0f;
        [MappingField("critical_prob", MappingFieldOption.Optional)]
        private float _criticalProb = 0.0f;
        [MappingField("critical_scale_add", MappingFieldOption.Optional)]
        private float _criticalScaleAdd = 0.0f;
        [MappingField("dodge_prob", MappingFieldOption.Optional)]
        private float _dodgeProb = 0.0f;
        [MappingField("mind_point", MappingFieldOption.Optional)]
        private int _mindPoint = 0;
        /// <summary>
        /// Per-element defence. An element with no entry reads as 0 through GetBaseElementDefence.
        /// </summary>
        [MappingField("elemental_defence", MappingFieldOption.Optional)]
        private Dictionary<ElementalType, float> _elementalDefencePoints = new Dictionary<ElementalType, float>();

        [MappingField("boss", MappingFieldOption.Optional)]
        private bool _isBoss = false;
        /// <summary>
        /// Set only when the bound trait names a trigger skill that the factory builds and that
        /// passes TryPrepare. It stays null otherwise, so the trigger-skill lookups below test it
        /// for null before use.
        /// </summary>
        private TriggerActionSkillModel _triggerActionSkillModel = null;

        /// <summary>
        /// For characters outside the human team, the action-point gauge charges only while this is
        /// true; see UpdateActionPoint.
        /// </summary>
        public bool IsInCurrentWave = false;

        public string LastDamageGiverObjectID = string.Empty;

        #region Action Skill
        private TraitProto _traitProto = TraitProto.EmptyTrait;
        public TraitProto TraitProto
        {
            get
            {
                return _traitProto;
            }
        }

        /// <summary>
        /// A null trait is ignored and the previous trait stays. The trigger skill is stored only
        /// when its TryPrepare succeeds; if it fails, any trigger skill bound earlier remains. Call
        /// this before preparation, because _OnTryPrepare reads TraitProto for the target rule and
        /// the immunity type.
        /// </summary>
        public void BindTraitProto( TraitProto traitProto )
        {
            if( traitProto == null )
                return;

            // Set Trait
            _traitProto = traitProto;

            // Set TriggerActionSkill
            var triggerActionSkillID = traitProto.TriggerActionSkillID;
            if( !string.IsNullOrEmpty( triggerActionSkillID ) )
            {
                var triggerActionSkill = StaticSingleton<TriggerActionSkillModelFactory>.Instance.MakeTriggerActionSkill( triggerActionSkillID );
                if( triggerActionSkill.TryPrepare() )
                {
                    triggerActionSkill.BindCharacterModel( this );
                    _triggerActionSkillModel = triggerActionSkill;
                }
            }
        }

        /// <summary>
        /// Action skills keyed by skill ID, filled by _OnTryPrepareActionSkill. Existing entries
        /// are reused with fresh raw data on later preparations instead of being rebuilt.
        /// </summary>
        private Dictionary<string, ActionSkillModel> _actionSkillDict = new Dictionary<string, ActionSkillModel>();
        /// <summary>
        /// ID of the action skill queued to fire once the gauge is full. Empty means nothing is
        /// queued, which also hides the SkillWaiting view.
        /// </summary>
        private string _nextAutoActionSkillID = string.Empty;
        public string NextAutoActionSkillID { get { return _nextAutoActionSkillID; } }

        /// <summary>
        /// Raw settings for each skill, keyed by skill ID. Every ID in the proto's ActionSkillIDs
        /// needs an entry here, or action-skill preparation stops and returns false.
        /// </summary>
        [MappingField("action_skills", MappingFieldOption.Optional)]
        public Dictionary<string, Dictionary<string,object>> _rawActionSkills = new Dictionary<string, Dictionary<string, object>>();

        public List<int> ActionSkillSequence { get { return _charProto.AutoActionSkillSequence; } }
        public List<float> AutoActionCooltime { get { return _charProto.AutoActionSkillCoolTime; } }

        /// <summary>
        /// The index refers to ActionSkillModels. If it is out of range, only the queued ID is
        /// cleared: unlike ReleaseNextAutoActionSkill, the SkillWaiting view is not synced and the
        /// gauge is not reset.
        /// </summary>
        public void ReserveNextAutoActionSkill( int index, float coolTime )
        {
            if( ActionSkillModels.Count > index )
            {
                string actionSkillID = ActionSkillModels[ index ].ActionSkillID;
                _ReserveNextAutoActionSkill( actionSkillID, coolTime );
            }
            else
            {
                _nextAutoActionSkillID = string.Empty;
            }
        }
        
        public void ReleaseNextAutoActionSkill()
        {
            _nextAutoActionSkillID = string.Empty;
            TrySyncAttrUIViews( "SkillWaiting" );
        }

        /// <summary>
        /// The charge rate is set so that the gauge fills in coolTime units of update time. For
        /// example, with _maxActionPoint 100 and coolTime 4, the rate is 25, and UpdateActionPoint
        /// reaches 100 after 4 units. An ID missing from the dictionary releases the queue instead.
        /// </summary>
        private void _ReserveNextAutoActionSkill( string actionSkillID, float coolTime )
        {
            if( !_actionSkillDict.ContainsKey( actionSkillID ) )
            {
                ReleaseNextAutoActionSkill();
                return;
            }

            _nextAutoActionSkillID = actionSkillID;
            _actionPointChargeAmount = _maxActionPoint / coolTime;

            // If the boss skill dialogue flag is off, it is turned back on and the dialogue index
            // advances once per such reservation.
            if( !_enableBossSkillDialogue )
			{
                _enableBossSkillDialogue = true;
                _bossSkillDialogueIdx++;
			}

            // Every successful reservation restarts the gauge from zero, so the new cooldown
            // counts from now.
            ResetActionPoint();
            TrySyncAttrUIViews( "SkillWaiting" );
        }

        /// <summary>
        /// Builds or refreshes one ActionSkillModel for each ID in the proto's list, feeding it the
        /// matching raw data. It then marks at most one skill as emphasised. Returning false fails
        /// the whole character preparation in _OnTryPrepare.
        /// </summary>
        private bool _OnTryPrepareActionSkill()
        {
            var factory = StaticSingleton<ActionSkillModelFactory>.Instance;
            var actionSkillIDs = _charProto.ActionSkillIDs;
            for( int i = 0 ; i < actionSkillIDs.Count ; ++i )
            {
                string actionSkillID = actionSkillIDs[ i ];

                Dictionary<string, object> rawSkillData = null;
                // A missing raw entry aborts at once. Skills handled earlier in the loop stay in
                // the dictionary.
                if( !_rawActionSkills.TryGetValue( actionSkillID, out rawSkillData ) )
                    return false;

                ActionSkillModel actionSkillModel = null;
                // Reuse path: the existing model gets new raw data and must prepare again. If it
                // fails, the continue skips clearing its emphasis flag.
                if( _actionSkillDict.TryGetValue( actionSkillID, out actionSkillModel ) )
                {
                    actionSkillModel.SetRawSkillData( rawSkillData );
                    if( !actionSkillModel.TryPrepare() )
                        continue;
                }
                else
                {
                    // New skills are bound to this character before being stored. A null result
                    // from the factory is not stored, and the loop goes on.
                    var actionSkill = factory.MakeActionSkillModel( actionSkillID, rawSkillData );
                    if( actionSkill != null )
                    {
                        actionSkill.BindCharacterModel( this );
                        _actionSkillDict.Add( actionSkillID, actionSkill );
                    }
                    actionSkillModel = actionSkill;
                }

                if( actionSkillModel != null )
                    actionSkillModel.IsEmphasisOn = false;
            }

            // Only human-team characters and bosses get an emphasised skill, and it is the last ID
            // in the proto's list. Other characters keep every skill unemphasised.
            var emphasisSkillID = string.Empty;
            if( actionSkillIDs.Count > 0 )
            {
                if( TeamModel.IsHumanTeam )
                    emphasisSkillID = actionSkillIDs.Last();
                else if( IsBoss )
                    emphasisSkillID = actionSkillIDs.Last();
            }

            ActionSkillModel emphasisModel = null;
            if( _actionSkillDict.TryGetValue( emphasisSkillID, out emphasisModel ) )
            {
                emphasisModel.IsEmphasisOn = true;
            }

            return true;
        }

        /// <summary>
        /// The gauge maximum comes from the app config. It is both the cap in SetDeltaActionPoint
        /// and the numerator of the charge rate.
        /// </summary>
        private float _maxActionPoint
        {
            get { return StaticSingleton<AppConfig>.Instance.CharMaxAP; }
        }

        /// <summary>
        /// Gauge gain per unit of timeDelta. It starts as the proto's ActionPointTimeDelta in
        /// BindCharacterProto and is replaced by max / coolTime on each reservation.
        /// </summary>
        private float _actionPointChargeAmount = 0.0f;
        private float _ActionPointChargeAmount
        {
            get { return _actionPointChargeAmount; }
        }

        public bool IsActionSkillPreparing
        {
            get
            {
                foreach( var actionSkill in ActionSkillModels )
                {
                    if( actionSkill.IsPreparing )
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Also counts the trigger skill, which IsActionSkillPreparing does not. This matters in
        /// Die, where a playing skill defers death but a preparing one is cancelled.
        /// </summary>
        public bool IsActionSkillPlaying
        {
            get
            {
                foreach( var actionSkill in ActionSkillModels )
                {
                    if( actionSkill.IsPlaying )
                        return true;
                }

                if( TriggerActionSkillModel != null )
                {
                    if( TriggerActionSkillModel.IsPlaying )
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the first regular skill that is playing or preparing. Only if none is found does
        /// it return the trigger skill, and only while that one is playing. Otherwise it returns
        /// null.
        /// </summary>
        public ActionSkillModel CurrentActionSkillModel
        {
            get
            {
                foreach( var actionSkill in ActionSkillModels )
                {
                    if( actionSkill.IsPlaying
                        || actionSkill.IsPreparing )
                        return actionSkill;
                }

                if( TriggerActionSkillModel != null )
                {
                    if( TriggerActionSkillModel.IsPlaying )
                        return TriggerActionSkillModel;
                }

                return null;
            }
        }

        /// <summary>
        /// Current gauge value. SetDeltaActionPoint caps it at _maxActionPoint, and
        /// ResetActionPoint returns it to zero.
        /// </summary>
        [MappingField("ap", MappingFieldOption.Optional)]
        private float _curActionPoint = 0.0f;
        public float CurActionPoint { get { return _curActionPoint; } }

        ////////////////////////////////
        // Property : IsActionPointCharged
        public bool IsActionPointCharged
        {
            get
            {
                // A dead or dying character never counts as charged. Because of this, its
                // IconWithAP stays grey and the charged wheel views stay hidden.
                if( !IsAlive )
                    return false;

                return _curActionPoint >= _maxActionPoint;
            }
        }

        private bool _actionSkillDisable = false;
        /// <summary>
        /// Stores the inverse of the argument and notifies windows, even when the value did not
        /// change.
        /// </summary>
        public void SetActionSkillEnable( bool enable )
        {
            _actionSkillDisable = !enable;
            WindowEventManager.RaiseEvent( new CharActionSkillEnableChangedWindowEvent( ObjectID ) );
        }

        public bool IsActionSkillDisable { get { return _actionSkillDisable;  } }

        /// <summary>
        /// A positive or zero delta is ignored once the gauge is full. This is why the charged
        /// syncs and events below fire only on the call that first reaches the cap. A negative
        /// delta still applies when the gauge is full. For example, with max 100, current 95 and
        /// delta 10, the gauge is capped at 100 and the charged events are raised.
        /// </summary>
        public void SetDeltaActionPoint( float deltaActionPoint )
        {
            if( IsActionPointCharged && deltaActionPoint >= 0.0f )
                return;

            _curActionPoint += deltaActionPoint;
            _curActionPoint = Math.Min( _curActionPoint, _maxActionPoint );
            TrySyncAttrUIViews( "TurnProgress" );
            TrySyncAttrUIViews( "WheelIcon" );
            TrySyncAttrUIViews( "WheelIconBG" );
            TrySyncAttrUIViews( "WheelChargedIcon" );
            TrySyncAttrUIViews( "WheelChargedIconBG" );

            if( IsActionPointCharged )
            {
                TrySyncAttrUIViews( "ActionPointNotCharged" );
                TrySyncAttrUIViews( "IconWithAP" );
                foreach( var actionSkill in ActionSkillModels )
                    actionSkill.SyncAllUIViews();
                WindowEventManager.RaiseEvent( new CharacterActionPointChargedWindowEvent( this ) );
                ObjectEventManager.RaiseEvent( new CharacterActionPointChargedObjectEvent( ObjectID ) );
            }
        }

        /// <summary>
        /// Clears the gauge and refreshes every gauge-related view and every action skill's views,
        /// then raises the reset event. _ReserveNextAutoActionSkill relies on this to start each
        /// cooldown.
        /// </summary>
        public void ResetActionPoint()
        {
            _curActionPoint = 0.0f;
            TrySyncAttrUIViews( "ActionPointNotCharged" );
            TrySyncAttrUIViews( "IconWithAP" );
            TrySyncAttrUIViews( "TurnProgress" );
            TrySyncAttrUIViews( "WheelIcon" );
            TrySyncAttrUIViews( "WheelIconBG" );
            TrySyncAttrUIViews( "WheelChargedIcon" );
            TrySyncAttrUIViews( "WheelChargedIconBG" );
            foreach( var actionSkill in ActionSkillModels )
                actionSkill.SyncAllUIViews();
            WindowEventManager.RaiseEvent( new ActionSkillResetWindowEvent( ObjectID ) );
        }

        /// <summary>
        /// Non-human characters do not charge while RESTING or while outside the current wave. A
        /// condition with AP_CHARGE_BAN blocks charging for every team. Otherwise the gain is
        /// timeDelta times the current charge rate.
        /// </summary>
        public void UpdateActionPoint( float timeDelta )
        {
            if( !TeamModel.IsHumanTeam && StateID == "RESTING" )
                return;

            if( !TeamModel.IsHumanTeam && !IsInCurrentWave )
                return;

            if( !IsActionPointChargeBan() )
                SetDeltaActionPoint( timeDelta * _ActionPointChargeAmount );
        }

        /////////////////////////
        // SkillPoint
        private int _curSkillPoint = 0;

        public int CurSkillPoint { get { return _curSkillPoint; } }
        /// <summary>
        /// The cap comes from the app config. SetDeltaSkillPoint limits only the upper side.
        /// </summary>
        private int _maxSkillPoint { get { return StaticSingleton<AppConfig>.Instance.CharMaxSkillPoint; } }

        public void SetDeltaSkillPoint( int deltaSkillPoint )
        {
            _curSkillPoint += deltaSkillPoint;
            _curSkillPoint = Math.Min( _curSkillPoint, _maxSkillPoint );
            WindowEventManager.RaiseEvent( new CharActionSkillEnableChangedWindowEvent( ObjectID ) );
        }
		#endregion

        #region Item and Money
        private int _possessedMoney = 0;
        public int PossessedMoney { get { return _possessedMoney; } }

        private List<string> _possessedItems = null;
        public List<string> PossessedItems { get { return _possessedItems; } }

        private int _luckyPossessedMoney = 0;
        public int LuckyMoney { get { return _luckyPossessedMoney; } }

        /// <summary>
        /// Stores the given list reference itself. Leaving itemIDs out sets PossessedItems to null.
        /// </summary>
        public void SetPossession( int money, List<string> itemIDs = null)
        {
            _possessedMoney = money;
            _possessedItems = itemIDs;
        }

        public void SetLuckyMoney( int luckyMoney )
        {
            _luckyPossessedMoney = luckyMoney;
        }
        #endregion

        #region Death
        private string _slotName = string.Empty;
        public string SlotName { get { return _slotName; } }

        public void SetSlotName( string slotName )
        {
            _slotName = slotName;
        }

        // CorpseRemainTime
        private float _corpseRemainingTime = 0.0f;
        /// <summary>
        /// Set from the proto when the character dies, then counted down per frame while dead.
        /// IsVoidTime becomes true once it is no longer positive.
        /// </summary>
        public float CorpseRemainTime { get { return _corpseRemainingTime; } }
        #endregion

        #region RelativePositiong
        /// <summary>
        /// Offset of the start position from the team's base position, computed in Start.
        /// </summary>
        private Vector3 _relativePos = Vector3.zero;

        public Vector3 RelativePosition
        {
            get
            {
                return _relativePos;
            }
        }
        #endregion


        #region LevelUp
        /// <summary>
        /// Stats are linear in the level: for example, a proto max HP of 500 with lvStatHP 20 at
        /// level 10 gives 700. Current health is not touched here, so the new maximum takes effect
        /// as health when _OnTryPrepare refills it.
        /// </summary>
        public void ApplyLevelStat( float lvStatHP, float lvStatAtk, float lvStatDef, int level )
        {
            _curExpLevel = level;
            _maxHealthPoint = _charProto.MaxHealthPoint + lvStatHP * level;
            _attackPoint = _charProto.AttackPoint + lvStatAtk * level;
            _defencePoint = _charProto.DefencePoint + lvStatDef * level;
        }
        #endregion


        #region AccessProperty
        /// <summary>
        /// Looks up base values by name, without condition modifiers. "AttackDelay" returns 1, and
        /// any other unknown name returns 0.
        /// </summary>
        public float GetBaseStatValue( string statName )
        {
            switch( statName )
            {
                case "MaxHealthPoint":
                    return _maxHealthPoint;
                case "HealthPoint":
                    return _healthPoint;
                case "AttackPoint":
                    return _attackPoint;
                case "DefencePoint":
                    return _defencePoint;
                case "AttackDelay":
                    return  1;
                default:
                    return 0;
            }
        }

        public float GetBaseElementDefence( ElementalType elementType )
        {
            float defenceValue = 0.0f;
            if( !_elementalDefencePoints.TryGetValue( elementType, out defenceValue ) )
            {
                return 0.0f;
            }

            return defenceValue;
        }

        /// <summary>
        /// The integer level is exposed as a float.
        /// </summary>
        public float Level { get { return _curExpLevel; } }
        public float MaxHealthPoint { get { return _maxHealthPoint; } }
        public float HealthPoint { get { return _healthPoint; } }
        public bool IsBoss { get { return _isBoss; } }
        private float _remainNotTargetableTime = 0.0f;
        /// <summary>
        /// Replaces any remaining untargetable time rather than adding to it. While it stays
        /// positive, IsUnderAttackedBan returns true.
        /// </summary>
        public void SetNotTargetableTime( float duration )
        {
            _remainNotTargetableTime = duration;
        }
        private void _UpdateNotTargetableTime( float deltaTime )
        {
            if( _remainNotTargetableTime > 0.0f )
                _remainNotTargetableTime -= deltaTime;
        }

        private float _protectiveHP = 0.0f;
        private float _protectiveTime = 0.0f;
        public bool IsProtetive { get { return _protectiveHP > 0.0f; } }
        /// <summary>
        /// Replaces the current shield and timer. With a duration of zero or less,
        /// _UpdateProtectiveHPTime returns early, so the shield lasts until damage uses it up.
        /// </summary>
        public void SetProtectiveHP( float ProtectivePoint, float duration )
        {
            _protectiveHP = ProtectivePoint;
            _protectiveTime = duration;
        }

        /// <summary>
        /// The shield is removed on the tick that takes the timer to zero or below, whatever amount
        /// of it is left.
        /// </summary>
        public void _UpdateProtectiveHPTime( float deltaTime )
        {
            if( _protectiveTime <= 0.0f ) return;
            _protectiveTime -= deltaTime;
            if( _protectiveTime <= 0.0f )
                _protectiveHP = 0.0f;
        }

        ///////////////////////////////
        // CharExteriorProto
        protected CharacterProto _charProto = null;
        private CharExteriorProto _exteriorProto = null;
        private CharTextProto _charTextProto = null;
        public string InGameTwinkleClassInconName { get { return _charProto.InGameTwinkleClassInconName; } }

        ///////////////////
        // Stat
        public float AttackPoint
        {
            // Base attack plus the accumulated ATK_UP minus ATK_DOWN, floored at zero. For
            // example, 100 + 30 − 150 gives 0 instead of −20. The defence and critical getters
            // below follow the same pattern with their own condition types.
            get
            {
                float resultPoint = _attackPoint;
                // ATK_UP
                if( _tmpStatDict.ContainsKey( ConditionAffectType.ATK_UP ) )
                    resultPoint += _tmpStatDict[ ConditionAffectType.ATK_UP ];
                // ATK_DOWN
                if( _tmpStatDict.ContainsKey( ConditionAffectType.ATK_DOWN ) )
                    resultPoint -= _tmpStatDict[ ConditionAffectType.ATK_DOWN ];

                resultPoint = UnityEngine.Mathf.Max( 0.0f, resultPoint );

                return resultPoint;
            }
        }

        public float DefencePoint
        {
            get
            {
                float resultPoint = _defencePoint;
                // DEF_UP
                if( _tmpStatDict.ContainsKey( ConditionAffectType.DEF_UP ) )
                    resultPoint += _tmpStatDict[ ConditionAffectType.DEF_UP ];
                // DEF_DOWN
                if( _tmpStatDict.ContainsKey( ConditionAffectType.DEF_DOWN ) )
                    resultPoint -= _tmpStatDict[ ConditionAffectType.DEF_DOWN ];

                resultPoint = UnityEngine.Mathf.Max( 0.0f, resultPoint );

                return resultPoint;
            }
        }

        public ElementalType ElementalType { get { return _charProto.ElementalType; } }

        public float CriticalProb
        {
            get
            {
                float resultPoint = _criticalProb;
                // CRI_PROB_UP
                if( _tmpStatDict.ContainsKey( ConditionAffectType.CRI_PROB_UP ) )
                    resultPoint += _tmpStatDict[ ConditionAffectType.CRI_PROB_UP ];
                // CRI_PROB_DOWN
                if( _tmpStatDict.ContainsKey( ConditionAffectType.CRI_PROB_DOWN ) )
                    resultPoint -= _tmpStatDict[ ConditionAffectType.CRI_PROB_DOWN ];

                resultPoint = UnityEngine.Mathf.Max( 0.0f, resultPoint );

                return resultPoint;
            }
        }

        public float CriticalScaleAdd
        {
            get
            {
                float resultPoint = _criticalScaleAdd;
                // CRI_SCALE_UP
                if( _tmpStatDict.ContainsKey( ConditionAffectType.CRI_SCALE_UP ) )
                    resultPoint += _tmpStatDict[ ConditionAffectType.CRI_SCALE_UP ];
                // CRI_SCALE_DOWN
                if( _tmpStatDict.ContainsKey( ConditionAffectType.CRI_SCALE_DOWN ) )
                    resultPoint -= _tmpStatDict[ ConditionAffectType.CRI_SCALE_DOWN ];

                resultPoint = UnityEngine.Mathf.Max( 0.0f, resultPoint );

                return resultPoint;
            }
        }

        /// <summary>
        /// Returns the mapped value with no condition modifiers, converted to float.
        /// </summary>
        public float MindPoint
        {
            get
            {
                int resultPoint = _mindPoint;
				return resultPoint;
            }
        }

        public float MoveSpeed
        {
            get
            {
                // The proto speed scaled by the moving percentage. At the default 100 percent this
                // equals the proto speed; at 50 it is half.
                float resultPoint = _charProto.MoveSpeed * _movingFrequencyPercent * 0.01f;
                resultPoint = UnityEngine.Mathf.Max( 0.0f, resultPoint );
                return resultPoint;
            }
        }

        public float SightRange { get { return _charProto.SightRange; } }
        #endregion

		#region PlayerStatus and Condition
        #region Condition stat
        /// <summary>
        /// Condition effects do not stack: the strongest DAMAGE_REDUCE_SCALE value wins. For
        /// example, conditions of 0.2 and 0.35 give 0.35, and having none gives 0.
        /// </summary>
        public float GetReduceDamageRate()
        {
            var result = 0.0f;
            foreach( var condition in _conditionModels )
            {
                var nowCondition = condition.ConditionAffect;

                if( nowCondition != null && nowCondition.Type == ConditionAffectType.DAMAGE_REDUCE_SCALE )
                    result = UnityEngine.Mathf.Max( result, condition.AffectRelativeValue );
            }

            return result;
        }

        /// <summary>
        /// Cycles through the proto's delay list by index. For example, delays [1.0, 1.5] at index
        /// 3 give 1.5. A null or empty list gives 2.0.
        /// </summary>
        public float GetDefaultAttackDelay(int index)
        {
            if( DefaultAttackDelay == null )
                return 2.0f;

            if( DefaultAttackDelay.Count == 0 )
                return 2.0f;
            
            return DefaultAttackDelay[ index % DefaultAttackDelay.Count ];
        }

        public float DodgeProb
        {
            get
            {
                float resultPoint = _dodgeProb;
                // DODGE_PROB_UP
                if( _tmpStatDict.ContainsKey( ConditionAffectType.DODGE_PROB_UP ) )
                    resultPoint += _tmpStatDict[ ConditionAffectType.DODGE_PROB_UP ];
                // DODGE_PROB_DOWN
                if( _tmpStatDict.ContainsKey( ConditionAffectType.DODGE_PROB_DOWN ) )
                    resultPoint -= _tmpStatDict[ ConditionAffectType.DODGE_PROB_DOWN ];

                // Unlike the other stats, dodge is also capped, at 0.5. For example, 0.4 + 0.3
                // gives 0.5.
                resultPoint = Mathf.Clamp( resultPoint, 0.0f, 0.5f );

                return resultPoint;
            }
        }

        /// <summary>
        /// Both percentages default to 100, which makes MovingFrequency and CastingFrequency equal
        /// 1.
        /// </summary>
        private float _movingFrequencyPercent = 100.0f;
        private float _castingFrequencyPercent = 100.0f;

		public float MovingFrequency
		{
			get { return _movingFrequencyPercent * 0.01f; }
		}
		public float CastingFrequency
		{
			get { return _castingFrequencyPercent * 0.01f; }
		}
        #endregion

        #endregion

        #region Prepare and Update
        /// <summary>
        /// Health is refilled first. If action-skill or immunity preparation fails, preparation
        /// stops and the remaining steps are skipped, including the target rule.
        /// </summary>
        protected override bool _OnTryPrepare()
        {
            _healthPoint = _maxHealthPoint;

            if( !_OnTryPrepareActionSkill() )
                return false;

            if( !_OnTryPrepareImmuneProto() )
                return false;

            // A rule set on the trait overrides the defaults. Without one, the human team targets
            // the nearest enemy and other teams prefer smaller team indices.
            if( !TraitProto.TargetSelectRule.Equals( TargetSelectRule.NONE ) )
                TargetSelectRule = TraitProto.TargetSelectRule;
            else if( TeamModel.IsHumanTeam )
                TargetSelectRule = TargetSelectRule.NEAREST;
            else
                TargetSelectRule = TargetSelectRule.PREFER_SMALLER_TEAM_INDEX;

            return true;
        }

        /// <summary>
        /// The clamp runs after TryPrepare whatever it returns, so it replaces the refilled health.
        /// For example, hp 900 with a maximum of 700 gives 700, and −5 gives 0.
        /// </summary>
        public bool TryPrepare( float hp )
        {
            var result = TryPrepare();
            _healthPoint = Mathf.Clamp( hp, 0.0f, _maxHealthPoint );
            return result;
        }

        /// <summary>
        /// The relative position is computed after Refresh, from the starting position minus the
        /// team's base position.
        /// </summary>
        public void Start()
        {
            Refresh();
            _relativePos = _initPos - TeamModel.BasePosition;
        }

        /// <summary>
        /// Pausing only stops the living character's timers: conditions, shield and untargetable
        /// time. The corpse timer of a dead character keeps running even while paused.
        /// </summary>
        public virtual void UpdateTimePerFrame( float timeDelta )
        {
            if( IsAlive )
            {
                if( _paused )
                    return;

                _UpdateConditionTimes( timeDelta );
                _UpdateProtectiveHPTime( timeDelta );
                _UpdateNotTargetableTime( timeDelta );
            }
            else
            {
                _UpdateCorpseTime( timeDelta );
            }
        }

        /// <summary>
        /// Boss characters also check the HP dialogue threshold and refresh the BossHP view on
        /// every AI tick.
        /// </summary>
        public virtual void UpdateTimeForAI( float timeDelta )
        {
            if( !IsAlive )
                return;

            _UpdateSkillTimes( timeDelta );

            if( IsBoss )
            {
                _CheckBossState();
                TrySyncAttrUIViews( "BossHP" );
            }
        }

        /// <summary>
        /// Must be called before preparation and before any member that reads _charProto. The order
        /// matters: _BindDefaultSkillProtos reads DefaultAttackRange from the proto that was just
        /// stored, and _BindTextProto looks up text by CharacterID.
        /// </summary>
        public virtual void BindCharacterProto( CharacterProto charProto )
        {
            _charProto = charProto;
            _exteriorProto = _charProto.ExteriorProto;
            _BindDefaultSkillProtos( charProto.DefaultSkillIDs );
            _BindTextProto();
            _actionPointChargeAmount = _charProto.ActionPointTimeDelta;
        }
        #endregion

        #region DefaultSkill

        public CharacterProto CharacterProto { get { return _charProto; } }
        public CharExteriorProto CharExteriorProto { get { return _exteriorProto; } }

        private List<float> DefaultAttackDelay
        {
            get { return _charProto.DefaultAttackDelay; }
        }

        public float ThinkingTimeSpan { get { return _charProto.ThinkingTimeSpan; } }
        public float ApproachableRadius { get { return _charProto.ApproachableRadius; } }
        public Vector3 ShootPos { get { return _charProto.ShootPos; } }
        public TargetSelectRule TargetSelectRule { get; private set; }

        /// <summary>
        /// A proto limit of zero or less falls back to 3 for melee characters and 100 for others.
        /// </summary>
        public int ApproachableLimit
        {
            get
            {
                if( _charProto.ApproachableLimit <= 0 )
                {
                    if( IsMelee )
                        return 3;
                    else
                        return 100;
                }

                return _charProto.ApproachableLimit;
            }
        }

        /// <summary>
        /// A default attack range of 2 or less counts as melee.
        /// </summary>
        public bool IsMelee
        {
            get
            {
                if( DefaultAttackRange > 2 ) return false;
                return true;
            }
        }

        public int DefaultAttackRange { get { return _charProto.DefaultAttackRange; } }
        public Vector3 BodyScale { get { return _exteriorProto.BodyScale; } }
        public Vector3 HpBarOffset { get { return _exteriorProto.HpBarOffset; } }
        public string SoundVoice { get { return _exteriorProto.SoundVoice; } }
        public string SoundDie { get { return _exteriorProto.SoundDie; } }
        public string MovingAniName { get { return _exteriorProto.MovingAnimationName; } }

        public CharTextProto CharTextProto { get { return _charTextProto; } }

        /// <summary>
        /// Character text is tried first and monster text is the fallback. _CheckBossState
        /// tolerates a null result.
        /// </summary>
        private void _BindTextProto()
        {
            var tableManager = BehaviourSingleton<TableManager>.Instance;
            var textTable = tableManager.TextTable;
            if( !textTable.TryGetCharText( CharacterID, out _charTextProto ) )
            {
                textTable.TryGetMonsterText( CharacterID, out _charTextProto );
            }
        }

        public DefaultAttackModel _defaultAttackModel = null;
        /// <summary>
        /// A new DefaultAttackModel is created on every call, even if binding fails. The attack
        /// range is passed on only when binding succeeds.
        /// </summary>
        private void _BindDefaultSkillProtos( string[] skillIds )
        {
            _defaultAttackModel = new DefaultAttackModel();
            if( _defaultAttackModel.TryBindDefaultAttackProtoByIDs( skillIds ) )
            {
                _defaultAttackModel.SetDefaultAttackRange( DefaultAttackRange );
            }
        }

        /// <summary>
        /// Keeps the current target only if it is alive and still valid for the default attack.
        /// Otherwise the target is unbound.
        /// </summary>
        public void ResetToDefaultSkill()
        {
            if( IsTargetActorAlive && _defaultAttackModel.TryValidateCasterTarget( this, TargetActorModel ) )
                return;
            UnbindTargetActorModel();
        }

        public void BlockDefaultSkillUpdateTick( int tick )
        {
            _defaultAttackModel.BlockUpdateTicks( tick );
        }

        private void _UpdateSkillTimes( float timeDelta )
        {
            if( !IsAlive ) return;

            _defaultAttackModel.UpdateTimes( timeDelta );
        }

        /// <summary>
        /// Builds a new list from the dictionary values on each access. Callers can iterate it
        /// while skills are added, but repeated access allocates each time.
        /// </summary>
        public List<ActionSkillModel> ActionSkillModels
        {
            get { return _actionSkillDict.Values.ToList(); }
        }

        public TriggerActionSkillModel TriggerActionSkillModel
        {
            get { return _triggerActionSkillModel; }
        }

        /// <summary>
        /// Regular action skills are searched first. The trigger skill is matched by its
        /// ActionSkillID only when no regular skill has that ID.
        /// </summary>
        public bool TryFindActionSkillModel( string skillID, out ActionSkillModel findSkill )
        {
            if( _actionSkillDict.ContainsKey( skillID ) )
            {
                findSkill = _actionSkillDict[ skillID ];
                return true;
            }
            else if( _triggerActionSkillModel != null &&
                     _triggerActionSkillModel.ActionSkillID.Equals( skillID ) )
            {
                findSkill = _triggerActionSkillModel;
                return true;
            }
            findSkill = null;
            return false;
        }

        private bool _HasActionSkillTriggerType( ActionSkillTriggerType triggerType )
        {
            if( _triggerActionSkillModel == null ) return false;

            return _triggerActionSkillModel.TriggerType.Equals( triggerType );
        }

        public SkillType GetSkillType( string skillID )
        {
            return SkillType.DEFAULT;
        }

        public DefaultAttackModel DefaultAttackModel { get { return _defaultAttackModel; } }
        #endregion

        #region Conditions
        private List<ConditionModel> _conditionModels = new List<ConditionModel>();
        public IList<ConditionModel> ConditionModels { get { return _conditionModels.AsReadOnly(); } }

        /// <summary>
        /// Running totals of condition stat modifiers keyed by affect type. They are summed by
        /// AddConditionStat and read by the stat getters.
        /// </summary>
        private Dictionary<ConditionAffectType, float> _tmpStatDict = new Dictionary<ConditionAffectType, float>();

        public void RaiseStartTrigger()
        {
            ObjectEventManager.RaiseEvent( new SkillTriggerObjectEvent( this, SkillTriggerType.START ) );
        }

        /// <summary>
        /// Raises the skill attack trigger event, then forwards the trigger to every active
        /// condition. The kill trigger below follows the same order.
        /// </summary>
        public void RaiseAttackTrigger()
        {
            // SKILL AttackTrigger
            ObjectEventManager.RaiseEvent( new SkillTriggerObjectEvent( this, SkillTriggerType.ATTACK ) );

            foreach( var condition in _conditionModels)
                condition.RaiseAttackTrigger();
        }

        public void RaiseKillTrigger()
        {
            // SKILL KillTrigger
            ObjectEventManager.RaiseEvent( new SkillTriggerObjectEvent( this, SkillTriggerType.KILL ) );
                    
            foreach( var condition in _conditionModels )
                condition.RaiseKillTrigger();
        }

        public void RaiseUseAllSkillTrigger()
        {
            foreach( var condition in _conditionModels )
                condition.RaiseUseAllSkillTrigger();
        }

        // Condition Restrictions
        public bool IsMovingBan()
        {
            return _HasConditionBanType( ConditionBanType.MOVING_BAN );
        }

        /// <summary>
        /// True while the untargetable timer is running, or while a live condition carries
        /// UNDER_ATTACKED_BAN.
        /// </summary>
        public bool IsUnderAttackedBan()
        {
            if( _remainNotTargetableTime > 0.0f )
                return true;
            if( _HasConditionBanType( ConditionBanType.UNDER_ATTACKED_BAN ) )
                return true;
            return false;
        }

        public bool IsBanActivatedSkill()
        {
            if( _HasConditionBanType( ConditionBanType.ATTACK_BAN ) )
                return true;
            return false;
        }

        public bool IsBanActionSkill()
        {
            if( _HasConditionBanType( ConditionBanType.SKILL_BAN ) )
                return true;
            return false;
        }

        public bool IsConfused()
        {
            return _HasConditionBanType( ConditionBanType.CONFUSED );
        }

        public bool IsActionPointChargeBan()
        {
            return _HasConditionBanType( ConditionBanType.AP_CHARGE_BAN );
        }

        public bool IsTaunted()
        {
            return _HasConditionBanType( ConditionBanType.TAUNTED );
        }

        private string _tauntedTargetObjID = string.Empty;
        public string TauntTargetObjectID { get { return _tauntedTargetObjID; } }

        public void SetTauntObjectID( string tauntObjID )
		{
            _tauntedTargetObjID = tauntObjID;
        }

        /// <summary>
        /// Refuses to clear the target while a taunting condition is still active, so the taunt
        /// target survives until the taunt ends.
        /// </summary>
        public bool TryClearTauntObjectID()
		{
            if( IsTaunted() )
                return false;

            _tauntedTargetObjID = string.Empty;
            return true;
        }

        /// <summary>
        /// Conditions that are expired or already reserved for removal are skipped. A reserved
        /// removal therefore lifts its ban at once, even before _UpdateConditionTimes removes it
        /// from the list.
        /// </summary>
        private bool _HasConditionBanType( ConditionBanType banType )
        {
            foreach( var condition in _conditionModels )
            {
                if( condition.IsExpired )
                    continue;

                if(condition.IsRemoveReserved)
                    continue;

                if( condition.HasConditionBanType( banType ) )
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True if any current condition reports a NOT relation with the new category. Expired and
        /// reserved conditions are checked too.
        /// </summary>
        public bool HasConditionIgnoreRelation( string newConditionCategory )
        {
            foreach( var condition in _conditionModels )
            {
                var relationType = condition.GetRelation( newConditionCategory );
                if( relationType == ConditionCategoryRelationType.NOT )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Marks every condition with a DEL relation to the category for removal. The actual
        /// removal and its events happen in the next _UpdateConditionTimes.
        /// </summary>
        public void RemoveConditionByCategory( string newConditionCategory )
        {
            foreach( var condition in _conditionModels )
            {
                var relationType = condition.GetRelation( newConditionCategory );
                if( relationType == ConditionCategoryRelationType.DEL )
                {
                    // Set Remove
                    condition.ReserveRemove();
                }
            }
        }

        /// <summary>
        /// Keeps at most maxCount conditions with the given overlap name and reserves removal for
        /// the earliest ones in list order. For example, with maxCount 2 and 5 matches, the counter
        /// starts at −3, so the first three are reserved. A maxCount of 0 reserves all matches, and
        /// a negative maxCount does nothing. Conditions already reserved are counted as well.
        /// </summary>
        public void RemoveConditionByOverlapInfo( string overlapName, int maxCount )
        {
            if( maxCount < 0 )
                return;

            var removeConds = _conditionModels.FindAll( m => m.OverlapName == overlapName );
            var removeCondCnt = maxCount - removeConds.Count;

            var i = 0;
            while( removeCondCnt < 0 )
            {
                removeConds[ i ].ReserveRemove();
                ++i;
                ++removeCondCnt;
            }
        }

        /// <summary>
        /// The condition's added trigger runs before windows and objects are told about it.
        /// </summary>
        public void AddConditionModel( ConditionModel conditionModel )
        {
            _conditionModels.Add( conditionModel );

            // NOTICE : AddedTrigger
            conditionModel.RaiseAddedTrigger();

            // NOTICE : ActorConditionWindowEvent Added
            WindowEventManager.RaiseEvent( new ActorConditionWindowEvent( this, conditionModel, ConditionStateType.ADDED ) );

            // NOTICE : ActorConditionObjectEvent Added
            ObjectEventManager.RaiseEvent( new ActorConditionObjectEvent( this, conditionModel, ConditionStateType.ADDED ));
        }

        /// <summary>
        /// A positive value heals as skill recovery. Zero or a negative value goes through the
        /// damage path, so even 0 raises the HIT trigger and the condition damage triggers. After
        /// either path, health at or below zero calls Die, which may defer the death.
        /// </summary>
        public void AddHp( float hp, CharacterModel giverModel = null )
        {
            if( hp > 0.0f )
            {
                // Recover
                _RecoverHealthPoint( hp, RecoveryType.SkillRecovery );
            }
            else
            {
                // Damage
                _DamageHealthPoint( Math.Abs(hp) );
            }

            if( _healthPoint <= 0.0f )
            {
                Die( giverModel );
            }
        }

        public void RecoverHp( float hp, RecoveryType recoveryType )
        {
            _RecoverHealthPoint( hp, recoveryType );
        }
        #endregion

        #region Damage And Heal
        /// <summary>
        /// Succeeds when a random value is at most DodgeProb. With DodgeProb 0.3, about 30 percent
        /// of calls succeed.
        /// </summary>
        public bool IsDodgeSucceed()
        {
            if( DodgeProb < UnityEngine.Random.value ) return false;
            return true;
        }

        /// <summary>
        /// Adds to the running total for the type, creating it at zero first. A negative tmpStat
        /// lowers the total, which is how a modifier can be taken back.
        /// </summary>
        public void AddConditionStat( ConditionAffectType affectType , float tmpStat )
        {
            if( !_tmpStatDict.ContainsKey( affectType ) )
                _tmpStatDict[ affectType ] = 0.0f;

            _tmpStatDict[ affectType ] += tmpStat;
        }

        /// <summary>
        /// Conditions do not age while the character is dead or RESTING. All timers are advanced
        /// first, then expired or reserved conditions are removed.
        /// </summary>
        private void _UpdateConditionTimes( float timeDelta )
        {
            if( !IsAlive ) return;

            if( IsInStateIDs(  ActorState.RESTING ))
                return;

            foreach( var condition in _conditionModels )
            {
                condition.UpdateTime( timeDelta );
            }

            // Removes Expired Condition
            _conditionModels.RemoveAll( model =>
            {
                // The removal predicate also raises each removed condition's trigger and its
                // object and window events, so notifications happen exactly as the conditions
                // leave the list.
                if( model.IsExpired || model.IsRemoveReserved )
                {
                    model.RaiseRemovedTrigger();

                    ObjectEventManager.RaiseEvent( new ActorConditionObjectEvent( this, model, ConditionStateType.REMOVED ) );
                    WindowEventManager.RaiseEvent( new ActorConditionWindowEvent( this, model, ConditionStateType.REMOVED ) );
                    return true;
                }
                return false;
            } );
        }
        #endregion

        #region StateMachineDependancy

        public string ReservedStateID = ActorState.RESTING;

        /// <summary>
        /// A DYING, VOID or WINNING character ignores state requests. ForcedChangeState skips this
        /// check.
        /// </summary>
        public override void ChangeState( string stateID )
        {
            if( IsInStateIDs( CharacterState.DYING, ActorState.VOID, CharacterState.WINNING ) )
                return;

            if( !_TryChangeState( stateID ) )
                return;
        }

        /// <summary>
        /// Refreshes the wheel icon views when the character becomes void.
        /// </summary>
        protected override void _OnMakeVoid()
        {
            TrySyncAttrUIViews( "WheelIcon" );
            TrySyncAttrUIViews( "WheelIconBG" );
            TrySyncAttrUIViews( "WheelChargedIcon" );
            TrySyncAttrUIViews( "WheelChargedIconBG" );
        }

        public void ForcedChangeState( string stateID )
        {
            if( !_TryChangeState( stateID ) )
                return;
        }

        /// <summary>
        /// Death can be deferred. If a CHARACTER_DIE trigger skill exists, the first call raises
        /// its trigger and reserves the death, storing the killer and setting health to zero, so
        /// the skill can play. CheckDieReserved later calls Die again, and since _reservedDie is
        /// then set, the trigger branch is skipped. While any action skill is playing, death is
        /// reserved again. A skill that is only preparing is cancelled, and the character then dies
        /// at once.
        /// </summary>
        public virtual void Die( CharacterModel killer )
        {
            if( !IsInStateIDs( CharacterState.DYING, ActorState.VOID ) )
            {
                if ( !_reservedDie )
                {
                    if ( _HasActionSkillTriggerType( ActionSkillTriggerType.CHARACTER_DIE ) )
                    {
                        ObjectEventManager.RaiseEvent( new ActionSkillTriggerObjectEvent( ObjectID, ActionSkillTriggerType.CHARACTER_DIE ) );

                        if( _TryReserveDie( killer ) )
                            return;
                    }
                }
            }

            if( IsActionSkillPlaying )
            {
                if( _TryReserveDie( killer ) )
                    return;
            }
            else if( IsActionSkillPreparing )
            {
                var currentActionSkill = CurrentActionSkillModel;
                if( currentActionSkill != null )
                {
                    currentActionSkill.TryCancelSkill();
                }
            }

            if( IsStateID( ActorState.VOID ) )
                return;

            // Only a successful change into DYING goes on to the UI syncs, the kill trigger, the
            // corpse timer and the death events.
            if( !_TryChangeState( CharacterState.DYING ) )
                return;

            TrySyncAttrUIViews( "IconWithAP" );
            TrySyncAttrUIViews( "DeadCover" );
            TrySyncAttrUIViews( "CellDeadMark" );
            TrySyncAttrUIViews( "DeadMark" );
            TrySyncAttrUIViews( "WheelIcon" );
            TrySyncAttrUIViews( "WheelIconBG" );
            TrySyncAttrUIViews( "WheelChargedIcon" );
            TrySyncAttrUIViews( "WheelChargedIconBG" );

            if( killer != null )
            {
                killer.RaiseKillTrigger();
            }

            // The corpse timer starts here, so IsVoidTime becomes true once the proto's corpse
            // time has passed.
            _healthPoint = 0.0f;
            _corpseRemainingTime = _charProto.CorpseRemainingTime;
            ClearSkillChargePoint();

            ObjectEventManager.RaiseEvent( new SkillTriggerObjectEvent( this, SkillTriggerType.DIE ) );
            ObjectEventManager.RaiseEvent( new CharacterDiedObjectEvent( this, TargetObjectID ) );
            WindowEventManager.RaiseEvent( new CharacterDiedWindowEvent( this, TargetObjectID ) );
            UnbindTargetActorModel();
        }

        /// <summary>
        /// Skips the trigger-skill and playing-skill deferral and does not cancel a preparing
        /// skill. Of the death views it refreshes only IconWithAP. The death events are the same as
        /// in Die.
        /// </summary>
        public void ForcedDie( CharacterModel killer )
        {
            if( IsStateID( ActorState.VOID ) )
                return;

            if( !_TryChangeState( CharacterState.DYING ) )
                return;

            TrySyncAttrUIViews( "IconWithAP" );

            if( killer != null )
            {
                killer.RaiseKillTrigger();
            }

            _healthPoint = 0.0f;
            _corpseRemainingTime = _charProto.CorpseRemainingTime;
            ClearSkillChargePoint();

            ObjectEventManager.RaiseEvent( new SkillTriggerObjectEvent( this, SkillTriggerType.DIE ) );
            ObjectEventManager.RaiseEvent( new CharacterDiedObjectEvent( this, TargetObjectID ) );
            WindowEventManager.RaiseEvent( new CharacterDiedWindowEvent( this, TargetObjectID ) );
            UnbindTargetActorModel();
        }

        private bool _reservedDie = false;
        private CharacterModel _reservedKiller = null;
        /// <summary>
        /// Refused once the character is DYING. Zero health together with the stored killer is what
        /// CheckDieReserved later uses to finish the death.
        /// </summary>
        private bool _TryReserveDie( CharacterModel killer )
        {
            if( IsInStateIDs( CharacterState.DYING ) )
                return false;

            _healthPoint = 0.0f;
            _reservedKiller = killer;
            _reservedDie = true;
            return true;
        }

        /// <summary>
        /// Meant to be polled. If the character is already dying or void, the reservation is
        /// dropped. Otherwise any health at or below zero calls Die with the stored killer, even
        /// when nothing was reserved.
        /// </summary>
        public void CheckDieReserved()
        {
            if( IsInStateIDs( CharacterState.DYING, ActorState.VOID ) )
            {
                _reservedKiller = null;
                _reservedDie = false;
                return;
            }

            if( _healthPoint <= 0.0f )
            {
                Die( _reservedKiller );
            }
        }

        /// <summary>
        /// Only refreshes the SkillWaiting view. SetChargeGaugeEmpty below does the same.
        /// </summary>
        public void ClearSkillChargePoint()
        {
            TrySyncAttrUIViews( "SkillWaiting" );
        }

        public void SetChargeGaugeEmpty()
        {
            TrySyncAttrUIViews( "SkillWaiting" );
        }

        private void _UpdateCorpseTime( float timeDelta )
        {
            if( _corpseRemainingTime > 0.0f )
                _corpseRemainingTime -= timeDelta;
        }

        /// <summary>
        /// True only for a dead character whose corpse timer has run out.
        /// </summary>
        public bool IsVoidTime
        {
            get
            {
                if( IsAlive )
                    return false;

                if( _corpseRemainingTime > 0.0f )
                    return false;

                return true;
            }
        }

        /// <summary>
        /// DYING counts as dead here, even when the base class would still report the character as
        /// alive.
        /// </summary>
        public override bool IsAlive
        {
            get
            {
                if( IsStateID( CharacterState.DYING ) )
                    return false;

                return base.IsAlive;
            }
        }
        #endregion

        #region TargetBind

        private bool _paused = false;
        private ActorModel _targetActorModel = null;
        private string _targetObjectID = string.Empty;

        public void SetGamePaused( bool isPause )
        {
            _paused = isPause;
        }

        /// <summary>
        /// Forwards with a lock duration of 0, so no guide line event is raised.
        /// </summary>
        public void BindTargetActorModel( ActorModel targetActorModel, bool isShowGuideLine = true )
        {
            BindTargetActorModel( targetActorModel, 0.0f );
        }

        /// <summary>
        /// A null target unbinds. Binding a new ID first unbinds the old target, which also resets
        /// the default attack's play count. Rebinding the same ID keeps the stored model and
        /// position and only handles the guide line.
        /// </summary>
        public void BindTargetActorModel( ActorModel targetActorModel, float targetLockedDuration )
        {
            // Target Unbind
            if( targetActorModel == null )
            {
                UnbindTargetActorModel();
                return;
            }

            if( !targetActorModel.ObjectID.Equals( _targetObjectID ) )
            {
                // Bind Target Model
                UnbindTargetActorModel();

                // Set TargetObject
                _targetActorModel = targetActorModel;
                _targetObjectID = targetActorModel.ObjectID;
                _targetPos = targetActorModel.CurrentPosition;
                // The bind event carries an empty previous ID because the old target was unbound
                // just before.
                ObjectEventManager.RaiseEvent( new CharacterTargetBindObjectEvent( ObjectID, string.Empty, _targetObjectID ) );
            }

            // Set GuideLine
            if( targetLockedDuration > 0.0f )
                WindowEventManager.RaiseEvent( new ActorGuideLineWindowEvent( ObjectID, targetLockedDuration ) );
        }

        /// <summary>
        /// The unbind event reports the old ID, read before the fields are cleared. When no target
        /// is bound, nothing happens and no event is raised.
        /// </summary>
        public void UnbindTargetActorModel()
        {
            if( !string.IsNullOrEmpty( _targetObjectID ) )
            {
                ObjectEventManager.RaiseEvent( new CharacterTargetBindObjectEvent( ObjectID, TargetObjectID, string.Empty ) );
                _targetObjectID = string.Empty;
                _targetActorModel = null;
                _defaultAttackModel.ResetPlayCount();
            }
        }

        public bool TryGetAliveTargetCharModel( out CharacterModel outCharModel )
        {
            if( IsTargetActorAlive )
            {
                var target = TargetActorModel;
                if( target is CharacterModel )
                {
                    outCharModel = target as CharacterModel;
                    return true;
                }
            }
            outCharModel = null;
            return false;
        }

        public bool IsTargetObjectID( string objID )
        {
            if( _targetActorModel == null )
                return false;

            return _targetActorModel.IsObjectID( objID );
        }

        /// <summary>
        /// True only when the tested character targets this one, is approaching, and the default
        /// attack model confirms the hold.
        /// </summary>
        public bool DetectHolding( CharacterModel testCharModel )
        {
            if( !testCharModel.IsTargetObjectID( ObjectID ) )
                return false;

            if( !testCharModel.IsStateID( CharacterState.APPROACHING ) )
                return false;

            if( !_defaultAttackModel.DetectHolding( this, testCharModel ) )
                return false;

            return true;
        }

        /// <summary>
        /// A living character target on the same team counts as castable with no range check. An
        /// enemy target must also be in default-attack range.
        /// </summary>
        public bool HasCastableTarget()
        {
            CharacterModel targetModel;
            if( !TryGetAliveTargetCharModel( out targetModel ) ) return false;

            if( targetModel.IsTeamID( TeamID ) ) return true;

            if( !_defaultAttackModel.IsInCastableRange( this, targetModel ) ) return false;

            return true;
        }

        /// <summary>
        /// Besides being alive, the stored model must still match the stored object ID for the
        /// target to count.
        /// </summary>
        public bool IsTargetActorAlive
        {
            get
            {
                if( _targetActorModel == null )
                    return false;

                if( !_targetActorModel.IsAlive )
                    return false;

                if( !_targetActorModel.IsObjectID( _targetObjectID ) )
                    return false;

                return true;
            }
        }

        public ActorModel TargetActorModel { get { return _targetActorModel; } }
        public CharacterModel TargetCharModel { get { return _targetActorModel as CharacterModel; } }
        public string TargetObjectID { get { return _targetObjectID; } }
        #endregion

        #region UI
        /// <summary>
        /// Uses the moving animation while MOVING or APPROACHING, and the waiting animation in
        /// every other state.
        /// </summary>
        public string IdleAnimationName
        {
            get
            {
                if( IsInStateIDs( CharacterState.MOVING, CharacterState.APPROACHING ) )
                    return _exteriorProto.MovingAnimationName;

                return _exteriorProto.WaitingAnimationName;
            }
        }

        /// <summary>
        /// Dialogue state for bosses. The HP dialogue runs once, and skill reservations update the
        /// skill dialogue flag and index.
        /// </summary>
        private int _bossSkillDialogueIdx = 0;
        private bool _enableBossHPDialogue = true;
        private bool _enableBossSkillDialogue = true;

        /// <summary>
        /// The HP dialogue fires on the first AI tick where health falls to the configured rate or
        /// below. For example, with max 1000 and a rate of 0.5, it fires at 500 or less. The flag
        /// is cleared even when no dialogue text exists, so the check is not repeated.
        /// </summary>
        private void _CheckBossState()
        {
            var config = StaticSingleton<AppConfig>.Instance;

            if( _enableBossHPDialogue )
            {
                float hpRate = _healthPoint / _maxHealthPoint;
                if( ( hpRate <= config.BossDialogueHpRate ) )
                {
                    _enableBossHPDialogue = false;

                    if( _charTextProto != null && _charTextProto.BossDialogue != null )
                    {
                        var balloonModel = new BalloonModel();
                        balloonModel.BalloonText =_charTextProto.BossDialogue;
                        balloonModel.BalloonType = BalloonType.CharChat;

                        WindowEventManager.RaiseEvent( new CreateBalloonWindowEvent( this, balloonModel ) );
                    }
                }
            }
        }

        /// <summary>
        /// Returning true means the attribute was handled here, even when a widget was missing.
        /// Attributes not listed fall through to the base class.
        /// </summary>
        protected override bool _TrySyncUIView( string attrName, UIView view )
        {
            switch( attrName )
            {
                // Shows a multi-line label: ID, state, target ID, health, and the hex coordinates
                // converted from the current position.
                case "State":
                    UILabel stateLabel;
                    if( _TryGetUIWidget<UILabel>( view, out stateLabel ) )
                    {
                        int curXCoord, curYCoord;
                        DynamicSingleton<HexConfig>.Instance.ConvertPosition2ToCoord2( CurrentPosition.x, CurrentPosition.y,
                                                                                      out curXCoord, out curYCoord );
                        stateLabel.text = string.Join( "\n", new string[] { ObjectID, StateID,
                                                                         TargetObjectID,
                                                                       string.Format( "HP: {0}", HealthPoint ),
                                                                      string.Format( "{0}x{1}", curXCoord, curYCoord)} );
                    }
                    return true;
                case "Name":
                    return _TrySetLabel( view, _charProto.CharacterName );
                case "Title":
                    {
                        var titleStr = _GetCharacterText( "Title" );
                        return _TrySetLabel( view, titleStr );
                    }
                // Both gauges show the ratio of current to maximum health, and a window event
                // reports the value. For example, 350 of 700 gives 0.5.
                case "RealHPGauge":
                case "HPGauge":
                    UIProgressBar hpProgressBar;
                    if( _TryGetUIContainer( view, out hpProgressBar ) )
                    {
                        hpProgressBar.value = HealthPoint / MaxHealthPoint;
                        WindowEventManager.RaiseEvent( new HPGaugeChangedWindowEvent( this, hpProgressBar.value ) );
                    }
                    return true;
                // Bosses never show it, and neither does a character with no queued skill. For a
                // queued ID missing from the dictionary, the view is left as it was.
                case "SkillWaiting":
                    if( _isBoss )
                    {
                        view.gameObject.SetActive( false );
                        return true;
                    }

                    if( string.IsNullOrEmpty( _nextAutoActionSkillID ) )
                    {
                        view.gameObject.SetActive( false );

                        return true;
                    }
                    if( _actionSkillDict.ContainsKey( _nextAutoActionSkillID ) )
                    {
                        view.gameObject.SetActive( true );
                        _TrySet2DSprite( view, _actionSkillDict[ _nextAutoActionSkillID ].IconPath );
                    }
                    return true;
                case "PartyLeader":
                    return true;
                case "Icon":
                    UI2DSprite iconSprite;
                    Sprite icon;
                    if( _TryGetUIWidget( view, out iconSprite ) && 
                        BehaviourSingleton<ResourceManager>.Instance.TryLoadSprite( _exteriorProto.IconFilePath, out icon ) )
                    {
                        iconSprite.sprite2D = icon;
                    }
                    return true;
                // Visible only while alive. The icon is dark grey until the gauge is full and
                // white after that.
                case "IconWithAP":
                    view.gameObject.SetActive( IsAlive );
                    UI2DSprite apIconSprite;
                    if( _TryGetUIWidget( view, out apIconSprite ) )
                    {
                        Sprite sprite;
                        if( BehaviourSingleton<ResourceManager>.Instance.TryLoadSprite( _exteriorProto.IconFilePath, out sprite ) )
                        {
                            apIconSprite.sprite2D = sprite;
                        }
                        
                        if( !IsActionPointCharged )
                            apIconSprite.color = new Color( 0.2f, 0.2f, 0.2f, 1.0f );
                        else
                            apIconSprite.color = Color.white;
                    }
                    return true;
                case "CellDeadMark":
                    view.gameObject.SetActive( !IsAlive );
                    return true;
                case "DeadCover":
                    view.gameObject.SetActive( !IsAlive );
                    return true;
                // On death, replays an alpha tween from 0 to 1 from its beginning.
                case "DeadMark":
                    view.gameObject.SetActive( !IsAlive );
                    if( !IsAlive )
                    {
                        var tweener = view.GetComponent<UI.MRTweener>();
                        tweener.SetTweenAlpha( 0.0f, 1.0f );
                        tweener.ResetToBeginning();
                        tweener.PlayForward();
                    }
                    return true;

                case "Level":
                    UILabel levelLabel;
                    if( _TryGetUIWidget( view, out levelLabel) )
                    {
                        levelLabel.text = string.Format( "{0}", _curExpLevel );
                    }
                    return true;

                case "LevelFormat":
                    UILabel levelFormatLabel;
                    if (_TryGetUIWidget(view, out levelFormatLabel))
                    {
                        levelFormatLabel.text = string.Format("{0} {1}", StringHelper.GetText("Format.Level", _curExpLevel), _charProto.CharacterName);
                    }
                    return true;
                    
                case "HitPoint":
                    return _TrySetLabel( view, string.Format( "{0}", _healthPoint ) );
                case "HitCurMax":
                    return _TrySetLabel( view, StringHelper.GetText("Format.CurMax", Mathf.RoundToInt(_healthPoint), Mathf.RoundToInt( MaxHealthPoint )) );
                case "AttackPoint":
                    return _TrySetLabel( view, string.Format( "{0}", _attackPoint ) );
                case "DefencePoint":
                    return _TrySetLabel( view, string.Format( "{0}", DefencePoint ) );
                // Fails when the view has no SkeletonAnimation or the spine asset cannot be
                // loaded. Otherwise it swaps in the asset, resets it, and loops the idle animation
                // on track 0.
                case "Body":
                    var spinePath = _exteriorProto.SpineFilePath;
                    var spineAnim = view.GetComponent<SkeletonAnimation>();
                    if( spineAnim == null )
                        return false;
                    SkeletonDataAsset spineAsset;
                    if( !BehaviourSingleton<ResourceManager>.Instance.TryLoadSpineAsset( spinePath, out spineAsset ) )
                        return false;

                    spineAnim.timeScale = StaticSingleton<AppConfig>.Instance.DefaultSpineTimeScale;
                    spineAnim.skeletonDataAsset = spineAsset;
                    spineAnim.Reset();
                    spineAnim.state.SetAnimation( 0, IdleAnimationName, true );
                    return true;
                case "Outline":
                    var outlinePath = StaticSingleton<AppConfig>.Instance.GetCharOutlinePath( _curRank );
                    return _TrySet2DSprite( view, outlinePath );

                case "OutlineBg":
                    var outlineBgPath = StaticSingleton<AppConfig>.Instance.GetCharBackGround(_curRank);
                    return _TrySet2DSprite(view, outlineBgPath);
                case "StarGrid":
                    return _TrySetGridCell( view, _curStar );

                // For non-human teams, the bar is hidden while RESTING and shown again otherwise.
                // The fill is the gauge ratio: 30 of 100 gives 0.3.
                case "TurnProgress":
                    if( !TeamModel.IsHumanTeam )
                    {
                        if( StateID == "RESTING")
                            view.gameObject.SetActive( false );
                        else if (!view.gameObject.activeInHierarchy)
                            view.gameObject.SetActive(true);
                    }

                    UIProgressBar progressBar;
                    if( _TryGetUIContainer( view, out progressBar ) )
                    {
                        float progressValue = _curActionPoint / _maxActionPoint;
                        progressBar.value = progressValue;
                        return true;
                    }
                    else
                        return false;

                // Inactive views are skipped. The complete sprite needs the ratio to be exactly
                // 1.0, which happens because SetDeltaActionPoint caps the gauge at the maximum
                // itself.
                case "ActionPointMoverEnemy":
                    if( !view.gameObject.activeInHierarchy )
                        return true;
                    float progressValueIn = _curActionPoint / _maxActionPoint;
                    UISprite progressSprite;
                    if( _TryGetUIWidget(view, out progressSprite))
                    {
                        var appConfig = StaticSingleton<AppConfig>.Instance;
                        if( progressValueIn == 1.0f )
                        {
                            progressSprite.spriteName = "slot_hud_actiongauge_complete";
                            progressSprite.MakePixelPerfect();                            
                        }
						else
                        {
                            progressSprite.spriteName = "slot_hud_actiongauge_charging";
                            progressSprite.MakePixelPerfect();
                          }
                    }                    
                    return true;

                case "ActionPointNotCharged":
                    view.gameObject.SetActive( !IsActionPointCharged );
                    return true;
                // The tween runs only for the focused character with a full gauge. When charged,
                // an unfocused icon is raised by the configured offset and drawn at full alpha.
                // When not charged, it uses additive colour, sits at zero offset and is drawn at
                // 0.6 alpha. Focus alone picks the size.
                case "WheelIcon":
                    {
						UI.MR2DSprite wheelSpriteCom;

                        if (!_TryGetUIWidget(view, out wheelSpriteCom))
                            return false;

						var myCharIsFocused = IsObjectID( TeamModel.FocusedCharObjID );
                        _TrySet2DSprite( view, _exteriorProto.IconFilePath );

                        UI.MRTweener tweener = MRTweenerHelper.FindTweener( view );

                        if( tweener != null )
                            tweener.enabled = myCharIsFocused && IsActionPointCharged;

                        if( IsActionPointCharged )
                        {
                            wheelSpriteCom.IsUsingAdditiveColor = false;

                            if( !myCharIsFocused )
							{
								var yOffSet = StaticSingleton<AppConfig>.Instance.InGameChargedCharYOffset;
								view.transform.localPosition = Vector3.up * yOffSet;
							}
                            wheelSpriteCom.alpha = 1.0f;
                        }
                        else
                        {
                            wheelSpriteCom.IsUsingAdditiveColor = true;

                            view.transform.localPosition = Vector3.zero;
                            wheelSpriteCom.alpha = 0.6f;
                        }

                        // Selected Char Flow
                        if( myCharIsFocused )
                        { 
						    wheelSpriteCom.width = StaticSingleton<AppConfig>.Instance.InGameSelectedCharSize;                                                    
							wheelSpriteCom.height = StaticSingleton<AppConfig>.Instance.InGameSelectedCharSize;
                        }
                        else
                        {
						    wheelSpriteCom.width = StaticSingleton<AppConfig>.Instance.InGameNoneSelectedCharSize;
							wheelSpriteCom.height = StaticSingleton<AppConfig>.Instance.InGameNoneSelectedCharSize;
                        }
                    }

                    return true;

                // Dead characters always show this background. For a living character, the focused
                // one hides it, and the others show it only while not charged. This makes it the
                // complement of WheelChargedIconBG below.
                case "WheelIconBG":
                    if( !IsAlive )
                    {
                        view.gameObject.SetActive( true );
                        return true;
                    }

                    // Hide Not ActionPoint Charged BgCircle
                    if( IsObjectID( TeamModel.FocusedCharObjID ) )
                    {
                        view.gameObject.SetActive( false );
                    }
                    else
                    {
                        view.gameObject.SetActive( !IsActionPointCharged );
                    }
                    return true;

                // Hidden when dead or focused. Otherwise shown only while the gauge is full.
                case "WheelChargedIconBG":
                    if( !IsAlive )
                    {
                        view.gameObject.SetActive( false );
                        return true;
                    }

                    // Hide Not ActionPoint Charged BgCircle
                    if( IsObjectID( TeamModel.FocusedCharObjID ) )
                    {
                        view.gameObject.SetActive( false );
                    }
                    else
                    {
                        view.gameObject.SetActive( IsActionPointCharged );
                    }

                    return true;

                case "ClassIconWithTeamIndex":
                    UISprite slotSprite;
                    if( _TryGetUIWidget( view, out slotSprite))
                    {
                        slotSprite.spriteName = _charProto.GetCharacterClassIconName( InGameSlot );
                    }
                    return true;
            }

            return base._TrySyncUIView( attrName, view );
        }

        /// <summary>
        /// Builds a dotted key from the character ID and the attribute. For example, ID "c1" and
        /// "Title" give "Character.c1.Title".
        /// </summary>
        private string _GetCharacterText( string attrName )
        {
            return StringHelper.Join( ".", new string[] { "Character", CharacterID, attrName } );
        }

        private int _inGameSlot = -1;
        /// <summary>
        /// Asked from the model manager on first use and cached. A negative answer is not cached,
        /// so it is requested again on the next access.
        /// </summary>
        public int InGameSlot
        {
            get
            {
                if( _inGameSlot < 0 )
                {
                    _inGameSlot = BehaviourSingleton<ModelManager>.Instance.GetHumanTeamSlot( ObjectID );
                }

                return _inGameSlot;
            }
        }
        #endregion

        #region HealActive

        /// <summary>
        /// The HIT trigger is raised before the shield and health change. Negative damage is
        /// treated as zero.
        /// </summary>
        private void _DamageHealthPoint( float damage )
        {
            ObjectEventManager.RaiseEvent( new SkillTriggerObjectEvent( this, SkillTriggerType.HIT) );

            damage = Mathf.Max( damage, 0.0f );

            //보호막
            if( _protectiveHP > 0  )
            {
                // The shield absorbs first. For example, a shield of 30 and damage of 50 leave no
                // shield and 20 damage. Damage of 10 leaves a shield of 20 and no damage. Damage
                // exactly equal to the shield removes it and does nothing further.
                var tmpProectiveHP = _protectiveHP - damage;
                if(  tmpProectiveHP > 0)
                {
                    _protectiveHP = tmpProectiveHP;
                    damage = 0.0f;
                }
                else
                {
                    _protectiveHP = 0.0f;
                    damage = -tmpProectiveHP;
                }
            }

            // Do Damage
            _healthPoint -= damage;
            _healthPoint = Mathf.Max( _healthPoint, 0.0f );

            // Conditions are told about the hit after health has changed, so their handlers see
            // the new health.
            foreach( var condition in _conditionModels)
            {
                condition.RaiseDamagededTrigger();
            }

            TrySyncAttrUIViews( "HPGauge" );
            TrySyncAttrUIViews( "RealHPGauge" );
            TrySyncAttrUIViews( "HitCurMax" );
        }

        /// <summary>
        /// Healing is refused while a killer is stored from a reserved death, and for anything
        /// already at zero health. The reported amount is the requested recovery, not what was
        /// actually gained below the cap.
        /// </summary>
        private void _RecoverHealthPoint( float recovery, RecoveryType recoveryType )
        {
            if( _reservedKiller != null ) return;
            if( _healthPoint <= 0.0f ) return;

            recovery = Mathf.Max( recovery, 0.0f );

            _healthPoint += recovery;
            _healthPoint = Mathf.Min( _healthPoint, MaxHealthPoint );

            ObjectEventManager.RaiseEvent( new ActorHealedObjectEvent( this, recovery, recoveryType ) );

            TrySyncAttrUIViews( "HPGauge" );
            TrySyncAttrUIViews( "RealHPGauge" );
            TrySyncAttrUIViews( "HitCurMax" );
        }

        /// <summary>
        /// Takes the hex coordinate of the starting position and shifts it by offset along X. Y
        /// stays the same.
        /// </summary>
        public HexCoord2 GetLineUpCoord( int offset )
        {
            var lineUpPos = _initPos;
            var lineUpCoord = new HexCoord2( lineUpPos );
            lineUpCoord.SetCoord2( lineUpCoord.X + offset, lineUpCoord.Y );
            return lineUpCoord;
        }
        #endregion

        #region ImmuneProto
        /// <summary>
        /// A null immune proto reads as None, so IsShowImmueColor and GetImmuneBalloonText treat it
        /// as no immunity.
        /// </summary>
        public ImmuneType ImmuneType
        {
            get
            {
                if( _immuneProto == null )
                    return ImmuneType.None;

                return _immuneProto.ImmuneType;
            }
        }

        public bool IsShowImmueColor
        {
            get
            {
                if( ImmuneType == ImmuneType.None )
                    return false;

                return true;
            }
        }

        public string GetImmuneBalloonText()
        {
            if( ImmuneType == ImmuneType.None )
                return string.Empty;

            var textKey = _immuneProto.BalloonTextKey;
            return StringHelper.GetText( textKey );
        }
        #endregion

        #region TraitProto

        /// <summary>
        /// The trait's immunity is kept separately so that ResetImmuneProto can restore it after a
        /// temporary immunity from SetTemporaryImmuneProto.
        /// </summary>
        private ImmuneProto _traitImmuneProto = ImmuneProto.EmptyImmune;
        private ImmuneProto _immuneProto = ImmuneProto.EmptyImmune;

        public void ResetImmuneProto()
        {
            _immuneProto = _traitImmuneProto;
        }

        /// <summary>
        /// Because of the out argument, the lookup overwrites _traitImmuneProto whatever its
        /// result. A found proto counts as success even if its TryPrepare fails, in which case the
        /// current immunity is not reset. Failure happens only when the trait names an immune type
        /// that the table lacks.
        /// </summary>
        private bool _OnTryPrepareImmuneProto()
        {
            var immuneType = TraitProto.ImmuneType;
            var immuneTable = BehaviourSingleton<TableManager>.Instance.ImmuneTable;

            if( immuneTable.TryGetImmuneProto( immuneType, out _traitImmuneProto ) )
            {
                if( _traitImmuneProto.TryPrepare() )
                {
                    ResetImmuneProto();
                }
                return true;
            }
            else
            {
                if( immuneType != ImmuneType.None )
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The current immunity is replaced only by a proto that is found and prepares. Otherwise
        /// it stays unchanged.
        /// </summary>
        public void SetTemporaryImmuneProto( ImmuneType immuneType )
        {
            var immuneTable = BehaviourSingleton<TableManager>.Instance.ImmuneTable;
            ImmuneProto immuneProto;

            if( immuneTable.TryGetImmuneProto( immuneType, out immuneProto ) )
            {
                if( immuneProto.TryPrepare() )
                {
                    _immuneProto = immuneProto;
                }
            }
        }
        #endregion

        #region SkillDamageMultiplier

        /// <summary>
        /// A one-shot multiplier. For example, after setting 1.5, the next
        /// GetAndResetSkillDamageMultipler returns 1.5 and the one after that returns 1.0.
        /// </summary>
        private float _temporarySkillDamageMultiplier = 1.0f;

        public void SetTemporarySkillDamageMultiplier( float skillDamageMultiplier )
        {
            _temporarySkillDamageMultiplier = skillDamageMultiplier;
        }

        public float GetAndResetSkillDamageMultipler()
        {
            var result = _temporarySkillDamageMultiplier;
            _temporarySkillDamageMultiplier = 1.0f;

            return result;
        }

        #endregion
    }
}
