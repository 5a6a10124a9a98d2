/*
 * Runs one enemy as a state machine over EnemyState. TryPrepare must run first, because it creates
 * the EnemyModel and caches the LineMover, RunnerJumper, BoxCollider and EnemyView that nearly
 * every other member uses without a null check. Trigger contacts with hero weapons go through Hit
 * or a skill handler, which store the last hit's type, line, knockback and jump force in fields
 * and switch to HIT. The next Update turns HIT into KNOCKBACK or DIE and moves the enemy along x
 * by _knockbackRangePerSec, and a dead enemy becomes VOID after two seconds. Some skills turn the
 * enemy itself into a BulletController-driven projectile until the bullet is freed.
 */
using Telreto.ProjectD.Content.Binders;
using Telreto.ProjectD.Content.Helpers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Content.Supervisor;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
    [RequireComponent(typeof (RunnerJumper))]
    [RequireComponent(typeof (BoxCollider))]
    [RequireComponent(typeof (LineMover))]
    public class EnemyController : BaseBehaviour
    {
        /// <summary>
        /// Set on each accepted hit. LastHitDeltaPos is zero for normal hits and a random point
        /// inside the unit circle for fury strokes.
        /// </summary>
        public string LastHitEffectID { get; private set; }
        public Vector3 LastHitDeltaPos { get; private set; }

        /// <summary>
        /// During the first 0.2 s of a knockback, Hit calls are ignored and CanHit is false. _Die
        /// also adds this value to the knockback ratio.
        /// </summary>
        private const float KNOCKBACK_INVINCIBLE_DURATION = 0.2f;
        private const float LINE_CHANGE_DURATION = 0.3f;
        private const string COLLISION_TAG = "MONSTER_BODY";

        /// <summary>
        /// Length of a knockback in seconds, and the divisor that turns a knockback distance into a
        /// per-second speed.
        /// </summary>
        private float KNOCKBACK_DURATION = 1.0f;
        private EnemyModel _enemyModel;
        private EnemyProto _enemyProto;

        private EnemyState _curState;
        private float _dieDuration;

        private AttackType _lastHitType;
        private int _lastHitLineNum;
        private float _lastHitKnockback;
        private float _lastHitJumpForce;
        /// <summary>
        /// Set when the enemy runs into the lead runner. While it is true, CanHit is false, so
        /// neither weapons nor bodies register until TryPrepare clears it.
        /// </summary>
        private bool _isBodyCharged;

        private EnemyView _view;
        private LineMover _lineMover;
        private RunnerJumper _jumper;
        private BoxCollider _cachedCollider;
        private Vector3 _hitterPosition;

        /// <summary>
        /// Seconds spent in the current knockback, reset each time KNOCKBACK is entered.
        /// </summary>
        private float _knockbackDuration;
        /// <summary>
        /// Horizontal speed toward +x, applied every frame in KNOCKBACK and only while airborne in
        /// DIE.
        /// </summary>
        private float _knockbackRangePerSec;
        /// <summary>
        /// Experience for this enemy. It starts as the proto's Exp, and only a killing bash
        /// multiplies it.
        /// </summary>
        private float _finalExp;

        private Action<EnemyController, EnemyState, EnemyState> _onStateChanged;
        private BulletController _cachedLastBullet;

        public EnemyModel EnemyModel
        {
            get { return _enemyModel; }
        }

        public AttackType LastHitType
        {
            get { return _lastHitType; }
        }

        public string EnemyCategory
        {
            get 
            {
                if(_enemyProto == null)
                {
                    return string.Empty;
                }

                return _enemyProto.EnemyCategory;
            }
        }

        public float Exp
        {
            get
            {
                return _enemyProto == null ? 0 : _enemyProto.Exp;
            }
        }

        public float FinalExp
        {
            get
            {
                return _finalExp;
            }
        }

        public int DropMoney
        {
            get 
            {
                if(_enemyProto == null)
                {
                    return 0;
                }

                return _enemyProto.DropMoney;
            }
        }

        public int Score
        {
            get
            {
                if(_enemyProto == null)
                {
                    return 0;
                }

                // The guard checks the proto, but the value is the model's running score.
                return _enemyModel.CurScore;
            }
        }

        public string IconFilePath
        {
            get
            {
                if(_enemyProto == null)
                {
                    return string.Empty;
                }

                return string.Format("RunGame/UI/Icons/Faces/{0}", _enemyProto.IconFileName);
            }
        }

        public int CurrentLine
        {
            get
            {
                // The LineMover is fetched lazily, so the line can be read even before TryPrepare
                // has cached it.
                if(_lineMover == null)
                {
                    _lineMover = this.gameObject.GetComponent<LineMover>();
                    _lineMover.RefreshCurLine();
                }

                return _lineMover.CurLine;
            }
        }

        private float _MoveSpeed
        {
            get
            {
                if(_enemyProto == null)
                {
                    return 0;
                }

                return _enemyProto.MovingSpeed;
            }
        }

        private float _HitterSpeed
        {
            // Knockback distances scale with the runner team's current speed, so the same ratio
            // pushes further at higher speed.
            get { return InGameStatistics.Instance.RunnerTeamSpeed; }
        }

        /// <summary>
        /// Replaces any earlier listener; only one callback is kept.
        /// </summary>
        public void AddOnChangeState(Action<EnemyController, EnemyState, EnemyState> onStateChanged)
        {
            _onStateChanged = onStateChanged;
        }

        public bool IsAirTime
        {
            get
            {
                if(_jumper == null)
                {
                    return false;
                }

                // Any height above the ground counts as airborne. During DIE, the enemy drifts
                // along x only while this is true.
                return _jumper.CurJumpPosY > 0;
            }
        }

        public bool IsVoid
        {
            get { return _curState == EnemyState.VOID; }
        }
        
        public bool IsAlive
        {
            // Needs the model created by TryPrepare. An enemy with empty HP counts as dead even
            // while its state is still HIT or KNOCKBACK.
            get { return !(_enemyModel.IsEmptyHp || _curState == EnemyState.DIE || _curState == EnemyState.VOID); }
        }

        public bool CanHit
        {
            get 
            {
                if(_jumper != null)
                {
                    // Enemies knocked higher than 3 units pass over weapons untouched.
                    if (_jumper.CurJumpPosY > 3.0)
                    {
                        return false;
                    }
                }

                if(_isBodyCharged == true)
                {
                    return false;
                }

                // Mirrors the invincibility window in Hit, so a trigger during the first 0.2 s of
                // a knockback is dropped before any bullet is notified.
                if(_curState == EnemyState.KNOCKBACK && _knockbackDuration < KNOCKBACK_INVINCIBLE_DURATION)
                {
                    return false;
                }

                if(_curState == EnemyState.HIT)
                {
                    return false;
                }

                if(_curState == EnemyState.DIE)
                {
                    return false;
                }

                if(this.IsVoid == true)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Resets a new or reused enemy. The proto must be stored before the view is prepared,
        /// since the view takes its spine path, scale and animation prefix from it. Always returns
        /// true.
        /// </summary>
        public bool TryPrepare(Vector3 initPos, EnemyProto enemyProto)
        {
            _enemyProto = enemyProto;
            _enemyModel = new EnemyModel(enemyProto);

            this.transform.localPosition = initPos;
            // Skill handlers swap this tag to HERO_WEAPON while the enemy flies as a bullet, and
            // restore it when the bullet is freed.
            this.gameObject.tag = COLLISION_TAG;

            _lineMover = this.gameObject.GetComponent<LineMover>();
            _lineMover.RefreshCurLine();

            _jumper = this.gameObject.GetComponent<RunnerJumper>();
            _jumper.ResetJumper();

            _cachedCollider = this.gameObject.GetComponent<BoxCollider>();
            // Unity sends trigger messages only when one of the colliders has a Rigidbody; making
            // it kinematic keeps physics from moving the enemy.
            var rigid = this.GetOrAddComponent<Rigidbody>();
            rigid.isKinematic = true;
            
            _view = this.gameObject.GetComponent<EnemyView>();
            _view.TryPrepare(enemyProto.SpinePath, enemyProto.BodyScale, enemyProto.AniPrefix);
            _view.SyncLoad();
            _view.ChangeDirection(false);

            // The state is reset directly rather than through _ChangeState, which refuses to leave
            // VOID, so a retired enemy can be reused. No state callback fires for this reset.
            _curState = EnemyState.NONE;
            _dieDuration = 0;
            _lastHitType = AttackType.DEFAULT;
            _lastHitLineNum = _lineMover.CurLine;
            _lastHitKnockback = 0;
            // Same default jump force used for body contact and death.
            _lastHitJumpForce = 10;
            _isBodyCharged = false;
            _finalExp = this.Exp;

            this.StopMove();

            return true;
        }

        public void StartMove()
        {
            _ChangeState(EnemyState.MOVE);
        }

        public void StopMove()
        {
            _ChangeState(EnemyState.NONE);
        }

        public void Hit()
        {
            // Default hit: zero damage and knockback ratio 1.2 on the enemy's current line, used
            // for weapons without an AttackTypeBinder.
            this.Hit(new AttackInfo(AttackType.DEFAULT, 0.0f, 1.2f, _lineMover.CurLine));
        }

        public void Hit(AttackInfo attackInfo)
        {
            // Dead enemies ignore hits. A VOID enemy still takes damage here, but _ChangeState
            // will not move it out of VOID.
            if (_curState == EnemyState.DIE)
            {
                return;
            }

            if (_curState == EnemyState.KNOCKBACK)
            {
                if (_knockbackDuration < KNOCKBACK_INVINCIBLE_DURATION)
                {
                    return;
                }
            }

            _lastHitType = attackInfo.AttackType;
            _lastHitLineNum = attackInfo.LineNum;
            _lastHitKnockback = attackInfo.KnockbackRatio;
            _lastHitJumpForce = attackInfo.KnockbackJumpForce;
            this.LastHitEffectID = attackInfo.HitEffectID;
            this.LastHitDeltaPos = Vector3.zero;

            // Damage is applied before the state change, so when Update handles HIT it already
            // sees empty HP and goes straight to DIE. If the enemy is already in HIT this frame,
            // _ChangeState does nothing, so a second hit lowers HP without a callback or line
            // move.
            _enemyModel.DecreaseHp(attackInfo.AttackDamage, attackInfo.AttackType.Equals(AttackType.SKILL));
            if(attackInfo.UseCombo == true)
            {
                _enemyModel.IncreaseCombo();
            }

            _PlayHitSound(attackInfo);
            _ChangeState(EnemyState.HIT);
        }

        /// <summary>
        /// One stroke of a fury attack. Unlike Hit, it skips the knockback invincibility check and
        /// always counts a combo. Only the last stroke deals damage; earlier ones deal zero and use
        /// half the jump force, so a force of 8 gives 4 per early stroke and 8 on the last.
        /// </summary>
        private void _FuryHit(AttackInfo attackInfo, bool isLast)
        {
            if (_curState == EnemyState.DIE)
            {
                return;
            }

            _lastHitType = attackInfo.AttackType;
            _lastHitLineNum = attackInfo.LineNum;
            _lastHitKnockback = attackInfo.KnockbackRatio;

            _enemyModel.IncreaseCombo();

            _PlayHitSound(attackInfo);

            this.LastHitEffectID = attackInfo.HitEffectID;
            // Each stroke gets a random offset inside the unit circle, exposed through
            // LastHitDeltaPos.
            this.LastHitDeltaPos = UnityEngine.Random.insideUnitCircle;

            if (isLast == true)
            {
                _lastHitJumpForce = attackInfo.KnockbackJumpForce;
                _enemyModel.DecreaseHp(attackInfo.AttackDamage, attackInfo.AttackType.Equals(AttackType.SKILL));
            }
            else
            {
                _lastHitJumpForce = attackInfo.KnockbackJumpForce / 2;
                _enemyModel.DecreaseHp(0.0f, attackInfo.AttackType.Equals(AttackType.SKILL));
            }

            _ChangeState(EnemyState.HIT);
        }

        private void _PlayHitSound(AttackInfo info)
        {
            // Attack types other than the four listed play no sound.
            switch (info.AttackType)
            {
                case AttackType.DEFAULT:
                    SoundPlayer.PlaySound("common_hit");
                    break;
                case AttackType.UP:
                case AttackType.DOWN:
                    SoundPlayer.PlaySound("common_line_change_hit");
                    break;
                case AttackType.SKILL:
                    SoundPlayer.PlaySound("common_skill_hit");
                    break;
            }
        }

        /// <summary>
        /// Retires the enemy; after this, no state change happens until TryPrepare resets it.
        /// </summary>
        public void SetVoid()
        {
            _ChangeState(EnemyState.VOID);
        }
        
        private void _ChangeState(EnemyState nextState)
        {
            // Re-entering the current state, or any change once VOID, is a no-op and fires no
            // callback.
            if(_curState == nextState)
            {
                return;
            }

            if(this.IsVoid == true)
            {
                return;
            }

            switch(nextState)
            {
                case EnemyState.NONE:
                    _view.StopMoving();
                break;

                case EnemyState.MOVE:
                    _view.StartMoving();
                break;
                case EnemyState.DIE:
                    _Die();
                break;
                case EnemyState.KNOCKBACK:
                    {
                        _knockbackDuration = 0;

                        // The jump force comes from the hit that caused this knockback.
                        _jumper.SetJumpForce(_lastHitJumpForce);
                        _view.StopMoving();

                        if (_enemyModel.IsEmptyHp == true)
                        {
                            _view.HitKnockdown();
                        }
                        else
                        {
                            // A line-change hit plays its own animation only if the enemy is still
                            // on the line it was hit on; otherwise the default hit animation
                            // plays.
                            AttackType attackType = _lastHitType;
                            if (_lastHitType == AttackType.UP ||
                                _lastHitType == AttackType.DOWN)
                            {
                                if (_lineMover.CurLine != _lastHitLineNum)
                                {
                                    attackType = AttackType.DEFAULT;
                                }
                            }

                            _view.HitAttack(attackType, Vector3.right);
                        }

                        // Speed = runner speed × knockback ratio ÷ duration. For example, speed 5,
                        // ratio 1.2 and duration 1 give 6 units per second, pushing the enemy 6
                        // units along +x over the knockback.
                        _knockbackRangePerSec = _HitterSpeed;
                        _knockbackRangePerSec *= _lastHitKnockback;
                        _knockbackRangePerSec /= KNOCKBACK_DURATION;
                    }
                    break;
                case EnemyState.HIT:
                    {
                        // The line move starts only while the enemy is still on the attacked line.
                        if(_lineMover.CurLine == _lastHitLineNum)
                        {
                            if(_lastHitType == AttackType.UP)
                            {
                                _lineMover.TryStartMoveLine(true, LINE_CHANGE_DURATION, EasingType.Linear);
                            }
                            else if (_lastHitType == AttackType.DOWN)
                            {
                                _lineMover.TryStartMoveLine(false, LINE_CHANGE_DURATION, EasingType.Linear);
                            }
                        }
                    }
                    break;
                default:
                    break;
            }

            // Callback 호출
            if(_onStateChanged != null)
            {
                // _curState still holds the old state while the callback runs, and is updated only
                // after it returns.
                _onStateChanged(this, _curState, nextState);
            }
            
            _curState = nextState;
        }

        /// <summary>
        /// HIT lasts only until the next Update, which turns it into KNOCKBACK or DIE. NONE, IDLE
        /// and VOID do nothing here.
        /// </summary>
        private void Update()
        {
            float deltaTime = Time.deltaTime;
            // The view's height follows the jumper every frame, whatever the state.
            _view.SetJumpHeight(_jumper.CurJumpPosY);
            
            switch(_curState)
            {
                case EnemyState.MOVE:
                {
                    Vector3 localPos = this.transform.localPosition;
                    // Walking enemies move toward -x at the proto's speed; speed 3 at 60 fps moves
                    // 0.05 units per frame.
                    localPos.x -= (_MoveSpeed * deltaTime);
                    this.transform.localPosition = localPos;
                }
                break;
                case EnemyState.DIE:
                {
                    _dieDuration += deltaTime;

                    // Each landing after death bounces the body and keeps 70% of the drift speed,
                    // so 7 units/s becomes 4.9, then 3.43.
                    if(_jumper.IsLanding == true)
                    {
                        _jumper.SetBound(0.5f);
                        _knockbackRangePerSec *= 0.7f;
                    }

                    if(this.IsAirTime == true)
                    {
                        Vector3 localPos = this.transform.localPosition;
                        localPos.x += (_knockbackRangePerSec * deltaTime);
                        this.transform.localPosition = localPos;
                    }

                    // After two seconds of dying, the enemy becomes VOID, which ends all further
                    // state changes.
                    if(_dieDuration > 2.0f)
                    {
                        _ChangeState(EnemyState.VOID);
                    }
                }
                break;
                case EnemyState.KNOCKBACK:
                {
                    _knockbackDuration += deltaTime;

                    Vector3 localPos = this.transform.localPosition;
                    localPos.x += (_knockbackRangePerSec * deltaTime);
                    this.transform.localPosition = localPos;

                    // Landing with empty HP ends the knockback early in DIE. Otherwise the enemy
                    // bounces and its combo is cleared.
                    if(_jumper.IsLanding == true)
                    {
                        if (_enemyModel.IsEmptyHp == true)
                        {
                            _ChangeState(EnemyState.DIE);
                        }
                        else
                        {
                            _jumper.SetBound(0.5f);
                            _enemyModel.ClearCombo();
                        }
                    }

                    // Once KNOCKBACK_DURATION has passed, the enemy walks again, or dies if its HP
                    // ran out during the knockback.
                    if(_knockbackDuration > KNOCKBACK_DURATION)
                    {
                        if(_enemyModel.IsEmptyHp == true)
                        {
                            _ChangeState(EnemyState.DIE);
                        }
                        else
                        {
                            _ChangeState(EnemyState.MOVE);
                        }
                    }
                }
                break;
                case EnemyState.HIT:
                {
                    if(_enemyModel.IsEmptyHp == true)
                    {
                        _ChangeState(EnemyState.DIE);
                    }
                    else
                    {
                        _ChangeState(EnemyState.KNOCKBACK);
                    }
                }
                break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The death drift uses the knockback ratio plus 0.2. With runner speed 5 and ratio 1.2 it
        /// is 5 × 1.4 ÷ 1 = 7 units per second, launched with jump force 10.
        /// </summary>
        private void _Die()
        {
            _dieDuration = 0;
            _knockbackRangePerSec = _HitterSpeed;
            _knockbackRangePerSec *= (_lastHitKnockback + KNOCKBACK_INVINCIBLE_DURATION);
            _knockbackRangePerSec /= KNOCKBACK_DURATION;

            _jumper.SetJumpForce(10);
            _view.Die();
        }

        private void OnTriggerEnter(Collider coll)
        {
            // A null collider means TryPrepare has not run, so the cached components are missing.
            if(_cachedCollider == null)
            {
                return;
            }

            if(this.CanHit == false)
            {
                return;
            }

            if(coll.gameObject.CompareTag("HERO_WEAPON") == true)
            {
                _isBodyCharged = false;
                _hitterPosition = coll.gameObject.transform.position;
                var typeBinder = coll.gameObject.GetComponent<AttackTypeBinder>();

                // Kept for the knockback-bullet and fury skills, which read this bullet's speed
                // and distance.
                _cachedLastBullet = coll.gameObject.GetComponent<BulletController>();
                if (_cachedLastBullet != null)
                {
                    _cachedLastBullet.HitByEnemy(this);
                }

                // Skill types handled by _TryHandleAttackType replace the plain hit; any other
                // binder falls back to Hit with its own AttackInfo.
                if (typeBinder != null)
                {
                    if (this._TryHandleAttackType(typeBinder) == false)
                    {
                        this.Hit(typeBinder.AttackInfo);
                    }
                }
                else
                {
                    this.Hit();
                }
            }

            if (coll.gameObject.CompareTag("HERO_BODY") == true)
            {
                // Only the lead runner's body counts, and only while the enemy still has HP.
                if(_isBodyCharged == false)
                {
                    var runnerController = coll.gameObject.GetComponent<RunnerController>();
                    if (runnerController.IsFirst == true)
                    {
                        if (_enemyModel.IsEmptyHp == false)
                        {
                            // An invincible runner survives, but the enemy is still emptied and
                            // knocked back.
                            if(runnerController.RunnerModel.IsInvincible == false)
                            {
                                _IncrementDieAchievement();
                                runnerController.Die();    
                            }
                            
                            // The body charge blocks CanHit, and the cleared HP makes the
                            // following knockback end in DIE on landing or timeout.
                            _isBodyCharged = true;
                            _enemyModel.ClearHp();

                            _lastHitType = AttackType.DEFAULT;
                            _lastHitLineNum = _lineMover.CurLine;
                            // Same values as the default Hit: knockback ratio 1.2 and jump force
                            // 10.
                            _lastHitKnockback = 1.2f;
                            _lastHitJumpForce = 10;

                            _ChangeState(EnemyState.KNOCKBACK);

                            SoundPlayer.PlaySound("common_hit");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the enemy category to an achievement for a runner dying to it; unknown categories
        /// increment nothing.
        /// </summary>
        private void _IncrementDieAchievement()
        {
            string category = _enemyProto.EnemyCategory;
            string aid = string.Empty;

            switch (category)
            {
                case "goblin":
                    aid = "ACHIEVEMENT_ID_DIE_GOBLIN";
                    break;
                case "orc":
                    aid = "ACHIEVEMENT_ID_DIE_ORC";
                    break;
                case "slime":
                    aid = "ACHIEVEMENT_ID_DIE_SLIME";
                    break;
                case "wisp":
                    aid = "ACHIEVEMENT_ID_DIE_WISP";
                    break;
                default:
                    break;
            }

            if (string.IsNullOrEmpty(aid) == false)
            {
                GameServiceSupervisor.Instance.IncrementAchievement(aid, 1.0f);
            }
        }

        private void OnTriggerExit(Collider coll)
        {
            if(_cachedCollider == null)
            {
                return;
            }
        }

        public Transform GetHUDBindTarget()
        {
            // Falls back to the enemy's own transform when the view has no height pivot.
            if(_view.HeightPivotTransform == null)
            {
                return this.transform;
            }

            return _view.HeightPivotTransform;
        }

        public Transform GetCenterTransform()
        {
            if(_view.CenterPivotTransform == null)
            {
                return this.transform;
            }

            return _view.CenterPivotTransform;
        }

        /// <summary>
        /// Returns true when a skill handler consumed the hit. Non-skill attacks and unlisted skill
        /// types return false, so the caller applies a plain Hit.
        /// </summary>
        private bool _TryHandleAttackType(AttackTypeBinder typeBinder)
        {
            if(typeBinder == null)
            {
                return false;
            }

            if(typeBinder.AttackInfo == null)
            {
                return false;
            }

            if(typeBinder.AttackInfo.AttackType.Equals(AttackType.SKILL) == false)
            {
                return false;
            }

            var skillType = typeBinder.SkillProto.SkillType;
            switch(skillType)
            {
                case SkillHitType.BASH:
                case SkillHitType.TIME_BOMB:
                    _SkillBash(typeBinder);
                    return true;
                case SkillHitType.BOWLING:
                    _SkillBowling(typeBinder);
                    return true;
                case SkillHitType.BASH_POSITION:
                    _SkillBashPosition(typeBinder);
                    return true;
                case SkillHitType.KNOCKBACK_BULLET:
                    _SkillKnockbackBullet(typeBinder);
                    return true;
                case SkillHitType.MAGNETIC_BOLT:
                    _SkillMagneticBolt(typeBinder);
                    return true;
                case SkillHitType.FURY_ATTACK:
                    // Fury strokes run as a coroutine, spread over time 0.09 s apart.
                    StartCoroutine(_FuryAttack(typeBinder));
                    return true;
                default:
                    return false;
            }
        }

        private void _SkillBash(AttackTypeBinder typeBinder)
        {
            var proto = typeBinder.SkillProto;
            // Knockback ratio defaults to 10 and the exp multiplier to 1 when the skill defines
            // none.
            float knockbackRatio = proto.GetAffectValue("knockback_ratio", 10f);
            float expMultiplier = proto.GetAffectValue("exp_multiplier", 1f);
            var newAttackInfo = new AttackInfo(typeBinder.AttackInfo.AttackType, 
                typeBinder.AttackInfo.AttackDamage, knockbackRatio, typeBinder.AttackInfo.LineNum);
            newAttackInfo.SetHitEffectID(typeBinder.AttackInfo.HitEffectID);
            this.Hit(newAttackInfo);

            // Only a killing bash raises the experience; Exp 20 with multiplier 1.5 gives 30.
            if(_enemyModel.IsEmptyHp == true)
            {
                _finalExp = this.Exp * expMultiplier;
            }
        }

        /// <summary>
        /// Hits with no knockback, then turns the enemy into a penetrating bullet carrying the
        /// original damage and knockback as a DEFAULT attack. Speed defaults to twice the runner
        /// speed and distance to 20.
        /// </summary>
        private void _SkillBowling(AttackTypeBinder typeBinder)
        {
            var proto = typeBinder.SkillProto;
            float bulletSpeed = proto.GetAffectValue("speed", _HitterSpeed * 2.0f);
            float bulletDistance = proto.GetAffectValue("distance", 20.0f);
            var newAttackInfo = new AttackInfo(typeBinder.AttackInfo.AttackType,
                typeBinder.AttackInfo.AttackDamage, 0.0f, typeBinder.AttackInfo.LineNum);
            newAttackInfo.SetHitEffectID(typeBinder.AttackInfo.HitEffectID);
            this.Hit(newAttackInfo);

            var bulletAttackInfo = new AttackInfo(AttackType.DEFAULT,
                typeBinder.AttackInfo.AttackDamage, typeBinder.AttackInfo.KnockbackRatio, 
                typeBinder.AttackInfo.LineNum);
            // _MakeBullet switches to IDLE right after Hit set HIT, so Update never sees HIT and
            // no knockback starts.
            _MakeBullet(bulletSpeed, bulletDistance, true, bulletAttackInfo);
        }

        private void _SkillBashPosition(AttackTypeBinder typeBinder)
        {
            var proto = typeBinder.SkillProto;
            float distance = proto.GetAffectValue("distance", 20.0f);

            var bashAttackInfo = new AttackInfo(typeBinder.AttackInfo.AttackType,
                typeBinder.AttackInfo.AttackDamage, 0.0f, typeBinder.AttackInfo.LineNum);
            bashAttackInfo.SetHitEffectID(typeBinder.AttackInfo.HitEffectID);
            this.Hit(bashAttackInfo);

            // Coming from HIT, this computes a knockback speed of zero because the bash used ratio
            // 0; the next lines replace that speed.
            _ChangeState(EnemyState.KNOCKBACK);

            // Chooses the speed so the enemy ends up distance units past the hitter after one
            // knockback duration; hitter at x=2, distance 20 and enemy at x=5 give 17 units per
            // second.
            float diffDistance = (_hitterPosition.x + distance) - this.transform.position.x;
            _knockbackRangePerSec = (diffDistance / KNOCKBACK_DURATION);
        }

        /// <summary>
        /// Continues the bullet that hit: the enemy takes over its x speed and remaining distance
        /// and flies as a penetrating bullet.
        /// </summary>
        private void _SkillKnockbackBullet(AttackTypeBinder typeBinder)
        {
            if(_cachedLastBullet == null)
            {
                return;
            }

            float bulletSpeed = _cachedLastBullet.Speed.x;
            float bulletDistance = _cachedLastBullet.GetRemainDistance();

            var bashAttackInfo = new AttackInfo(typeBinder.AttackInfo.AttackType,
                typeBinder.AttackInfo.AttackDamage, 0.0f, typeBinder.AttackInfo.LineNum);
            bashAttackInfo.SetHitEffectID(typeBinder.AttackInfo.HitEffectID);
            this.Hit(bashAttackInfo);
            
            var bulletAttackInfo = new AttackInfo(AttackType.DEFAULT,
                typeBinder.AttackInfo.AttackDamage, typeBinder.AttackInfo.KnockbackRatio, typeBinder.AttackInfo.LineNum);
            _MakeBullet(bulletSpeed, bulletDistance, true, bulletAttackInfo);

            this.gameObject.tag = "MONSTER_BODY";
        }

        /// <summary>
        /// Deals no damage, plays no hit sound and counts no combo; it only sets knockback values
        /// and goes straight to KNOCKBACK.
        /// </summary>
        private void _SkillMagneticBolt(AttackTypeBinder typeBinder)
        {
            float knockbackRatio = 1.25f;
            float knockbackJumpForce = 1.0f;
            // isUp is true when the enemy's line number is below the attack's. The multipliers are
            // 1.12/1.35 going up, 1.23/0.9 going down and 1.25/1.0 on the same line; ratio 2 going
            // up gives 2.24.
            if(_lineMover.CurLine != typeBinder.AttackInfo.LineNum)
            {
                bool isUp = false;
                if(_lineMover.CurLine > typeBinder.AttackInfo.LineNum)
                {
                    isUp = false;
                }
                else
                {
                    isUp = true;
                }

                if(isUp == true)
                {
                    knockbackRatio = 1.12f;
                    knockbackJumpForce = 1.35f;
                }
                else
                {
                    knockbackRatio = 1.23f;
                    knockbackJumpForce = 0.9f;
                }

                _lastHitKnockback = typeBinder.AttackInfo.KnockbackRatio * knockbackRatio;
                _lastHitJumpForce = typeBinder.AttackInfo.KnockbackJumpForce * knockbackJumpForce;
                // If the enemy is already in KNOCKBACK, this call does nothing, so the new values
                // wait for a later knockback.
                _ChangeState(EnemyState.KNOCKBACK);

                _lineMover.TryStartMoveLine(isUp, LINE_CHANGE_DURATION, EasingType.Linear);
            }
            else
            {
                _lastHitKnockback = typeBinder.AttackInfo.KnockbackRatio * knockbackRatio;
                _lastHitJumpForce = typeBinder.AttackInfo.KnockbackJumpForce * knockbackJumpForce;

                _ChangeState(EnemyState.KNOCKBACK);
            }
        }

        private IEnumerator _FuryAttack(AttackTypeBinder typeBinder)
        {
            if (_cachedLastBullet == null)
            {
                yield break;
            }

            var proto = typeBinder.SkillProto;
            float knockbackRatio = proto.GetAffectValue("knockback_ratio", 10f);
            float furyCount = proto.GetAffectValue("fury_count", 3f);
            float dstRate = 1f - _cachedLastBullet.GetCurDistanceRate();
            // Strokes = fury_count × the bullet's remaining distance share, truncated. Count 3
            // with the bullet 40% along gives (int)1.8 = 1; a fresh bullet gives 3, and past about
            // two-thirds of the way no strokes happen.
            int attactCount = (int)(furyCount * dstRate);

            var newAttackInfo = new AttackInfo(typeBinder.AttackInfo.AttackType,
                typeBinder.AttackInfo.AttackDamage, knockbackRatio, typeBinder.AttackInfo.LineNum);
            newAttackInfo.SetHitEffectID(typeBinder.AttackInfo.HitEffectID);

            for(int i = 0; i < attactCount; i++)
            {
                // The last stroke deals the damage with the full jump force.
                if(i == (attactCount - 1))
                {
                    _FuryHit(newAttackInfo, true);
                }
                else
                {
                    _FuryHit(newAttackInfo, false);
                }

                yield return new WaitForSeconds(0.09f);
            }
        }

        private void _MakeBullet(float speed, float distance, bool penetrating, AttackInfo attackInfo)
        {
            // IDLE is not handled by Update, so only the bullet moves the enemy from here on.
            _ChangeState(EnemyState.IDLE);

            var bulletController = this.gameObject.GetComponent<BulletController>();
            // An existing BulletController is reused, and the enemy is retagged as a hero weapon.
            if (bulletController != null)
            {
                this.gameObject.tag = "HERO_WEAPON";
            }
            else
            {
                bulletController = this.gameObject.AddComponent<BulletController>();
            }

            bulletController.BindAttackTypeInfo(attackInfo, null);

            if(bulletController.TryStartMoving(speed, distance, penetrating) == true)
            {
                _view.HitKnockdown();

                // When the bullet is freed, the enemy becomes a monster again. It dies if its HP
                // is empty and walks on otherwise, and the BulletController is removed so a later
                // skill adds a fresh one.
                bulletController.SetOnBulletFree(delegate () {
                    this.gameObject.tag = "MONSTER_BODY";

                    if (_enemyModel.IsEmptyHp == true)
                    {
                        _ChangeState(EnemyState.DIE);
                    }
                    else
                    {
                        _ChangeState(EnemyState.MOVE);
                    }

                    Destroy(bulletController);
                });
            }
        }
    }
}
