/*
 * Adds a team controller to a game object, using the class registered for the player ID or else
 * the default class. The factory registers itself as a prerequisite behaviour on awake and
 * unregisters on destroy.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Telreto.ProjectD.Framework.Controllers;

namespace Telreto.ProjectD.Framework.Factories
{
    public class TeamFactory : BehaviourSingleton<TeamFactory>
    {
        #region Fields
        private Type _defaultControllerType = typeof(TeamController);
        private Dictionary<string, Type> _playerIDControllerTypeDict = new Dictionary<string, Type>();
        #endregion Fields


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
        public void RegisterDefaultTeamController<T>()
        {
            // Unlike the per-player registration, this has no constraint on T; a type that is not
            // a TeamController makes the as cast in AddTeamController return null.
            _defaultControllerType = typeof(T);
        }

        public void RegisterPlayerTeamController<T>(string playerID)
            where T : TeamController
        {
            // Dictionary.Add throws ArgumentException if the player ID is already registered, so
            // each ID can be registered only once per factory.
            _playerIDControllerTypeDict.Add(playerID, typeof(T));
        }

        public TeamController AddTeamController(GameObject targetObject, string playerID)
        {
            Type controllerType;
            // A null playerID makes TryGetValue throw. Any ID that was never registered gets the
            // default class.
            if (!_playerIDControllerTypeDict.TryGetValue(playerID, out controllerType))
            {
                controllerType = _defaultControllerType;
            }

            return targetObject.AddComponent(controllerType) as TeamController;
        }
        #endregion Methods
    }
}
