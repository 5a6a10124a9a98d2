/*
 * Places a team's slot transforms along x and reorders them. Slot i sits at grid column
 * RUNNER_START_GRID_X minus i, converted through GridHelper, so four slots land on columns -2, -3,
 * -4 and -5. RefreshSlots snaps them there at once, while SwitchTeamSlot rotates the front of the
 * list and moves each slot to its new column through a BaseMover. The list order is the shared
 * state that GetTeamSlotParent and GetSlotIndex read, so their results change after a switch.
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
	public class RunnerTeamSlotBinder : BaseBehaviour 
    {
        const int RUNNER_START_GRID_X = -2;
        [SerializeField]
        private List<Transform> _slotTrasforms;

        void Start () 
        {
            RefreshSlots();
        }
		

        public void RefreshSlots()
        {
            if (_slotTrasforms == null)
                return;

            int GridCoordX = RUNNER_START_GRID_X;

            foreach (var trasform in _slotTrasforms)
            {              
                float posX = GridHelper.ConvertCoordXToPositionX(GridCoordX);
                trasform.localPosition = new Vector3(posX, 0f, 0f);
                GridCoordX--;
            }
        }

        public Transform GetTeamSlotParent(int slotNum)
        {
            if (_slotTrasforms == null)
                return null;

            if (_slotTrasforms.Count <= slotNum)
                return null;

            return _slotTrasforms[slotNum];
        }

        public int GetSlotIndex(Transform slotTrasform)
        {
            return _slotTrasforms.IndexOf(slotTrasform);
        }

        /// <summary>
        /// Rotates the first switchCount slots left by one, so slot 0 goes to position switchCount
        /// - 1. With slots A, B, C, D and switchCount 3, the loop picks indices 1, 2 and 0 to give
        /// B, C, A. The fill below then appends D, giving B, C, A, D.
        /// </summary>
        public void SwitchTeamSlot( int switchCount )
        {
            if( switchCount == 1 ) // 1칸은 변화가 없어서 그냥 리턴
                return;

            if( _slotTrasforms.Count == 1 ) // 교체할애가 하나라면 마찬가지로 리턴
                return;

            List<Transform> willChangedTransform = new List<Transform>();

            int movedFromToZeroSlotNum = 0;
            for( int num = 0; num != switchCount; ++num )
            {
                movedFromToZeroSlotNum++;
                movedFromToZeroSlotNum %= switchCount;

                willChangedTransform.Add( _slotTrasforms[ movedFromToZeroSlotNum ] );
            }
             // 나머지는 그냥 원래 순서대로

            while( willChangedTransform.Count != _slotTrasforms.Count )
                willChangedTransform.Add( _slotTrasforms[willChangedTransform.Count] );
            
            _slotTrasforms.Clear();
            _slotTrasforms.AddRange( willChangedTransform );

            int orderNum = RUNNER_START_GRID_X; // 원위치 부터

            foreach( var transform in _slotTrasforms )
            {
                Vector3 localPos = transform.localPosition;

                float posX = GridHelper.ConvertCoordXToPositionX( orderNum ); // 원위치 부터, -1씩 하면서 위치를 맞춤

                // Picks the move style: a slot whose current x is greater than its new target
                // takes the slow linear move, and any other slot takes the fast ease-out one.
                var isCanMoveAt_000 = localPos.x > posX;

                localPos.x= posX;

                BaseMover childMover = transform.gameObject.GetComponent<BaseMover>();
                if( childMover == null )
                {
                    childMover = transform.gameObject.AddComponent<BaseMover>();
                }
                else
                {
                    // An existing mover is stopped first, so the new target replaces any move
                    // still running from an earlier switch.
                    childMover.StopMoving();
                }

                if( isCanMoveAt_000 == true )
                {
                    // 000에서 왔다면 천천히 이동한다.
                    childMover.TryStartMoving( localPos, 6, EasingType.Linear);

                }
                else
                {
                    // 그렇지않다면 빠르게 이동 한다.
                    childMover.TryStartMoving( localPos, 15, EasingType.ExpoEaseOut);
                }

                orderNum--;
            }
        }
    }
}
