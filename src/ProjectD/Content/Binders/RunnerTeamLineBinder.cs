/*
 * Lays out a list of line transforms vertically and hands them out by index. On Start, and
 * whenever RefreshLines is called, line i moves to the local y that GridHelper gives for grid row
 * i, with x and z set to zero.
 */
using UnityEngine;
using System.Collections.Generic;

using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Helpers;
using Telreto.ProjectD.Framework;

using Spine.Unity;

namespace Telreto.ProjectD.Content.Binders
{
	public class RunnerTeamLineBinder : BaseBehaviour 
    {
        [SerializeField]
        private List<Transform> _lineTrasforms;

        void Start () 
        {
            
            RefreshLines();

		}

        public void RefreshLines()
        {

            if (_lineTrasforms == null)
                return;

            int lineOrder = 0;

            foreach(var trasform in _lineTrasforms)
            {
                float posY = GridHelper.ConvertCoordYToPositionY(lineOrder);
                trasform.localPosition = new Vector3(0f, posY, 0f);
                lineOrder++;
            }

        }

        /// <summary>
        /// Returns null when the list is unset or lineNum is at or past its end.
        /// </summary>
        public Transform GetTeamLineParent(int lineNum)
        {
            if (_lineTrasforms == null)
                return null;

            if (_lineTrasforms.Count <= lineNum)
                return null;

            return _lineTrasforms[lineNum];
        }
    }
}
