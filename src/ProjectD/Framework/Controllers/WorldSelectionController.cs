/*
 * Keeps a selection marker on one actor. While an ActorModel is bound, the PrimitiveSelectionView
 * is shown and LateUpdate copies the actor's current position to this object on every frame. An
 * ActorRemovedObjectEvent for the bound actor hides the view and clears the binding, after which
 * positioning stops.
 */
using UnityEngine;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Views;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;

namespace Telreto.ProjectD.Framework.Controllers
{
    public class WorldSelectionController : WorldObjectController
    {
        //--------------------------------------------------------------------------
        private Transform _cachedTransform;

        private PrimitiveSelectionView _selectionView;

        private ActorModel _boundActorModel;

        // Lifecircle //--------------------------------------------------------------
        protected override void _OnAwake()
        {
            // Components are cached before events are registered, because the removal handler uses
            // the cached view.
            _CacheComponents();
            _RegisterEvents();
        }

        protected override void _OnDestroy()
        {
            _UnregisterEvents();
        }

        /// <summary>
        /// LateUpdate runs after every Update of the frame, so position changes made during Update
        /// are picked up in the same frame.
        /// </summary>
        public void LateUpdate()
        {
            _UpdateTransform();
        }

        // Private methods //--------------------------------------------------------
        // !-- Caches
        protected void _CacheComponents()
        {
            _cachedTransform = transform;

            _selectionView = GetComponent<PrimitiveSelectionView>();
        }

        // !-- Events
        private void _RegisterEvents()
        {
            ObjectEventManager.RegisterEvent<ActorRemovedObjectEvent>(_OnActorRemoved);
        }

        private void _UnregisterEvents()
        {
            ObjectEventManager.UnregisterEvent<ActorRemovedObjectEvent>(_OnActorRemoved);
        }

        private void _OnActorRemoved(ActorRemovedObjectEvent actorEvent)
        {
            _UnbindActorByObjectID(actorEvent.ActorModel.ObjectID);
        }

        // !-- Server model
        private void _BindActor(ActorModel actorModel)
        {
            _boundActorModel = actorModel;
            _selectionView.Show();
        }

        /// <summary>
        /// Removal events for other actors, or any arriving while nothing is bound, are ignored.
        /// </summary>
        private void _UnbindActorByObjectID(string objID)
        {
            if (_boundActorModel == null)
                return;

            if (_boundActorModel.ObjectID != objID)
                return;

            _selectionView.Hide();
            _boundActorModel = null;
        }

        //--------------------------------------------------------------------------
        private void _UpdateTransform()
        {
            if (_boundActorModel == null)
                return;

            // Assigned as a local position, so the model's position is treated as relative to this
            // object's parent.
            _cachedTransform.localPosition = _boundActorModel.CurrentPosition;
        }
    }
}
