/*
 * Contracts for in-game skill events, hit matching and window restore. IWorldStageControllable is
 * the hub: it exposes the stage's managers and controllers as read-only properties plus one
 * world-to-UI conversion. Both match interfaces take it as their first argument and report an
 * InteractionResultType, so an implementation reaches stage services through that argument.
 */
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Types;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Interfaces
{
    public interface IActionSkillEvent
    {
        string ObjectID { get; }
        string ActionSkillID { get; }
    }

    public interface IPositionRangeMatchable
    {
        /// <summary>
        /// Takes an initial and final position instead of caster, damage and target models, so
        /// matching is judged over a span of positions.
        /// </summary>
        InteractionResultType PositionRangeMatch(IWorldStageControllable worldStageControllable, Vector3 initialPosition, Vector3 finalPosition, string projectileObjectID);
    }

    public interface IRangeMatchable
    {
        InteractionResultType RangeMatch(IWorldStageControllable worldStageControllable, string casterObjectID, string projectileObjectID, DamageModel damageModel, CharacterModel targetCharModel);
    }

    public interface IRestorableWindow
    {
        /// <summary>
        /// MakeWindowMeta and BindWindowMeta deal in the same WindowMetaModel type, so a meta made
        /// by one window can be passed back to BindWindowMeta. BindApiResult takes object, so each
        /// implementation must cast to the result type it expects.
        /// </summary>
        WindowMetaModel MakeWindowMeta();
        void BindWindowMeta(WindowMetaModel meta);
        void BindApiResult(object result);
    }

    public interface IWorldStageControllable
    {
        bool IsStageMaking { get; }
        Vector3 LastStageHitPosition { get; }
        WorldCameraController WorldCameraController { get; }
        WorldGroundController WorldGroundController { get; }
        CharacterManager CharacterManager { get; }
        ProjectileManager ProjectileManager { get; }
        EffectManager EffectManager { get; }
        AoeManager AreaOfEffectManager { get; }
        TeamManager TeamManager { get; }
        DropManager DropManager { get; }
        TitanManager TitanManager { get; }
        HexMapManager MapManager { get; }
        CharacterTargetingManager CharacterTargetingManager { get; }
        InGameDataModel InGameDataModel { get; }
        WaveController WaveController { get; }

        /// <summary>
        /// This is the Try pattern: the bool reports success, and the out value must be assigned on
        /// every path, even when false is returned.
        /// </summary>
        bool TryGetWorldToUIPosition(Vector3 worldPos, out Vector3 uiPos);
    }
}
