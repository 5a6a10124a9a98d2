/*
 * Drives one runner during a run. TryPrepare builds the model, view, extra hit colliders and view
 * callbacks. TryPlayAttack gates each attack through the model's cooldowns and starts the view
 * animation. The view then calls back _OnCreatedWeaponFx or _OnCreatedProjectile, which attach an
 * AttackInfo (damage, knockback, line, hit effect) to the spawned object. Update ticks the model's
 * cooldowns every frame, and Die spends barrier charges before it marks the runner dead and raises
 * OnRunnerDie. TryPrepare must run before the other members, because most of them use the proto,
 * model, view and colliders it assigns.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Telreto.ProjectD.Content.Helpers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Binders;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Views;

namespace Telreto.ProjectD.Content.Controllers
{
    [RequireComponent (typeof (LineMover))]
    [RequireComponent (typeof (BoxCollider))]
    public class RunnerController : BaseBehaviour
    {
        /// <summary>
        /// Per-run mutable state built from the proto in TryPrepare; cooldowns, damage, barrier
        /// count and luck all come from it.
        /// </summary>
        private RunnerModel _runnerModel;
        private RunnerProto _runnerProto;
        /// <summary>
        /// Seconds left of the current attack animation. PlayAttackAnimation sets it through its
        /// out parameter, and Update counts it down.
        /// </summary>
        private float _animationRemainTime;
        private LineMover _lineMover;
        private RunnerView _view;
        private AttackTypeBinder _attckTypeBinder;
        private BoxCollider _cachedCollider;
        /// <summary>
        /// Hit box reused for UP/DOWN attacks. It is parented to the runner's parent, so it keeps
        /// the world position set in TryPlayAttack instead of following the runner. Each attack
        /// enables it for 0.2 s.
        /// </summary>
        private BoxCollider _invisibleCollider;
        /// <summary>
        /// Child hit box used by MULTILINE skills. It is tilted -30 degrees on X, and
        /// _OnCreatedWeaponFx resizes it for each skill.
        /// </summary>
        private BoxCollider _meleeMultilineCollider;
        private RunnerTeamLineBinder _lineBinder;
        /// <summary>
        /// Grid row captured when an attack starts. _OnCreatedProjectile uses it to pick the
        /// bullet's line root, then steps it +1 after an UP projectile or -1 after a DOWN one, so
        /// later projectiles before the next attack use the next row.
        /// </summary>
        private int _lastAttackLine;

        /// <summary>
        /// Invoked only when Die actually kills the runner, not when a barrier absorbs the hit.
        /// </summary>
        public Action OnRunnerDie;

        public bool IsAlive { get; private set; }
        public RunnerModel RunnerModel { get { return _runnerModel; } }
        public string RunnerID { get { return _runnerProto.RunnerID; } }

        /// <summary>
        /// The first-runner flag lives in the body collider's isTrigger. TryPrepare resets it to
        /// false, and Update passes it to the model's cooldown tick.
        /// </summary>
        public bool IsFirst
        {
            get { return _cachedCollider.isTrigger; }
            private set { _cachedCollider.isTrigger = value; }
        }

        public bool TryPrepare (RunnerProto runnerProto)
        {
            _runnerProto = runnerProto;
            _runnerModel = new RunnerModel (runnerProto);

            // Component
            _cachedCollider = gameObject.GetComponent<BoxCollider> ();
            // Every runner starts as not first until SetFisrtRunner says otherwise.
            _cachedCollider.isTrigger = false;
            _lineMover = gameObject.GetComponent<LineMover> ();
            // Refreshes the current line so that _MakeAttackInfo reports the row the runner
            // actually occupies.
            _lineMover.RefreshCurLine ();

            // View
            _view = gameObject.GetComponent<RunnerView> ();
            _view.TryPrepare (runnerProto.SpineFileName, runnerProto.BodyScale, runnerProto.SpineAniPrefix, runnerProto.AttackDict);
            _view.TryLoadSubWeaponFxTemplate (runnerProto.SubAttackDict);
            _view.TryLoadExAttackExTemplate (runnerProto.ExAttackDict);
            _view.BindSkillProto (_runnerProto.SkillProto);
            // Runs after all the Spine, weapon, ex-attack and skill templates have been handed to
            // the view.
            _view.SyncLoad ();
            if (_runnerModel.IsBarrierActive)
            {
                _view.PrepareBarrier ();
            }
            _view.ChangeDirection (true);
            _view.StartMoving ();

            // Tag
            gameObject.tag = "HERO_BODY";
            // Takes the first AttackTypeBinder found on this object or its children.
            _attckTypeBinder = transform.GetComponentInChildren<AttackTypeBinder> ();

            // 무기모션 이벤트
            _view.OnCreateWeaponFx = _OnCreatedWeaponFx;
            // From here on, attack animations report spawned effects and projectiles back to this
            // controller.
            _view.OnCreateProjectile = _OnCreatedProjectile;

            // 투척 공격시 생성할 무기공격 콜라이더.
            if (_invisibleCollider == null)
            {
                // The null checks let TryPrepare run again on the same object without creating
                // duplicate collider objects. Their sizes are set per attack, not here.
                var obj = new GameObject ();
                obj.name = "InvisibleWeapon";
                obj.transform.parent = transform.parent;
                obj.transform.localPosition = _view.CenterWorldPos;
                // Stays inactive until an UP/DOWN attack enables it through _OnInvisibleCollier.
                obj.SetActive (false);
                obj.AddComponent<AttackTypeBinder> ();

                _invisibleCollider = obj.AddComponent<BoxCollider> ();
            }

            // SKILL동작시 다중라인 공격모드로 생성할 무기공격 콜라이더.
            if (_meleeMultilineCollider == null)
            {
                var obj = new GameObject ();
                obj.name = "MeleeMultilineWeapon";
                obj.transform.parent = transform;
                obj.transform.localPosition = Vector3.zero;
                // The -30 degree X tilt is applied once here. Only center and size change per
                // skill.
                obj.transform.localRotation = Quaternion.Euler (-30, 0, 0);
                obj.SetActive (false);
                obj.gameObject.tag = "HERO_WEAPON";
                obj.AddComponent<AttackTypeBinder> ();

                _meleeMultilineCollider = obj.AddComponent<BoxCollider> ();
            }

            // 팀대형 부모객체.
            if (_lineBinder == null)
            {
                // Looked up once. Projectiles need it to find the parent transform of a line.
                _lineBinder = transform.GetComponentInParent<RunnerTeamLineBinder> ();
            }

            IsAlive = true;
            return true;
        }

        /// <summary>
        /// View callback for a spawned melee weapon effect. It tags the effect as a hero weapon and
        /// binds an AttackInfo to it. For UP/DOWN attacks it also arms the detached invisible
        /// collider, and for MULTILINE skills the tilted multiline collider. A null effect is
        /// ignored.
        /// </summary>
        private void _OnCreatedWeaponFx (AttackType attackType, GameObject fxObj)
        {
            if (fxObj == null)
                return;

            if (attackType == AttackType.SKILL)
            {
                // The skill cooldown restarts here, once the skill's effect has appeared.
                _runnerModel.TryResetSkillCool ();
            }

            fxObj.tag = "HERO_WEAPON";

            // fxObj의 내부 (무기 이펙트 컨테이너)에 선박힌 AttackTypeBinder 감지.
            var weaponControl = fxObj.GetComponent<AttackTypeBinder> ();
            if (weaponControl == null)
            {
                // Makes sure a binder exists, so the final BindAttackInfo below always has a
                // target.
                weaponControl = fxObj.AddComponent<AttackTypeBinder> ();
            }

            // 상하단 공격은 무기 이펙트 컨테이너 자신을 라인이동시키는 형태의 이펙트이므로.
            // 해당 이펙트 컨테이너를 통해서 무기공격 감지를 시키면 버그가 발생한다. 
            // (외장 감지 콜라이더로의 중첩 감지)
            // 따라서 무기형 공격의 경우 매칭되는 콜라이더 유닛에 요청하여 공격 이펙트에 선박힌 콜라이더를 살린다.
            if (attackType == AttackType.UP || attackType == AttackType.DOWN)
            {
                // 이펙트에 선박힌 크기 기준으로.
                // 내부 무기공격 콜라이더를 임시로 생성.
                var sourceBoxCol = fxObj.GetComponent<BoxCollider> ();
                // Expects the effect to carry a BoxCollider, and copies its center and size so the
                // detached hit box matches the effect's area.
                _invisibleCollider.center = sourceBoxCol.center;
                _invisibleCollider.size = sourceBoxCol.size;
                _invisibleCollider.gameObject.tag = "HERO_WEAPON";

                var invisiColControl = _invisibleCollider.gameObject.GetComponent<AttackTypeBinder> ();
                if (invisiColControl == null)
                {
                    invisiColControl = _invisibleCollider.gameObject.AddComponent<AttackTypeBinder> ();
                }

                // Binds line-attack damage from _MakeAttackInfo, then enables the box for 0.2 s
                // through the coroutine.
                invisiColControl.BindAttackInfo (_MakeAttackInfo(attackType));
                StartCoroutine (_OnInvisibleCollier ());
            }
            else if (attackType == AttackType.SKILL && _runnerProto.SkillProto.SkillActiveType == SkillActiveType.MULTILINE)
            {
                var sourceBoxCol = fxObj.GetComponent<BoxCollider> ();
                _meleeMultilineCollider.center = sourceBoxCol.center;
                // x and y come from the effect; depth is fixed at 6.6 whatever the effect's own z
                // size is.
                _meleeMultilineCollider.size = new Vector3 (sourceBoxCol.size.x, sourceBoxCol.size.y, 6.6f);

                var itemColContorlObj = _meleeMultilineCollider.gameObject;
                var itemColControl = itemColContorlObj.GetComponent<AttackTypeBinder> ();
                if (itemColControl == null)
                {
                    itemColControl = itemColContorlObj.AddComponent<AttackTypeBinder> ();
                }

                itemColControl.BindAttackInfo (_MakeAttackInfo(attackType), _runnerProto.SkillProto);
                // Enables the multiline box now and disables it again after 0.2 s.
                _ObjectDelayedDisable (itemColControl.gameObject, 0.2f);
            }

            if (attackType == AttackType.SKILL)
            {
                // 내부에 있는 것이든 아니든 무기 이펙트의 콜라이더는 모두 활성화 되므로.
                // 해당 effect 를 발동공격에 사용하여도 문제가 없다.
                weaponControl.BindAttackInfo (_MakeAttackInfo(AttackType.SKILL), _runnerProto.SkillProto);
            }
            else
            {
                // Non-skill effects get the plain attack info without the skill proto.
                weaponControl.BindAttackInfo(_MakeAttackInfo(attackType));
            }
        }

        /// <summary>
        /// View callback for a spawned projectile. idx picks the trajectory: 0 uses the bullet's
        /// default start; 1 moves at (BulletSpeed, y_speed) and 2 at (BulletSpeed, -y_speed), where
        /// y_speed is the skill's "y_speed" affect value with 10 as the fallback. For example,
        /// BulletSpeed 8 with the fallback gives (8, 10) and (8, -10). Any other idx leaves the
        /// bullet configured but not started.
        /// </summary>
        private void _OnCreatedProjectile (AttackType attackType, int idx, GameObject fxObj)
        {
            if (fxObj == null)
                return;

            if (attackType == AttackType.SKILL)
            {
                _runnerModel.TryResetSkillCool ();
            }

            // UP/DOWN projectiles play no sound here. The sound for every type is also played in
            // TryPlayAttack.
            if (!attackType.Equals (AttackType.UP) && !attackType.Equals (AttackType.DOWN))
            {
                _PlayAttackTypeSound (attackType);
            }

            RunnerAttackProto proto;
            // With no attack proto for this type, the projectile stays unconfigured, although the
            // cooldown reset and sound above have already happened.
            if (!_runnerProto.AttackDict.TryGetValue (attackType, out proto))
            {
                return;
            }

            var bulletCtrl = fxObj.GetComponent<BulletController> ();
            if (bulletCtrl == null)
            {
                bulletCtrl = fxObj.AddComponent<BulletController> ();
            }

            bulletCtrl.BindAttackProto (proto);
            AttackInfo attackInfo;
            if (attackType == AttackType.SKILL)
            {
                attackInfo = _MakeAttackInfo (attackType); // 발도계수.
            }
            else
            {
                // Every non-skill projectile, UP and DOWN included, deals DEFAULT attack damage.
                attackInfo = _MakeAttackInfo (AttackType.DEFAULT); // 진져브레드등은 데미지 1x3개로 메꾸기.
            }
            bulletCtrl.BindAttackTypeInfo (attackInfo, _runnerProto.SkillProto);
            // Parents the bullet under the line recorded by TryPlayAttack, or under the row
            // stepped by earlier projectiles.
            var curLineRoot = _lineBinder.GetTeamLineParent (_lastAttackLine);
            bulletCtrl.BindParentLineRoot (curLineRoot);
            // For every attack type, freeing the bullet spawns the "skill_end" ex attack at its
            // position. That spawn does nothing if the view makes no object or ExAttackDict has no
            // "skill_end".
            bulletCtrl.SetOnBulletFree (() =>
            {
                _OnCreatedExObject (attackType, "skill_end", bulletCtrl);
            });

            if (idx == 0)
                bulletCtrl.TryStartMoving ();
            else if (idx == 1)
                bulletCtrl.TryStartMoving (new Vector2 (proto.BulletSpeed, _runnerProto.SkillProto.GetAffectValue ("y_speed", 10f)), proto.Reach, proto.IsPenetrating);
            else if (idx == 2)
                bulletCtrl.TryStartMoving (new Vector2 (proto.BulletSpeed, -1f * _runnerProto.SkillProto.GetAffectValue ("y_speed", 10f)), proto.Reach, proto.IsPenetrating);
            if (attackType == AttackType.UP)
            {
                _lastAttackLine += 1;
            }
            else if (attackType == AttackType.DOWN)
            {
                _lastAttackLine -= 1;
            }
        }

        /// <summary>
        /// Builds a follow-up object where a freed bullet was, with boosted skill damage, the same
        /// line root and the same local position. It quits silently if the view returns no object
        /// or the ex-attack proto is missing.
        /// </summary>
        private void _OnCreatedExObject (AttackType attackType, string exAttackID, BulletController parent)
        {
            var fxObject = _view.MakeExAttackObject (attackType, exAttackID);
            if (fxObject == null)
            {
                return;
            }

            RunnerAttackProto proto;
            if (!_runnerProto.ExAttackDict.TryGetValue (exAttackID, out proto))
            {
                return;
            }

            SoundPlayer.PlaySound (proto.FxName);

            var bulletCtrl = fxObject.GetComponent<BulletController> ();
            if (bulletCtrl == null)
            {
                bulletCtrl = fxObject.AddComponent<BulletController> ();
            }

            bulletCtrl.BindAttackProto (proto);

            // 부모객체인 skill_end에서 전달받은 totalDamage을 (skill의 총 데미지 * 5배)로 오버해체크.
            var attackInfo = _MakeAttackInfo (AttackType.SKILL);
            // Skill damage (already scaled by the global multiplier) times 5, and knockback times
            // 2. For example, SkillDamage 20 with multiplier 1.5 gives 30, then 150.
            attackInfo.SetDamage (attackInfo.AttackDamage * 5f);
            attackInfo.SetKnockbackRatio (attackInfo.KnockbackRatio * 2f);
            var parentAttackInfo = parent.GetComponent<AttackTypeBinder> ();
            if (parentAttackInfo != null)
            {
                // Takes its line number from the parent bullet's binder when it has one. Otherwise
                // the line stays the runner's current line set by _MakeAttackInfo.
                attackInfo.SetLineNum (parentAttackInfo.AttackInfo.LineNum);
            }
            bulletCtrl.BindAttackTypeInfo (attackInfo, _runnerProto.SkillProto);

            // Shares the parent bullet's line root and local position, so the object appears
            // exactly where the bullet ended.
            bulletCtrl.BindParentLineRoot (parent.transform.parent);
            fxObject.transform.localPosition = parent.transform.localPosition;
            bulletCtrl.TryStartMoving ();
        }

        private void _PlayAttackTypeSound (AttackType attackType)
        {
            RunnerAttackProto proto;
            if (_runnerProto.AttackDict.TryGetValue (attackType, out proto))
            {
                SoundPlayer.PlaySound (proto.FxName);
            }
        }

        /// <summary>
        /// Keeps the UP/DOWN hit box active for 0.2 s. Overlapping calls each disable it when their
        /// own wait ends.
        /// </summary>
        private IEnumerator _OnInvisibleCollier ()
        {
            _invisibleCollider.gameObject.SetActive (true);
            yield return new WaitForSeconds (0.2f);
            _invisibleCollider.gameObject.SetActive (false);
            yield break;
        }

        private void _ObjectDelayedDisable (GameObject obj, float delay)
        {
            StartCoroutine (_AsyncObjectDelayedDisable (obj, delay));
        }

        /// <summary>
        /// Activates obj, then deactivates it after delay seconds. The coroutine runs on this
        /// runner, so it stops if the runner is disabled.
        /// </summary>
        private IEnumerator _AsyncObjectDelayedDisable (GameObject obj, float delay)
        {
            obj.SetActive (true);
            yield return new WaitForSeconds (delay);
            obj.SetActive (false);
            yield break;
        }

        /// <summary>
        /// Asks the model whether this attack type can start now. UP/DOWN also require that the
        /// runner is not already moving between lines and that a line exists in that direction;
        /// otherwise they return false without touching the line cooldown. Unknown types return
        /// false.
        /// </summary>
        private bool _TryStartCoolTime (AttackType attackType)
        {
            switch (attackType)
            {
                case AttackType.DEFAULT:
                    return _runnerModel.TryDecreaseAttackCool ();
                case AttackType.SKILL:
                    return _runnerModel.TryActivateSkill ();
                case AttackType.UP:
                    if (!_lineMover.IsMoving && _lineMover.CanMoveLine (true))
                    {
                        return _runnerModel.TryDecreaseLineCool ();
                    }
                    return false;
                case AttackType.DOWN:
                    if (!_lineMover.IsMoving && _lineMover.CanMoveLine (false))
                    {
                        return _runnerModel.TryDecreaseLineCool ();
                    }
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Skill and unknown types never count as overheated here. Line attacks share one overheat
        /// flag.
        /// </summary>
        public bool IsOverheat (AttackType attackType)
        {
            switch (attackType)
            {
                case AttackType.DEFAULT:
                    return _runnerModel.IsOverheatAttack;
                case AttackType.UP:
                case AttackType.DOWN:
                    return _runnerModel.IsOverheatLine;
                case AttackType.SKILL:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns true and starts the attack when the cooldown gate passes. On failure, a skill
        /// always shows the overheat effect. DEFAULT and line attacks show it only when the model
        /// reports overheat, so a blocked line move fails silently.
        /// </summary>
        public bool TryPlayAttack (AttackType attackType)
        {
            if (_TryStartCoolTime (attackType))
            {
                _PlayAttackTypeSound (attackType);
                InGameStatistics.Instance.UpdateRunnerAttack (attackType);

                // Moves the detached UP/DOWN hit box to the body center before the animation, so
                // its later 0.2 s activation starts where the runner stood.
                _invisibleCollider.transform.position = _view.CenterWorldPos;
                // Records the starting row used by projectiles spawned by this attack.
                _lastAttackLine = GridHelper.ConvertPositionYToCoordY (transform.localPosition.y);
                _view.PlayAttackAnimation (attackType, out _animationRemainTime);
                return true;
            }

            if (attackType == AttackType.SKILL)
            {
                _view.PlayOverheat ();
            }
            else if (attackType.Equals (AttackType.DEFAULT) && _runnerModel.IsOverheatAttack)
            {
                _view.PlayOverheat ();
            }
            else if (attackType == AttackType.UP || attackType == AttackType.DOWN)
            {
                if (_runnerModel.IsOverheatLine)
                {
                    _view.PlayOverheat ();
                }
            }

            return false;
        }

        /// <summary>
        /// Builds hit data from the current model stats. Damage is picked by type and multiplied by
        /// the global damage multiplier; types without a case get 0. The line is the runner's
        /// current line. For example, LineDamage 10 with multiplier 1.2 gives 12. Without an attack
        /// proto, the hit effect falls back to "hit_000_common_01".
        /// </summary>
        private AttackInfo _MakeAttackInfo (AttackType attackType)
        {
            var damage = 0f;
            var knockbackRatio = _runnerModel.KnockbackRatio;
            var jumpForce = _runnerProto.KnockbackJumpForce;
            var lineNum = _lineMover.CurLine;
            var damageMultiplier = InGameStatistics.Instance.DamageMultiplier;
            switch (attackType)
            {
                case AttackType.DEFAULT:
                    damage = _runnerModel.AttackDamage;
                    break;
                case AttackType.SKILL:
                    damage = _runnerModel.SkillDamage;
                    break;
                case AttackType.UP:
                case AttackType.DOWN:
                    damage = _runnerModel.LineDamage;
                    break;
            }

            damage *= damageMultiplier;

            var hitEffectName = "hit_000_common_01";
            RunnerAttackProto proto;
            if (_runnerProto.AttackDict.TryGetValue (attackType, out proto))
            {
                hitEffectName = proto.HitEffectName;
            }

            var attackInfo = new AttackInfo (attackType, damage, knockbackRatio, lineNum);
            attackInfo.SetHitEffectID (hitEffectName);
            attackInfo.SetJumpForce (jumpForce);
            attackInfo.SetComboEnable (_runnerProto.UseCombo);

            return attackInfo;
        }

        private void Update ()
        {
            if (!IsAlive)
            {
                // A dead runner is pinned every frame at the position Die saved.
                transform.position = _diePos;
                return;
            }

            // Cool Time
            _runnerModel.UpdateTime (Time.deltaTime, IsFirst);
            // Cooldowns and the line progress circle both depend on whether this runner is first.
            _runnerModel.SyncLineCoolProgressCircle (_view.ProgressCircle, IsFirst);

            // Animation update
            if (_animationRemainTime > 0f)
            {
                // Counts down but is not clamped, so the value can end slightly below zero.
                _animationRemainTime -= Time.deltaTime;
            }
        }

        /// <summary>
        /// Upward line changes ease out and downward ones ease in; both use QuartEase curves.
        /// </summary>
        public void StartChangeLine (bool isUpDir, float lineChangeDuration)
        {
            if (isUpDir)
            {
                _lineMover.TryStartMoveLine (isUpDir, lineChangeDuration, EasingType.QuartEaseOut);
            }
            else
            {
                _lineMover.TryStartMoveLine (isUpDir, lineChangeDuration, EasingType.QuartEaseIn);
            }
        }

        /// <summary>
        /// Recomputes attack, skill, line and luck stats from the global stat ratios. The level-up
        /// effect shows only for a living runner, but the stats are applied either way. It does
        /// nothing before TryPrepare has set a proto.
        /// </summary>
        public void UpdateRunnerStats ()
        {
            if (_runnerProto == null)
                return;

            if (IsAlive)
            {
                _view.MakeLevelUpFx ();
            }

            var statics = InGameStatistics.Instance;

            var attackStatRatio = statics.GetStatRatio (RunnerStatType.ATTACK);
            _runnerModel.SetAttackStat (
                _runnerProto.AttackOverheatCool.GetCurValue (attackStatRatio),
                _runnerProto.AttackOverheatCount.GetCurValue (attackStatRatio));

            var skillStateRatio = statics.GetStatRatio (RunnerStatType.SKILL);
            _runnerModel.SetSkillStat (
                _runnerProto.SkillCool.GetCurValue (skillStateRatio),
                _runnerProto.SkillDamage.GetCurValue (skillStateRatio));

            var lineStatRatio = statics.GetStatRatio (RunnerStatType.LINE);
            _runnerModel.SetLineStat (
                _runnerProto.LineOverheatCool.GetCurValue (lineStatRatio),
                _runnerProto.LineOverheatCount.GetCurValue (lineStatRatio));

            var luckStatRatio = statics.GetStatRatio (RunnerStatType.LUCK);
            _runnerModel.SetLuckStat (
                _runnerProto.LuckProb.GetCurValue (luckStatRatio));
        }

        private Vector3 _diePos = Vector3.zero;

        /// <summary>
        /// While a barrier is active, a hit removes one charge and grants 2 s of invincibility
        /// instead of killing. The last charge plays the break sound and effect; any other charge
        /// plays the hit sound.
        /// </summary>
        public void Die ()
        {
            if (RunnerModel.IsBarrierActive)
            {
                RunnerModel.DecreaseBarrierCount ();
                SetInvincible (2f);
                if (!RunnerModel.IsBarrierActive)
                {
                    SoundPlayer.PlaySound ("sound_barrier_break");
                    _view.BreakBarrier ();
                }
                else
                {
                    SoundPlayer.PlaySound ("sound_barrier_hit");
                }
                return;
            }

            // Keeps the death state and OnRunnerDie to at most once per life.
            if (!IsAlive)
            {
                return;
            }

            // Saved so that Update can hold the body in place after death.
            _diePos = transform.position;
            IsAlive = false;
            _view.Die ();
            if (OnRunnerDie != null)
            {
                OnRunnerDie ();
            }
        }

        public void SetInvincible (float duration)
        {
            // Dead runners get no invincibility effect.
            if (!IsAlive)
            {
                return;
            }

            _runnerModel.SetInvincibleDurantion (duration);
            _view.ShowInvincible (duration);
        }

        public void SetFisrtRunner (bool isFirst)
        {
            // Goes through the IsFirst setter, so it changes the body collider's isTrigger flag.
            IsFirst = isFirst;
        }

        public bool TryDrawLucky ()
        {
            return _runnerModel.TryDrawLucky ();
        }
    }
}
