/*
 * Models a projectile actor from launch to impact. A ProjectileProto must be bound first, because
 * binding sets the WAITING state and MovingSpeed reads from the proto; the caller then binds the
 * source, target, damage and range-matching objects. The projectile counts down a start delay, and
 * StartMoving then fixes a final point a set distance along the line to its target before the base
 * movement runs. Client object IDs come from a counter that every instance shares.
 */
using System;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.States;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable]
    public class ProjectileModel : ActorModel
    {
        private DamageModel _damageModel;

        private ActorModel _targetActorModel;

        private float _moveStartDelay;

        // 서버상의 오브젝트 id
        // ObjectID 는 클라이언트 id
        private string _sourceObjectID = String.Empty;

        private Vector3 _sourcePos = Vector3.zero;

        private Vector3 _deltaPos = Vector3.zero;

        // 실제 데미지 대상 범위, 마지막 위치
        private Vector3 _finalPos = Vector3.zero;

        private string _targetObjectID = String.Empty;
        
        private string _projectileID = "PROJECTILE0000";


        public ProjectileModel()
        {
        }

        /// <summary>
        /// Static, so the counter is shared by all projectiles and is not reset between them;
        /// MakeObjectID reads it and then increments it.
        /// </summary>
        static private int _newClientObjectID = 1;
        
        public void BindProjectileProto(ProjectileProto projectileProto)
        {
            ProjectileProto = projectileProto;

            StateID = ProjectileState.WAITING;
        }

        public ProjectileProto ProjectileProto { private set; get; }

        public void SetDamageModel(DamageModel damageModel)
        {
            _damageModel = damageModel;
        }

        public void BindRangeMatchable(IRangeMatchable rangeMatchable)
        {
            RangeMatchable = rangeMatchable;
        }

        public IRangeMatchable RangeMatchable
        {
            private set;
            get;
        }
        
        public void BindPositionRangeMatchable(IPositionRangeMatchable rangeMatchable)
        {
            PositionRangeMatchable = rangeMatchable;
        }
        
        public IPositionRangeMatchable PositionRangeMatchable
        {
            private set;
            get;
        }
        
        public float MovingSpeed
        {
            get { return ProjectileProto.MovingSpeed; }
        }

        public DamageModel DamageModel
        {
            get { return _damageModel; }
        }

        // 소스(발사체) 갯수만큼 존재
        public void BindSourceActorModel(ActorModel sourceActorModel)
        {
            // Stores the source's ID and position at bind time, so later movement of the source
            // does not change them; the projectile also joins the source's team.
            _sourceObjectID = sourceActorModel.ObjectID;
            _sourcePos = sourceActorModel.CurrentPosition;

            BindTeamModel(sourceActorModel.TeamModel);
        }

        public void SetSourceObjID(string objID)
        {
            _sourceObjectID = objID;
        }

        public string SourceObjectID
        {
            get { return _sourceObjectID; }
        }

        public Vector3 SourcePosition
        {
            get { return _sourcePos; }
        }

        public void SetSourcePosition(Vector3 srcPos)
        {
            _sourcePos = srcPos;
        }

        public void SetShootPosition(Vector3 shootPos)
        {
            SetCurrentPosition(shootPos);
        }

        public void SetStartPosition(Vector3 basePos, Vector3 worldDeltaPos)
        {
            // Z 축과 세타만큼 틀어진 방향
            var angle = Mathf.PI * (1.0f/3f);   // 60 degree

            // Spreads the 2D offset into 3D with a 60° tilt, where cos gives 0.5 and sin gives
            // about 0.866. For base (1,2,3) and offset (4,2), x = 5 and y = 2 + 2·0.5 = 3. The z
            // value is assigned from the offset alone, −2·0.866 ≈ −1.73, so the base z is not
            // kept.
            Vector3 castingPos = basePos;
            castingPos.x += worldDeltaPos.x;
            castingPos.y += worldDeltaPos.y * Mathf.Cos(angle);
            castingPos.z = -worldDeltaPos.y * Mathf.Sin( angle );            
            
            _sourcePos = castingPos;
            
            SetCurrentPosition(castingPos);
        }

        public void SetDeltaPosition(Vector3 deltaPos)
        {
            _deltaPos = deltaPos;
        }


        public override void StartMoving()
        {
            // Fixes the end point from the current target before movement starts; a target that
            // moves afterwards does not change it.
            UpdateFinalPosition();

            base.StartMoving();
        }

        public void UpdateFinalPosition()
        {
            var curPos = CurrentPosition;
            var targetPos = TargetPosition;

            var vector3 = targetPos - curPos;
            var targetDir = vector3.normalized;

            // The direction is normalized, so the end point lies MaxMovingDistance (20) away. From
            // (0,0,0) toward (3,0,4) the direction is (0.6,0,0.8), giving (12,0,16). If the target
            // equals the current position, Unity's normalized returns a zero vector and the end
            // point is the current position.
            _finalPos = curPos + targetDir * MaxMovingDistance;
        }


        public float HitRadius
        {
            get { return 0.5f; }
        }

        public float MaxMovingDistance
        {
            get { return 20f; }
        }

        public Vector3 DeltaPosition
        {
            get { return _deltaPos; }
        }

        public Vector3 FinalPosition
        {
            get { return _finalPos; }
        }

        public float GetDirectionDegree(float baseDegree, int sectorCount)
        {
            var directionVector3 = TargetPosition;
            directionVector3 -= CurrentPosition;

            var index = Vector3Helper.GetYSectorIndexForDirection(sectorCount, directionVector3.normalized);

            // 360*index/sectorCount uses integer division before the base offset is applied. With
            // 8 sectors, sector 3 and a base of 90, it gives 135, so the result is -(135-90) = -45
            // degrees.
            return -((360 * index / sectorCount) - baseDegree);
        }

        public void ClearTargetActorModel()
        {
            // Clearing the actor leaves the stored target position as it is, and IsPositionTarget
            // becomes true.
            _targetActorModel = null;
            _targetObjectID = string.Empty;
        }

        public void BindTargetActorModel(ActorModel targetActorModel)
        {
            _targetActorModel = targetActorModel;
            _targetObjectID = targetActorModel.ObjectID;
            _targetPos = targetActorModel.CurrentPosition;
        }

        public bool IsTargetObjectID(string objID)
        {
            if (_targetActorModel == null)
            {
                return false;
            }

            return _targetActorModel.IsObjectID(objID);
        }


        public bool IsAliveTargetActorModel
        {
            get
            {
                if (_targetActorModel == null)
                {
                    return false;
                }

                if (!_targetActorModel.IsAlive)
                {
                    return false;
                }

                // Also fails when the bound model now reports a different object ID from the one
                // saved when it was bound.
                if (!_targetActorModel.IsObjectID(TargetObjectID))
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsPositionTarget
        {
            get { return _targetActorModel == null; }
        }

        public ActorModel TargetActorModel
        {
            get { return _targetActorModel; }
        }

        public string TargetObjectID
        {
            get { return _targetObjectID; }
        }

        public void MakeObjectID(string projectileID)
        {
            // Each call uses up one number: with "P" as projectileID, the first call yields "P.1"
            // and the next call yields "P.2", even when that call is made on another projectile.
            int id = _newClientObjectID;
            _newClientObjectID++;
            _projectileID = projectileID;
            _objectID = $"{_projectileID}.{id}";
        }

        public string ProjectileID
        {
            get { return _projectileID; }
        }


        public void SetWaitTime(float delay)
        {
            _moveStartDelay = delay;
        }

        public void UpdateWaitTime(float delta)
        {
            // The delay counts down by each delta: from 0.25 with steps of 0.1 it goes to 0.15,
            // then 0.05, then -0.05, and at that point WaitDone turns true.
            _moveStartDelay -= delta;
        }

        public bool WaitDone
        {
            get { return _moveStartDelay <= 0.0f; }
        }
    }
}
