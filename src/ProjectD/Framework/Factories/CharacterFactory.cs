/*
 * Adds the character component set to a game object: the registered controller class plus fixed
 * face, condition, damage, guide line, action and auto action controllers. The factory registers
 * itself as a prerequisite behaviour on awake and unregisters on destroy.
 */
using System;
using UnityEngine;

using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Framework.Factories
{
    public class CharacterFactory : BehaviourSingleton<CharacterFactory>
    {
        private Type _charControllerType = typeof(CharacterController);

        #region Initialize/Release
        protected override void _OnAwake()
        {
            _RegisterPrerequisiteBehaviour();
        }

        protected override void _OnDestroy()
        {
            _UnregisterPrerequisiteBehaviour();
        }
        #endregion Initialize/Release

        #region Methods
        /// <summary>
        /// Replaces the class used by later AddCharacterController calls. T has no constraint; if
        /// it is not a CharacterController, the as cast below returns null while the other
        /// components are still added.
        /// </summary>
        public void RegisterCharacterController<T>()
        {
            _charControllerType = typeof(T);
        }


        public CharacterController AddCharacterController(GameObject targetObject, CharacterProto charProto)
        {
            var controller = targetObject.AddComponent(_charControllerType) as CharacterController;
            targetObject.AddComponent<InGameCharFaceController>();
            targetObject.AddComponent<InGameCharConditionController>();
            targetObject.AddComponent<InGameCharDamageController>();
            targetObject.AddComponent<InGameGuideLineController>();
            
            targetObject.AddComponent<CharacterActionController>();
            targetObject.AddComponent<CharacterAutoActionController>();

            return controller;
        }
        #endregion Methods
    }
}
