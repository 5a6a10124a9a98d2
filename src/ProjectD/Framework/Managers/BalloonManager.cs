/*
 * Shows pooled floating text balloons over actors and at UI positions in response to combat, drop
 * and chat events. At start it builds one object pool per balloon type from a prefab. Event
 * handlers then build a BalloonModel and either show it at once through _MakeBalloon or enqueue it
 * through _ReserveBalloon. Update returns expired balloons to their pools and releases at most one
 * queued balloon per cooldown. Actor handlers return early for object IDs not yet registered
 * through BindActorBalloonAnchors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Pools;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Telreto.ProjectD.Framework.Managers
{
    public class BalloonManager : WorldObjectManager
    {
        /// <summary>
        /// Must be set before any drop event arrives, because _OnDropRemoved uses it to map world
        /// positions to UI positions.
        /// </summary>
        public WorldStageController WorldStageController;

        /// <summary>
        /// Seconds left before the next queued balloon may be shown; it counts down only while the
        /// queue holds entries.
        /// </summary>
        private float _balloonCoolTime;

        /// <summary>
        /// One pool per balloon type. A type whose prefab failed to load has no entry, and
        /// _AsyncAddBalloon exits without showing balloons of that type.
        /// </summary>
        private Dictionary<BalloonType, ObjectPool> _balloonTypePoolDict = new Dictionary<BalloonType, ObjectPool>();
        /// <summary>
        /// Appear and anchor transforms keyed by actor object ID; an ID must be in both
        /// dictionaries to receive balloons.
        /// </summary>
        private Dictionary<string, Transform> _objectIDAppearDict = new Dictionary<string, Transform>();
        private Dictionary<string, Transform> _objectIDAnchorDict = new Dictionary<string, Transform>();

        /// <summary>
        /// Balloons waiting for the cooldown; filled by _ReserveBalloon and drained one at a time
        /// by _ProcessBalloonAddQueue.
        /// </summary>
        private Queue<BalloonModel> _reservedBalloonQueue = new Queue<BalloonModel>();

        /// <summary>
        /// Every controller ever allocated, active or not. Pooled objects are reused and entries
        /// are never removed, so Update and _FreeTargetDialogue also see inactive controllers.
        /// </summary>
        private List<BalloonController> _totalBalloonControllers = new List<BalloonController>();

        protected override IEnumerator _OnStart(Action<BaseBehaviour.StartState> onResult)
        {
            // Walks every balloon type and yields a frame after each, so pool preloading is spread
            // across frames; SUCCEEDED is reported even if some prefabs failed to load.
            foreach (var balloonTypeObj in Enum.GetValues(typeof(BalloonType)))
            {
                var balloonType = (BalloonType) balloonTypeObj;

                // Skips types already pooled so a repeated start does not add a second pool for
                // the same type.
                if (_balloonTypePoolDict.ContainsKey(balloonType) == true)
                    continue;

                ObjectPool balloonPool;
                if (_TryLoadBalloonPool(balloonType, out balloonPool) == true)
                {
                    _balloonTypePoolDict.Add(balloonType, balloonPool);
                }

                yield return null;
            }

            onResult(StartState.SUCCEEDED);
        }

        public void Update()
        {
            // Iterating the list here is fine because freeing returns the object to its pool
            // without removing the controller from the list.
            foreach (var balloonController in _totalBalloonControllers)
            {
                if (balloonController.gameObject.activeSelf == false)
                    continue;

                if (balloonController.IsExpired == true)
                {
                    _TryFreeBalloon(balloonController);
                }
            }

            _ProcessBalloonAddQueue();
        }

        private bool _TryLoadBalloonPool(BalloonType balloonType, out ObjectPool objectPool)
        {
            objectPool = gameObject.AddComponent<ObjectPool>();

            string balloonPath = AppConfig.Instance.GetBalloonPath(balloonType);
            GameObject sourceObj;
            if (ResourceManager.Instance.TryLoadPrefab(balloonPath, out sourceObj) == false)
            {
                objectPool = null;
                return false;
            }

            Transform parentTrans = transform;
            // A disabled clone parented under this manager is bound as the template the pool
            // copies, rather than the loaded prefab itself.
            Transform cloneTrans = CloningHelper.Clone(parentTrans, sourceObj.transform);
            cloneTrans.gameObject.SetActive(false);
            objectPool.BindPrefab(cloneTrans.gameObject);
            objectPool.PreloadObjects(AppConfig.Instance.BalloonPreloadCounts);

            return true;
        }

        private bool _TryFreeBalloon(BalloonController controller)
        {
            // Returns the object to the pool of its model's type; false when that type has no pool
            // or the pool does not free the object.
            var balloonType = controller.BalloonModel.BalloonType;

            ObjectPool balloonPool;
            if (_balloonTypePoolDict.TryGetValue(balloonType, out balloonPool) == true)
            {
                return balloonPool.TryFreeObject(controller.gameObject);
            }

            return false;
        }

        /// <summary>
        /// The first binding for an ID wins; later calls with the same ID leave the stored
        /// transforms unchanged.
        /// </summary>
        public void BindActorBalloonAnchors(string objectID, Transform appearTransform, Transform anchorTransform)
        {
            if (_objectIDAppearDict.ContainsKey(objectID) == false)
            {
                _objectIDAppearDict.Add(objectID, appearTransform);
            }

            if (_objectIDAnchorDict.ContainsKey(objectID) == false)
            {
                _objectIDAnchorDict.Add(objectID, anchorTransform);
            }
        }

        #region Event Functions
        /// <summary>
        /// Invoked by BaseManager on enable; every registration here has a matching unregister
        /// below, and the two lists must stay in step so no handler stays attached after disable.
        /// </summary>
        protected override void _RegisterEvents()
        {
            ObjectEventManager.RegisterEvent<ActorHealedObjectEvent>(_OnActorHealed);
            ObjectEventManager.RegisterEvent<ActorWoundedObjectEvent>(_OnActorWounded);
            ObjectEventManager.RegisterEvent<ActorDodgedObjectEvent>(_OnActorDodged);
            ObjectEventManager.RegisterEvent<CharacterDiedObjectEvent>(_OnActorDiedEvent);
            ObjectEventManager.RegisterEvent<FirstTargetingObjectEvent>(_OnFirstTargetingEvent);

            WindowEventManager.RegisterEvent<DropRemovedWindowEvent>(_OnDropRemoved);
            
            WindowEventManager.RegisterEvent<CreateBalloonWindowEvent>(_OnBalloonCreateRequested);
        }

        protected override void _UnregisterEvents()
        {
            ObjectEventManager.UnregisterEvent<ActorHealedObjectEvent>(_OnActorHealed);
            ObjectEventManager.UnregisterEvent<ActorWoundedObjectEvent>(_OnActorWounded);
            ObjectEventManager.UnregisterEvent<ActorDodgedObjectEvent>(_OnActorDodged);
            ObjectEventManager.UnregisterEvent<CharacterDiedObjectEvent>(_OnActorDiedEvent);
            ObjectEventManager.UnregisterEvent<FirstTargetingObjectEvent>(_OnFirstTargetingEvent);

            WindowEventManager.UnregisterEvent<DropRemovedWindowEvent>(_OnDropRemoved);

            WindowEventManager.UnregisterEvent<CreateBalloonWindowEvent>(_OnBalloonCreateRequested);
        }

        private void _OnFirstTargetingEvent(FirstTargetingObjectEvent ev)
        {
            // Emotion balloons skip the queue and appear immediately.
            if (_CheckAvailableActor(ev.CharacterModel.ObjectID) == false)
                return;

            var balloonModel = new BalloonModel
            {
                BalloonType = BalloonType.Emotion,
            }; 
            _MakeBalloon(balloonModel, ev.CharacterModel);
        }       

        private void _OnDropRemoved(DropRemovedWindowEvent ev)
        {
            if (ev.DropModel.ShowAmountBalloon == false)
                return;

            var balloonPosition = Vector3.zero;

            var worldPos = ev.WorldPos;
            // If the world position cannot be mapped to the UI, no balloon is shown.
            if (WorldStageController.TryGetWorldToUIPosition(worldPos, out balloonPosition) == false)
                return;

            // The z value is forced to 100 here and again on the local position in
            // _AsyncAddBalloon.
            balloonPosition.z = 100f;
            var balloonMode = new BalloonModel
            {
                BalloonType = BalloonType.GoldEarn,
            };

            // TargetObjID is not assigned here; _AsyncAddBalloon uses NoneAnchoredPosition only
            // when TargetObjID is null or empty. This balloon bypasses both the queue and the
            // actor check.
            balloonMode.SetNoneAnchoredBalloon(balloonPosition);
            balloonMode.BalloonText = StringHelper.GetText("Format.Plus", ev.DropModel.DropAmount);

            StartCoroutine(_AsyncAddBalloon(balloonMode));
        }

        private void _OnBalloonCreateRequested(CreateBalloonWindowEvent ev)
        {
            if (_CheckAvailableActor(ev.CharacterModel.ObjectID) == false)
                return;

            // The cast throws if the event's character is not an ActorModel.
            _ReserveBalloon(ev.BalloonModel, (ActorModel) ev.CharacterModel);
        }

        private void _OnActorDiedEvent(CharacterDiedObjectEvent ev)
        {
            if (_CheckAvailableActor(ev.CharacterModel.ObjectID) == false)
                return;

            // Death dialogue is shown at once rather than queued; without a DieDialogue the text
            // keeps the model's default.
            var balloonModel = new BalloonModel();

            var textTable = BehaviourSingleton<TableManager>.Instance.TextTable;
            balloonModel.BalloonType = BalloonType.CharChat;

            var charText = ev.CharacterModel.CharTextProto;
            if (charText.DieDialogue != null)
                balloonModel.BalloonText = charText.DieDialogue;

            _MakeBalloon(balloonModel, ev.CharacterModel);
        }

        private void _OnActorHealed(ActorHealedObjectEvent ev)
        {
            if (_CheckAvailableActor(ev.ActorModel.ObjectID) == false)
                return;

            // 회복 타입이 없는 이벤트는 스킵합니다.
            if (ev.RecoveryType == RecoveryType.None)
                return;

            var container = new BalloonModel();
            // Recovery is truncated by the int cast, so 12.7 gives "+12".
            container.BalloonText = string.Format("+{0}", (int) ev.Recovery);
            // Only these two cases set BalloonType; any other recovery type keeps the model's
            // default type.
            switch (ev.RecoveryType)
            {
                case RecoveryType.SkillRecovery:
                    container.BalloonType = BalloonType.Normal;
                    break;
                case RecoveryType.AOERecovery:
                    container.BalloonType = BalloonType.AOEHeal;
                    break;
            }

            container.UseColoredText = true;
            // Heal text is always tinted with the configured recover color.
            container.UseColorBBCode = AppConfig.Instance.BalloonRecoverTextColor;

            _ReserveBalloon(container, ev.ActorModel);
        }

        private void _OnActorDodged(ActorDodgedObjectEvent ev)
        {
            if (_CheckAvailableActor(ev.ActorModel.ObjectID) == false)
                return;

            BalloonModel balloonModel = new BalloonModel();
            balloonModel.BalloonText = string.Empty;
            balloonModel.BalloonType = BalloonType.Miss;
            // Dodges go through the queue like ordinary hits, so rapid misses appear one per
            // cooldown.
            _ReserveBalloon(balloonModel, ev.ActorModel);
        }

        private void _OnActorWounded(ActorWoundedObjectEvent ev)
        {
            if (_CheckAvailableActor(ev.ActorModel.ObjectID) == false)
                return;

            CharacterModel characterModel = ev.ActorModel as CharacterModel;
            
            BalloonModel balloonModel = new BalloonModel();
            // Damage is truncated, so 37.9 shows as "37"; the type from _GetDamageBalloonType may
            // be replaced by ConditionHit below.
            balloonModel.BalloonType = _GetDamageBalloonType(ev.DamageType, ev.IsCritical);
            balloonModel.BalloonText = string.Format("{0}", (int)ev.Damage);
            balloonModel.ElementalType = ev.ElementalType;

            // Element coloring applies regardless of which branch follows, including the condition
            // cases.
            if (ev.ElementalType != ElementalType.None)
            {
                balloonModel.UseColoredText = true;
                balloonModel.UseColorBBCode = AppConfig.Instance.GetElementColor(ev.ElementalType);
            }

            // Branch order sets priority: ignored damage wins over a reduction rate, which wins
            // over condition damage, so an ignored hit that also has a reduction rate shows the
            // immune text.
            if (ev.IsIgnoreDefaultDamage == true || ev.IsIgnoreSkillDamage == true)
            {
                // 조건 데미지와 관련된 내뱉기는 note에 정의된 문구대로 표시합니다.
                balloonModel.BalloonType = BalloonType.ConditionHit;
                balloonModel.BalloonSubText = characterModel.GetImmuneBalloonText();
            }
            else if (ev.ReduceDamageRate > 0)
            {
                // 조건 데미지와 관련된 내뱉기는 note에 정의된 문구대로 표시합니다.
                balloonModel.BalloonType = BalloonType.ConditionHit;
                // The rate is passed as a percentage, so 0.25 is formatted with 25.
                balloonModel.BalloonSubText = StringHelper.GetText("Balloon.ReduceDamageRate", ev.ReduceDamageRate*100f);
            }
            else if (ev.DamageType == DamageType.ConditionDamage)
            {
                // Sub text starts empty and is replaced only when the text table has an entry for
                // the condition ID.
                balloonModel.BalloonSubText = string.Empty;
                
                // conditionID로 balloonText를 가져옴
                if (string.IsNullOrEmpty(ev.ConditionID) == false)
                {
                    var textTable = BehaviourSingleton<TableManager>.Instance.TextTable;
                    string tempString = string.Empty;
                    if (textTable.TryGetConditionBalloonText(ev.ConditionID, out tempString) == true)
                        balloonModel.BalloonSubText = tempString;
                }
            }
            // A lethal hit, e.g. 45 damage against 30 health, is shown at once instead of waiting
            // behind queued balloons.
            if (characterModel.HealthPoint <= ev.Damage)
            {
                _MakeBalloon(balloonModel, ev.ActorModel);
            }
            else
            {
                _ReserveBalloon(balloonModel, ev.ActorModel);
            }
        }

        private BalloonType _GetDamageBalloonType(DamageType damageType, bool isCritical)
        {
            // Criticals raise skill, AOE and other hits to their critical variants; condition
            // damage ignores the critical flag.
            switch (damageType)
            {
                case DamageType.SkillDamage:
                {
                    if (isCritical == true)
                        return BalloonType.CriticalSkillHit;

                    return BalloonType.SkillHit;
                }
                case DamageType.ConditionDamage:
                {
                    return BalloonType.ConditionHit;
                }
                case DamageType.AOEDamage:
                {
                    if (isCritical == true)
                        return BalloonType.CriticalAOEHit;

                    return BalloonType.AOEHit;
                }
                default:
                {
                    if (isCritical == true)
                        return BalloonType.CriticalHit;

                    return BalloonType.Normal;
                }
            }
        }
        #endregion

        #region Helper functions
        /// <summary>
        /// Every actor handler gates on this, so an actor's events produce balloons only after both
        /// its transforms are bound.
        /// </summary>
        private bool _CheckAvailableActor(string objectID)
        {
            if (_objectIDAppearDict.ContainsKey(objectID) == false)
                return false;
            if (_objectIDAnchorDict.ContainsKey(objectID) == false)
                return false;

            return true;
        }

        /// <summary>
        /// Returns true only when both transforms are found; on false the out values must not be
        /// used.
        /// </summary>
        private bool _TryGetEventActorAnchor(string objectID, out Transform appearTransform, out Transform anchorTransform)
        {
            appearTransform = null;
            anchorTransform = null;

            if (_objectIDAppearDict.TryGetValue(objectID, out appearTransform) == false)
                return false;

            if (_objectIDAnchorDict.TryGetValue(objectID, out anchorTransform) == false)
                return false;

            return true;
        }

        private void _MakeBalloon(BalloonModel balloonModel, ActorModel actorModel)
        {
            // Immediate path: takes the target and row from the actor and starts adding without
            // waiting for the cooldown.
            balloonModel.TargetObjID = actorModel.ObjectID;
            balloonModel.TargetCoordY = actorModel.CurrentCoord.Y;

            StartCoroutine(_AsyncAddBalloon(balloonModel));
        }

        private void _ReserveBalloon(BalloonModel balloonModel, Vector3 position)
        {
            // An empty target makes _AsyncAddBalloon place the balloon at NoneAnchoredPosition;
            // the row used for depth comes from the hex coordinate of the position.
            balloonModel.TargetObjID = string.Empty;
            balloonModel.TargetCoordY = new HexCoord2(position).Y;
            _reservedBalloonQueue.Enqueue(balloonModel);
        }

        private void _ReserveBalloon(BalloonModel balloonModel, ActorModel actorModel)
        {   
            // Queued path: the balloon waits in _reservedBalloonQueue until
            // _ProcessBalloonAddQueue releases it.
            balloonModel.TargetObjID = actorModel.ObjectID;
            balloonModel.TargetCoordY = actorModel.CurrentCoord.Y;
            _reservedBalloonQueue.Enqueue(balloonModel);
        }

        private void _FreeTargetDialogue(BalloonModel model)
        {
            // Matches existing chat and shout balloons on the same target ID whatever the new
            // balloon's type, including inactive pooled ones; the reference check spares the
            // controller just bound to the new model.
            List<BalloonController> findList = _totalBalloonControllers.FindAll(m => (m.BalloonModel.BalloonType == BalloonType.CharChat || m.BalloonModel.BalloonType == BalloonType.CharShout) == true && m.BalloonModel.TargetObjID == model.TargetObjID);
            foreach (var ctrl in findList)
            {
                if (ctrl.BalloonModel == model)
                    continue;

                _TryFreeBalloon(ctrl);
            }
        }

        private int _GetActiveBalloonCount()
        {
            var totalCount = 0;
            foreach (var balloonPool in _balloonTypePoolDict.Values)
            {
                // Sums live objects across all pools; the total feeds the depth offset so later
                // balloons draw above earlier ones.
                totalCount += balloonPool.ActiveCount;
            }

            return totalCount;
        }

        /// <summary>
        /// Has no yield besides the early exits, so the whole body runs inside the StartCoroutine
        /// call.
        /// </summary>
        private IEnumerator _AsyncAddBalloon(BalloonModel balloonModel)
        {
            ObjectPool objPool;
            if (_balloonTypePoolDict.TryGetValue(balloonModel.BalloonType, out objPool) == false)
                yield break;

            // The name uses the controller count, e.g. "Miss.7" when seven controllers are known.
            string balloonObjName = string.Format("{0}.{1}", balloonModel.BalloonType, _totalBalloonControllers.Count);
            GameObject newBalloonObject;
            if (objPool.TryAllocObject(balloonObjName, out newBalloonObject) == false)
                yield break;

            var newBalloonController = newBalloonObject.GetComponent<BalloonController>();
            if (newBalloonController == null)
            {
                newBalloonController = newBalloonObject.AddComponent<BalloonController>();
            }

            // The model must be bound before _FreeTargetDialogue runs, since that call spares the
            // new controller by comparing its model to this one.
            newBalloonController.BindBalloonModel(balloonModel);
            newBalloonController.BindDocument("Balloon", balloonModel);
            newBalloonController.BindWidgets();

            // A reused pooled object brings back the same controller, so the list only grows for
            // newly created objects.
            if (_totalBalloonControllers.Contains(newBalloonController) == false)
                _totalBalloonControllers.Add(newBalloonController);

            // 동일인 말풍선이 2개이상 뜰 수 없음( 캐릭터 말, 캐릭터 비명 말풍선만 해당됨.)
            _FreeTargetDialogue(balloonModel);

            if (string.IsNullOrEmpty(balloonModel.TargetObjID) == false)
            {
                _SetAnchoredBalloon(balloonModel, newBalloonController);
            }
            else
            {
                // 따라다니지 않는 말풍선인 경우
                newBalloonController.transform.position = balloonModel.NoneAnchoredPosition;
                // World position is set first, then the local z is pinned to 100 while keeping the
                // mapped x and y.
                Vector3 newPos = newBalloonController.transform.localPosition;
                newPos.z = 100f;
                newBalloonController.transform.localPosition = newPos;
            }

            // Depth is set after placement and before the tween restarts, so the balloon starts
            // animating already sorted.
            int baseDepth = _GetBalloonBaseDepth(balloonModel);
            newBalloonController.AdjustWidgetsDepth(baseDepth);
            newBalloonController.ResetAndStartMRTweener();
        }

        private void _SetAnchoredBalloon(BalloonModel balloonModel, BalloonController newBalloonController)
        {
            string objectID = balloonModel.TargetObjID;

            // 팝업의 기본 위치를 컨트롤러 기본 위치로 설정해둠. 캐릭터 사망 등으로 위치정보를 못 가져온다면, 기본 위치에 그대로 표시됨
            Transform appearTransform, anchorTransform;
            // If the actor's transforms are missing, the balloon keeps whatever position the
            // pooled object already had.
            if (_TryGetEventActorAnchor(objectID, out appearTransform, out anchorTransform) == false)
                return;

            newBalloonController.transform.position = appearTransform.position;

            // 캐릭터의 head앵커가 존재한다면 팝업의 base위치로 사용하고, 없다면 기본 위치에 뜨도록 함
            newBalloonController.SetAnchorTransform(anchorTransform);
        }

        private int _GetBalloonBaseDepth(BalloonModel balloonModel)
        {
            // Rows with smaller Y get higher depth, chat-like types add 1000 and each active
            // balloon adds 10; e.g. Y 3, a CharChat balloon and 4 active balloons give 70000 +
            // 1000 + 40 = 71040.
            int baseDepth = (10 - balloonModel.TargetCoordY) * 10000;

            if (balloonModel.BalloonType == BalloonType.Emotion ||
                balloonModel.BalloonType == BalloonType.CharChat ||
                balloonModel.BalloonType == BalloonType.CharShout ||
                balloonModel.BalloonType == BalloonType.CharTrait)
            {
                baseDepth += 1000;
            }

            baseDepth += _GetActiveBalloonCount()*10;

            return baseDepth;
        }

        private void _ProcessBalloonAddQueue()
        {
            // With an empty queue the cooldown is frozen, so a leftover cooldown still delays the
            // next reserved balloon.
            if (_reservedBalloonQueue.Count <= 0)
                return;

            if (_balloonCoolTime > 0f)
            {
                _balloonCoolTime -= UnityEngine.Time.deltaTime;
                return;
            }

            // At most one balloon leaves the queue per cooldown; a null entry still uses up a slot
            // and resets the cooldown.
            var balloonModel = _reservedBalloonQueue.Dequeue();
            if (balloonModel != null)
            {
                StartCoroutine(_AsyncAddBalloon(balloonModel));
            }

            _balloonCoolTime = AppConfig.Instance.BalloonCoolTime;
        }
        #endregion
    }    
}
