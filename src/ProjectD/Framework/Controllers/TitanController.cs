/*
 * Controls a titan actor. Each Bind method stores its argument in a typed property and also passes
 * it to the matching ActorController base binding, so both the typed view and the base view refer
 * to one object. When the world stage is bound, the stage's TitanManager becomes the base actor
 * manager. Two coroutines play a timed animation sequence: they move the transform to the model's
 * x, play each animation type listed in the model in turn from AniDataTable, and then switch the
 * model to RESTING or HIDE if it is still in the sequence's state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Pools;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.States;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;

namespace Telreto.ProjectD.Framework.Controllers
{
    public class TitanController : ActorController
    {
        public TitanController() : base()
        {
            // Do Nothing
        }

        /// <summary>
        /// Only the bound proto goes into the debug text, and string.Format renders a null proto as
        /// an empty value.
        /// </summary>
        protected override string _OnRepresent()
        {
            string objInfo = string.Join("\n", new[]
            {
                string.Format("* proto:{0}", TitanProto)
            });
            return objInfo;
        }

        #region pool
        public void BindTitanPool(TitanPool titanPool)
        {
            TitanPool = titanPool;
            BindObjectPool(titanPool);
        }
        public TitanPool TitanPool { get; private set; }
        #endregion

        #region proto
        public void BindTitanProto(TitanProto titanProto)
        {
            TitanProto = titanProto;
        }
        public TitanProto TitanProto { get; private set; }
        #endregion
        #region model
        /// <summary>
        /// The typed reference is stored before the base binding runs, so TitanModel and the base
        /// actor model are the same instance from then on.
        /// </summary>
        public void BindTitanModel(TitanModel titanModel)
        {
            TitanModel = titanModel;
            BindActorModel(titanModel);
        }
        public TitanModel TitanModel { get; private set; }
        #endregion
        #region view
        public void BindTitanView(TitanView titanView)
        {
            TitanView = titanView;
            BindActorView(titanView);
        }
        public TitanView TitanView { get; private set; }
        #endregion

        #region binding
        /// <summary>
        /// Titans register with the stage's TitanManager rather than a character manager, so the
        /// base actor manager always points at the titan collection.
        /// </summary>
        protected override void _OnBindWorldStageControllable(IWorldStageControllable worldStageControllable)
        {
            BindActorManager(worldStageControllable.TitanManager);
        }
        #endregion

        /// <summary>
        /// Plays the model's animation list in order while the model stays in DIRECTION. For
        /// example, types [a, b] with table durations 1.0 and 0.5 play a, wait 1s, play b, wait
        /// 0.5s, and then change the state to RESTING.
        /// </summary>
        protected virtual IEnumerator _OnStateDirection()
        {
            // model -> view 좌표 싱크
            _WarpModelWorldPos();

            List<string> aniTypeNames = TitanModel.AniTypeNames;
            AniDataTable aniDataTable = TableManager.Instance.AniDataTable;
            foreach (string eachType in aniTypeNames)
            {
                // This is checked again before each clip because the state can change during the
                // previous wait; leaving DIRECTION ends the sequence and also skips the RESTING
                // change below.
                if (!TitanModel.IsStateID(TitanState.DIRECTION))
                {
                    break;
                }

                // A type with no row in the table is skipped without any wait, so the next clip
                // starts in the same frame.
                if (!aniDataTable.TryFindAniData(eachType, out AniData outData))
                {
                    continue;
                }

                TitanView.SetSkelAni(outData.AniName, outData.IsLoop);
                yield return new WaitForSeconds(outData.Duration);
            }

            // The guard keeps a state set elsewhere during playback from being overwritten with
            // RESTING.
            if (TitanModel.IsStateID(TitanState.DIRECTION))
            {
                TitanModel.ChangeState(ActorState.RESTING);
            }
            yield return null;
        }

        /// <summary>
        /// Runs the same sequence as _OnStateDirection, but it is gated on HIDEDIRECTION and
        /// finishes by moving the model to HIDE.
        /// </summary>
        protected virtual IEnumerator _OnStateHideDirection()
        {
            // model -> view 좌표 싱크
            _WarpModelWorldPos();

            List<string> aniTypeNames = TitanModel.AniTypeNames;
            AniDataTable aniDataTable = TableManager.Instance.AniDataTable;
            foreach (string eachType in aniTypeNames)
            {
                if (!TitanModel.IsStateID(TitanState.HIDEDIRECTION))
                {
                    break;
                }

                if (!aniDataTable.TryFindAniData(eachType, out AniData outData))
                {
                    continue;
                }

                TitanView.SetSkelAni(outData.AniName, outData.IsLoop);
                yield return new WaitForSeconds(outData.Duration);
            }

            if (TitanModel.IsStateID(TitanState.HIDEDIRECTION))
            {
                TitanModel.ChangeState(ActorState.HIDE);
            }
            yield return null;
        }



        /// <summary>
        /// Only x is copied from the model; y and z keep the transform's current values, so the
        /// titan snaps horizontally to its model position.
        /// </summary>
        private void _WarpModelWorldPos()
        {
            var pos = CachedTransform.position;
            pos.x = TitanModel.WorldPositionX;
            CachedTransform.position = pos;
        }
    }
}
