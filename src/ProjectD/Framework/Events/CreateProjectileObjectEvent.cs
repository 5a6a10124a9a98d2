/*
 * Builds a ProjectileModel from a projectile prototype and a source character, or wraps a ready
 * one, and carries it as an object event. The first constructor aims at a target character and the
 * second at a world point. Both shift the source's current position along its facing by ShootPos.x
 * and fall back to the target's position when that point would pass it.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using UnityEngine;

    using Telreto.ProjectD.Framework.Interfaces;
    using Telreto.ProjectD.Framework.Models;
    using Telreto.ProjectD.Framework.Protos;

    public class CreateProjectileObjectEvent : ObjectEvent
    {
        public CreateProjectileObjectEvent(ProjectileProto projectileProto, IRangeMatchable rangeMatch, CharacterModel sourceCharModel, CharacterModel targetCharModel, DamageModel damageModel)
        {
            // projectileProto, sourceCharModel and targetCharModel are all read directly below, so
            // none of them may be null.
            ProjectileModel newProjectileModel = new ProjectileModel();

            newProjectileModel.MakeObjectID(projectileProto.ProjectileID);
            newProjectileModel.BindProjectileProto(projectileProto);
            newProjectileModel.BindRangeMatchable(rangeMatch);
            newProjectileModel.BindSourceActorModel(sourceCharModel);
            newProjectileModel.BindTargetActorModel(targetCharModel);

            Vector3 shootingPosition = sourceCharModel.CurrentPosition;
            shootingPosition.x += sourceCharModel.ShootPos.x * sourceCharModel.FrontDirection.x;

            // A positive product means the shifted point lies beyond the target in the facing
            // direction. For example, a source at x 0 facing +1 with ShootPos.x 2 gives x 2, and a
            // target at x 1 gives (2 - 1) * 1 = 1, so the shot starts at the target. The whole
            // vector is replaced, y and z included.
            if ((shootingPosition.x - targetCharModel.CurrentPosition.x) * sourceCharModel.FrontDirection.x > 0f)
            {
                shootingPosition = targetCharModel.CurrentPosition;
            }

            Vector3 shootingDeltaPosition = Vector3.zero;
            shootingDeltaPosition.z += sourceCharModel.ShootPos.z;

            // The z offset is handed over separately through SetDeltaPosition rather than folded
            // into the shooting position.
            newProjectileModel.SetShootPosition(shootingPosition);
            newProjectileModel.SetDeltaPosition(shootingDeltaPosition);
            newProjectileModel.SetDamageModel(damageModel);

            ProjectileModel = newProjectileModel;
        }

        public CreateProjectileObjectEvent(ProjectileProto projectileProto, IPositionRangeMatchable rangeMatch, CharacterModel sourceCharModel, Vector3 targetPos, DamageModel damageModel = null)
        {
            ProjectileModel newProjectileModel = new ProjectileModel();

            newProjectileModel.MakeObjectID(projectileProto.ProjectileID);
            newProjectileModel.BindProjectileProto(projectileProto);
            newProjectileModel.BindPositionRangeMatchable(rangeMatch);
            newProjectileModel.BindSourceActorModel(sourceCharModel);
            newProjectileModel.SetTargetPosition(targetPos);

            Vector3 shootingPosition = sourceCharModel.CurrentPosition;
            shootingPosition.x += sourceCharModel.ShootPos.x * sourceCharModel.FrontDirection.x;

            if ((shootingPosition.x - targetPos.x) * sourceCharModel.FrontDirection.x > 0f)
            {
                shootingPosition = targetPos;
            }

            Vector3 shootingDeltaPosition = Vector3.zero;
            shootingDeltaPosition.z += sourceCharModel.ShootPos.z;

            // Here the z offset is subtracted from the shooting position itself, and no delta
            // position is set, unlike in the character-target constructor.
            newProjectileModel.SetShootPosition(shootingPosition - shootingDeltaPosition);
            newProjectileModel.SetDamageModel(damageModel);

            ProjectileModel = newProjectileModel;
        }

        /// <summary>
        /// Wraps an already built model unchanged; nothing is bound or positioned.
        /// </summary>
        public CreateProjectileObjectEvent(ProjectileModel projectileModel)
        {
            ProjectileModel = projectileModel;
        }

        public ProjectileModel ProjectileModel { get; private set; }
    }
}
