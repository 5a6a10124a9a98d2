/*
 * Keeps a sparse map from hex coordinates to HexWeight entries that records which object occupies
 * or reserves each hex and how many occupied hexes border it, and uses that map to choose where
 * characters should stand. SetOccupied, SetForcedOccupied and SetReserve each first release
 * everything the calling object held. Through these setters an object holds at most one hex.
 * Occupying adds 1 to the six neighbours' weight and releasing subtracts it again. The sector
 * searches flood outward from a centre hex on one horizontal side, inside a distance band and an
 * angle, and the approach methods pick a free, lowest-weight hex from their results.
 * SelectApproachingCondition combines these searches with character and team data read from the
 * world stage.
 */
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Telreto.ProjectD.Framework.Managers
{
    public class HexMapManager : WorldObjectManager
    {

	    #region Vriables
	    /// <summary>
	    /// Ring distance up to which _TryGetPromisingCoord treats a candidate as a melee spot and
	    /// checks the hex beside it; SelectApproachingCondition also uses it as the minimum range
	    /// of a ranged approach. The angle limit below is the sector angle for every approach
	    /// search and also decides whether the current hex is tried first.
	    /// </summary>
	    private int _meleeRange = 2;

	    // 자신을 기준으로 해당 각도 만큼 좌/우 범위를 확인한다.
	    private float _approachingAngleLimit = 30;

	    /// <summary>
	    /// Entries are created on demand by occupy, reserve and neighbour-weight updates and
	    /// removed only by Reset, so a missing key means weight 0, not occupied and not reserved.
	    /// </summary>
	    private Dictionary<HexCoord2, HexWeight> _hexWeightDict = new Dictionary<HexCoord2, HexWeight>();

        #endregion


        #region Public API
        //====================================================================================================
        // Public API
        //====================================================================================================
        public HexMapManager() : base()
        {
            // do nothing
        }
        
        public void SetApproachingAngleLimit(float angle)
	    {
		    _approachingAngleLimit = angle;
	    }
	    
	    public void Reset()
	    {
		    // Recreates the map if it was nulled, then clears it, dropping every occupation,
		    // reservation and adjacency weight at once.
		    if (_hexWeightDict == null)
		    {
			    _hexWeightDict = new Dictionary<HexCoord2, HexWeight>();
		    }
		    
		    _hexWeightDict.Clear();
	    }
        
	    /// <summary>
	    /// Only an occupant other than charObjID blocks this, and then nothing changes; another
	    /// object's reservation does not block it and is overwritten. Example: A occupies (3,4);
	    /// SetOccupied(A, (4,4)) releases (3,4), subtracting 1 from its neighbours, then occupies
	    /// (4,4) and adds 1 to the neighbours of (4,4).
	    /// </summary>
	    public void SetOccupied(string charObjID, HexCoord2 coord2)
	    {
		    if (_hexWeightDict.ContainsKey(coord2))
		    {
			    HexWeight hexWeight = _hexWeightDict[coord2];
                if (hexWeight.Occupied && hexWeight.ObjectID.Equals(charObjID) == false)
                {
				    return;
			    }
		    }
		    
		    // 자신이 점령/예약한 모든 지역을 해제한다.
		    ReleaseOccupied(charObjID);
		    
		    // 해당 좌표를 점령한다.
		    _SetOccupied(coord2, true, charObjID);
		    
		    // 동적 가중치를 반영한다.
		    _AddAdjacencyWeight(coord2, 1);
	    }
	    
	    /// <summary>
	    /// Unlike SetOccupied this evicts a different holder first. IsOccupied and IsReserved
	    /// exclude charObjID, so the branch runs only for another object. ReleaseOccupied then
	    /// drops every hex that object held, not just this one.
	    /// </summary>
	    public void SetForcedOccupied(string charObjID, HexCoord2 coord)
	    {
		    if (IsOccupied(coord, charObjID) || IsReserved(coord, charObjID))
		    {
			    string occupyObjID = _hexWeightDict[coord].ObjectID;
			    ReleaseOccupied(occupyObjID);
		    }
		    
		    // 그리고 다시 SetOccupied 해준다.
		    SetOccupied(charObjID, coord);
	    }

	    /// <summary>
	    /// Uses the same guard as SetOccupied, and another object's reservation is replaced.
	    /// Reserving clears the caller's earlier hexes but adds no neighbour weight, so searches
	    /// still read a reserved hex's plain weight.
	    /// </summary>
	    public void SetReserve(string charObjID, HexCoord2 coord2)
	    {
		    if (_hexWeightDict.ContainsKey(coord2))
		    {
			    HexWeight hexWeight = _hexWeightDict[coord2];
			    if (hexWeight.Occupied && hexWeight.ObjectID.Equals(charObjID) == false)
			    {
				    return;
			    }
		    }
		    
		    // 자신이 점령/예약한 모든 지역을 해제한다.
		    ReleaseOccupied(charObjID);
		    
		    if (!_hexWeightDict.ContainsKey(coord2))
		    {
			    _hexWeightDict.Add(coord2, new HexWeight());
		    }
		    
		    _hexWeightDict[coord2].SetReserve(true, charObjID);
	    }
	    
	    /// <summary>
	    /// Frees every entry whose ObjectID equals charObjID, whether occupied or reserved. Only
	    /// occupied entries subtract the neighbour weight that SetOccupied added, which keeps the
	    /// +1/-1 pairs balanced. Passing false through _SetOccupied also clears the reserved flag
	    /// and empties the ID.
	    /// </summary>
	    public void ReleaseOccupied(string charObjID)
	    {
		    foreach (var kv in _hexWeightDict)
		    {
			    // 이 지역에 점령한 오브젝트가 해제하려는 오브젝트라면,
			    if (kv.Value.ObjectID.Equals(charObjID))
			    {
				    HexCoord2 releaseCorrd = kv.Key;
					
				    if (kv.Value.Occupied)
				    {
					    // 점유하고 있던 자리를 취소한다.
					    _AddAdjacencyWeight(releaseCorrd, -1);
				    }
                    
                    _SetOccupied(releaseCorrd, false, charObjID);
                }
            }
	    }
	    
	    /// <summary>
	    /// Missing entries count as free. A non-empty exceptObjID makes a hex held by that object
	    /// read as free, so callers can ignore their own spot; the empty default applies no
	    /// exclusion.
	    /// </summary>
	    public bool IsOccupied(HexCoord2 hexCoord, string exceptObjID = "")
	    {
		    if (_hexWeightDict.ContainsKey(hexCoord) == false)
		    {
			    return false;
		    }
		    
		    HexWeight coordWeight = _hexWeightDict[hexCoord];
		    if (!string.IsNullOrEmpty(exceptObjID) && coordWeight.ObjectID.Equals(exceptObjID))
		    {
			    return false;
		    }
		    
		    return coordWeight.Occupied;
	    }
	    
	    /// <summary>
	    /// Same exclusion rule as IsOccupied. HexWeight.Reserved is false whenever the hex is
	    /// occupied, so a hex never reads as both.
	    /// </summary>
	    public bool IsReserved(HexCoord2 hexCoord, string exceptObjID = "")
	    {
		    if (_hexWeightDict.ContainsKey(hexCoord) == false)
		    {
			    return false;
		    }
		    
		    HexWeight coordWeight = _hexWeightDict[hexCoord];
		    if (!string.IsNullOrEmpty(exceptObjID) && coordWeight.ObjectID.Equals(exceptObjID))
		    {
			    return false;
		    }
		    
		    return coordWeight.Reserved;
	    }
	    #endregion
	    
		#region Private API
		//====================================================================================================
		// Private API
		//====================================================================================================
		
		/// <summary>
		/// 가중치 맵을 순회하여 center 좌표 와
		/// 1다면 거리에 있는 인접한 좌표에 weightDelta 만큼 적용한다.
		/// </summary>
		/// <param name="centerCoord"></param>
		/// <param name="weightDelta"></param>
		private void _AddAdjacencyWeight(HexCoord2 centerCoord, int weightDelta)
		{
			// Walks direction indices 0 to 5 through HexHelper and applies the delta only to the
			// neighbours it returns; indices or neighbours that HexHelper rejects are skipped, and
			// the centre entry itself is left unchanged. A missing neighbour entry is created so
			// that a later -1 reaches the same entry.
			for (int i = 0; i < 6; i++)
			{
				DirectionType directionType;
                if (HexHelper.TryGetDirectionTypeForIndex(i, out directionType) == false)
                {
					continue;
				}
				
				HexCoord2 adjacencyCoord;
				if (HexHelper.TryGetAdjacencyCoordForDirectionType(centerCoord, directionType, out adjacencyCoord))
				{
					if (!_hexWeightDict.ContainsKey(adjacencyCoord))
					{
						_hexWeightDict.Add(adjacencyCoord, new HexWeight());
					}

					_hexWeightDict[adjacencyCoord].AddWeight(weightDelta);
				}
			}
		}

		/// <summary>
		/// Creates the entry if needed. HexWeight.SetOccupied also clears the reserved flag, and
		/// with occupy false it empties the ID.
		/// </summary>
		private void _SetOccupied(HexCoord2 coord, bool occupy, string objectID)
		{
			if (!_hexWeightDict.ContainsKey(coord))
			{
				_hexWeightDict.Add(coord, new HexWeight());
			}
			
			_hexWeightDict[coord].SetOccupied(occupy, objectID);
		}
		
		/// <summary>
		/// 주어진 좌표가 맵에 등록한 경우에 대한 가중치를 반환한다. 
		/// </summary>
		/// <param name="hexCoord"></param>
		/// <returns></returns>
		private int _GetWeight(HexCoord2 hexCoord)
		{
			// An occupied hex returns int.MaxValue here through HexWeight.Weight, so it can never
			// beat the int.MaxValue starting minimum of the approach search.
			int weight = 0; // 최초 좌표인 경우 0 (가장 낮은 가중치) 값을 반환한다.
			if (_hexWeightDict.ContainsKey(hexCoord))
			{
				HexWeight hexWeight = _hexWeightDict[hexCoord];
				weight = hexWeight.Weight;
			}

			return weight;
		}
		#endregion
		#region Public API (fine)
		//====================================================================================================
		// Public API (스테이지 월드에서 Hex 맵을 참조합니다.)
		//====================================================================================================
		/// <summary>
		/// 주어진 좌표로 이동 가능한지 점유/그리드경계를 고려하여 반환한다.
		/// </summary>
		/// <param name="coord"></param>
		/// <returns></returns>
		public bool IsMovableCoord(HexCoord2 coord)
		{
			// The empty exceptObjID means any occupant, including the caller, makes the hex
			// non-movable.
			if (IsOccupied(coord, string.Empty))
			{
				return false;
			}

			return IsInbound(coord);
		}
		
		/// <summary>
		/// 주어진 좌표로 이동 가능한지 점유 검사하지 않고 그리드경계를 고려하여 반환한다.
		/// </summary>
		/// <param name="coord"></param>
		/// <returns></returns>
		public bool IsInbound(HexCoord2 coord)
		{
			// All four bounds are inclusive: a coordinate equal to a HexConfig minimum or maximum
			// is in bounds.
			if (coord.X < HexConfig.HEX_MIN_COORD_X)
			{
				return false;
			}

			if (coord.Y < HexConfig.HEX_MIN_COORD_Y)
			{
				return false;
			}

			if (coord.X > HexConfig.HEX_MAX_COORD_X)
			{
				return false;
			}

			if (coord.Y > HexConfig.HEX_MAX_COORD_Y)
			{
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// 주어진 좌표가 어프로칭 가능한 좌표인지 확인합니다.
		/// </summary>
		/// <param name="approacherID"></param>
		/// <param name="currentCoord"></param>
		/// <param name="targetCoord"></param>
		/// <param name="minGridRange"></param>
		/// <param name="maxGridRange"></param>
		/// <returns></returns>
		public bool IsApproachableCoord(string approacherID, HexCoord2 currentCoord, HexCoord2 targetCoord, int minGridRange, int maxGridRange)
		{
			// The found coordinate is discarded; only whether either side of the target has a
			// usable spot in range matters. The right search runs only if the left one fails.
			HexCoord2 outCoord;
			// 어느 한쪽이라도 좌표를 발견한 경우 어프로칭 좌표로 정합니다.
			if (TryGetLeftApproachingCoord(approacherID, currentCoord, targetCoord, minGridRange, maxGridRange, out outCoord) || 
			    TryGetRightApproachingCoord(approacherID, currentCoord, targetCoord, minGridRange, maxGridRange, out outCoord))
			{
				return true;
			}

			// 양쪽다 우호적인 좌표를 발견하지 못한 경우 현재 도달한 좌표로 어프로칭 합니다.
			return false;
		}

		/// <summary>
		/// Searches the sector whose hexes have X no greater than the target's, visiting the
		/// farthest ring first.
		/// </summary>
		public bool TryGetLeftApproachingCoord(string approachingObjectID, HexCoord2 currentCoord, HexCoord2 targetCoord, 
			int minGridRange, int maxGridRange, out HexCoord2 outCoord)
		{
			return _TryGetPromisingCoord(approachingObjectID, currentCoord, targetCoord, false, minGridRange, maxGridRange, true, out outCoord);
		}

		/// <summary>
		/// Mirror of the left search, over hexes whose X is no less than the target's.
		/// </summary>
		public bool TryGetRightApproachingCoord(string approachingObjectID, HexCoord2 currentCoord, HexCoord2 targetCoord,
			int minGridRange, int maxGridRange, out HexCoord2 outCoord)
		{
			return _TryGetPromisingCoord(approachingObjectID, currentCoord, targetCoord, true, minGridRange, maxGridRange, true, out outCoord);
		}
		
		/// <summary>
		/// 근접공격이 가능한 어프로칭 유호좌표를 찾아냅니다.
		/// </summary>
		/// <param name="approachingObjectID"></param>
		/// <param name="currentCoord"></param>
		/// <param name="targetCoord"></param>
		/// <param name="outCoord"></param>
		/// <returns></returns>
		private bool _TryGetPromisingCoord(string approachingObjectID, HexCoord2 currentCoord, HexCoord2 targetCoord, bool checkRight, int minGridRange, int maxGridRange, bool preferFar, out HexCoord2 outCoord)
		{
			// Groups sector hexes around the target by ring distance and visits the rings from
			// farthest to nearest when preferFar is set. Within a ring it tries hexes nearest to
			// currentCoord first. The first ring that yields any usable hex ends the search, and
			// inside that ring the lowest weight wins. Example: range 2 to 4 gives ring order 4,
			// 3, 2, so a usable hex in ring 4 is returned even if ring 2 holds a lower weight.
			Dictionary<int, List<HexCoord2>> outSectorCoordDict;
			float angle = _approachingAngleLimit;
			if (!TryGetSectorCoords(targetCoord, checkRight, minGridRange, maxGridRange, angle, out outSectorCoordDict))
			{
				// With no sector hex at all, targetCoord comes back with false, so callers must
				// check the result before using outCoord.
				outCoord = targetCoord;
				return false;
			}


			bool found = false;
			HexCoord2 nearestCoord = targetCoord;
			int minWeight = int.MaxValue;
			int minZoneWeight = int.MaxValue;

			HexCoord2 calcCoord = targetCoord;
			
			int curDist = currentCoord.Distance(targetCoord);
			int curDistX = currentCoord.DistanceX(targetCoord);
			
            // 가장 먼 곳부터 탐색하는 것으로 한다.
            List<int> regionInts = outSectorCoordDict.Keys.ToList();

			// 지역 순서 재정렬
			regionInts.Sort((a, b) =>
                            {
                                if (preferFar)
                                {
                                    return b.CompareTo(a);
                                }

                                return a.CompareTo(b);
                            });

            // 현재 좌표가 공격 가능한 지역에 서있는 경우 맨 앞에 추가하도록 한다.
            if (curDist <= maxGridRange && curDist >= minGridRange)
            {
                // The current distance goes first only when currentCoord is within range and fails
                // the angle test from the target. The ring the approacher already stands on is
                // then tried before the farthest ring. That key then appears twice, and the second
                // visit just re-scans the ring. Example: range 2 to 4, standing at distance 3,
                // gives order 3, 4, 3, 2.
                if (!HexHelper.IsInAngle(currentCoord, targetCoord, _approachingAngleLimit))
                {
					regionInts.Insert(0, curDist);
                }
            }

			foreach (int i in regionInts)
			{
				// A distance inserted from currentCoord may have no sector hexes, so it is
				// skipped.
				if (!outSectorCoordDict.ContainsKey(i))
				{
					continue;
				}

				List<HexCoord2> candidates = outSectorCoordDict[i];
				// 현재 좌표에서 가까운 좌표부터 반환할 수 있도록 정렬한다.
				candidates.Sort((a, b) =>
				                {
					                // Sorting reorders the list inside the sector dictionary,
					                // which was built for this call only.
					                int distToA = currentCoord.Distance(a);
					                int distToB = currentCoord.Distance(b);

					                return distToA.CompareTo(distToB);
				                });

				for (var index = 0; index < candidates.Count; index++)
				{
					HexCoord2 validCoord = candidates[index];
					// Hexes held by other objects are skipped; the approacher's own occupied or
					// reserved hex passes both checks.
					if (IsOccupied(validCoord, approachingObjectID))
					{
						continue;
					}

					if (IsReserved(validCoord, approachingObjectID))
					{
						continue;
					}
					
					// For melee rings, the weight and blocking checks use the hex one X step
					// toward the target's column: X-1 on the right side, X+1 on the left. A spot
					// is therefore rejected when the hex beside it is taken by another object.
					// Example: on the right side, candidate (5,2) checks (4,2).
					if (i <= _meleeRange)
					{
						// 사정거리 내부에 대해서는 1 좌표씩 옆으로 도달하는 좌표를 계산한다. (근접거리에서 목표 지점에 정지하지 않도록 하기 위해서 사용한다.)
						calcCoord.SetCoord2(validCoord.X + (checkRight ? -1 : 1), validCoord.Y);
					}
					else
					{
						// 일반적인 경우에는 사정거리에 들어오는 좌표를 계산한다.
						calcCoord.SetCoord2(validCoord.X, validCoord.Y);
					}
					
					// The weight counts occupied neighbours of calcCoord. If calcCoord is
					// occupied, even by the approacher, the weight is int.MaxValue and the
					// candidate can never be chosen.
					int weight = _GetWeight(calcCoord);
					int distanceY = targetCoord.DistanceY(validCoord);

					bool isWeightFound = false;
					if (i <= _meleeRange)
					{
						// Only melee rings reject a candidate because calcCoord is occupied; for
						// farther rings calcCoord is the candidate itself, already known not to be
						// held by another object.
						isWeightFound = IsOccupied(calcCoord, approachingObjectID);
					}

					if (isWeightFound)
					{
						continue;
					}

					// The strict comparison keeps the first of equal weights, which after sorting
					// is the one nearest currentCoord. Example: weights 1, 0, 0 pick the second
					// hex.
					if (weight < minWeight)
					{
						minWeight = weight;
						nearestCoord = validCoord;
						minZoneWeight = distanceY;
						found = true;
					}
				}

				if (found)
				{
					break;
				}
			}
			
			outCoord = nearestCoord;
			return found;
		}

		/// <summary>
		/// Collects the ObjectID of every hex in the flat sector list that has one, so reserving
		/// objects are included as well as occupants. It returns false with null when the sector is
		/// empty, and false with an empty list when no hex in it is held.
		/// </summary>
		public bool TryGetSectorOccupyObjectList(HexCoord2 centerCoord, bool rightSector, int minGridRange, int maxGridRange, float angle,
			out List<string> objectIDsInSector)
		{
			List<HexCoord2> sectorCoordList;
			if (!TryGetSectorCoords(centerCoord, rightSector, minGridRange, maxGridRange, angle, out sectorCoordList))
			{
				objectIDsInSector = null;
				return false;
			}
			
			
			objectIDsInSector = new List<string>();
			foreach (HexCoord2 sectorCoord in sectorCoordList)
			{
				if (_hexWeightDict.ContainsKey(sectorCoord) &&
				    !String.IsNullOrEmpty(_hexWeightDict[sectorCoord].ObjectID))
				{
					objectIDsInSector.Add(_hexWeightDict[sectorCoord].ObjectID);
				}
			}

			return objectIDsInSector.Count > 0;
		}
		
        /// <summary>
        /// 주어진 boolean 함수로부터 타당성이 입증된 경우에 한하여, 무작위로 뽑힌 좌표를 반환한다.
        /// </summary>
        /// <param name="centerCoord"></param>
        /// <param name="rightSector"></param>
        /// <param name="minGridRange"></param>
        /// <param name="maxGridRange"></param>
        /// <param name="angle"></param>
        /// <param name="weightCandidator"></param>
        public bool TryGetRandomCoord(HexCoord2 centerCoord, bool rightSector, int minGridRange, int maxGridRange, float angle, Func<int, bool> weightCandidator, out HexCoord2 randomCoord)
		{
			// Every sector hex from all rings whose weight passes weightCandidator becomes a
			// candidate; occupied hexes reach the predicate as int.MaxValue. Example: w => w == 0
			// keeps unoccupied hexes with zero adjacency weight, including hexes never recorded.
			// When the sector or the filtered set is empty, centerCoord is returned with false.
			Dictionary<int, List<HexCoord2>> outSectorCoordDict;
			if (!TryGetSectorCoords(centerCoord, rightSector, minGridRange, maxGridRange, angle, out outSectorCoordDict))
			{
				randomCoord = centerCoord;
				return false;
			}

			List<HexCoord2> candidateCoordList = new List<HexCoord2>();
			foreach (List<HexCoord2> sectorCoordList in outSectorCoordDict.Values)
			{
				foreach (HexCoord2 sectorCoord in sectorCoordList)
				{
					int weight = _GetWeight(sectorCoord);
					if (weightCandidator.Invoke(weight))
					{
						candidateCoordList.Add(sectorCoord);
					}
				}
			}

			if (candidateCoordList.Count == 0)
			{
				randomCoord = centerCoord;
				return false;
			}

			// UnityEngine.Random.Range with int arguments excludes the upper bound, so the index
			// stays within 0 to Count-1.
			randomCoord = candidateCoordList[UnityEngine.Random.Range(0, candidateCoordList.Count)];
			return true;
        }
        
        /// <summary>
        /// 주어진 좌표를 중심으로 특정 각도에 속한 좌표들을 지역단위로 딕셔너리에 반환한다.
        /// </summary>
        /// <param name="centerCoord"></param>
        /// <param name="minGridRange"></param>
        /// <param name="maxGridRange"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public bool TryGetSectorCoords(HexCoord2 centerCoord, bool rightSector, int minGridRange, int maxGridRange, float angle, out Dictionary<int, List<HexCoord2>> sectorDict)
        {
	        // Buckets each visited hex by its Distance from centerCoord. The result is true
	        // whenever minGridRange is not above maxGridRange, because seed hexes are always
	        // reported.
	        Dictionary<int, List<HexCoord2>> tmp = new Dictionary<int, List<HexCoord2>>();
	        _SearchSectorCoords2(centerCoord, rightSector, minGridRange, maxGridRange, angle, (closedCoord) =>
                {
                    int i = closedCoord.Distance(centerCoord);
                    if (!tmp.ContainsKey(i))
                    {
	                    tmp.Add(i, new List<HexCoord2>());
                    }
	                tmp[i].Add(closedCoord);
                });

	        sectorDict = tmp;
	        return sectorDict.Count > 0;
        }

        public bool TryGetSectorCoords(HexCoord2 centerCoord, bool rightSector, int minGridRange, int maxGridRange, float angle, out List<HexCoord2> sectorList)
        {
	        List<HexCoord2> tmp = new List<HexCoord2>();
	        _SearchSectorCoords2(centerCoord, rightSector, minGridRange, maxGridRange, angle, (closedCoord) =>
	        {
				// The Contains check drops repeats, at a linear cost for each added hex.
				if (!tmp.Contains(closedCoord))
                    tmp.Add(closedCoord);
	        });

	        sectorList = tmp;
	        return sectorList.Count > 0;
        }

        /// <summary>
        /// Runs a breadth-first flood inside the sector, seeding one start hex per distance on the
        /// centre's row on the chosen side. It then expands through neighbours that are in bounds
        /// and not yet visited. A neighbour must also lie on the chosen side of the centre column
        /// or on the column itself, within the distance band, and pass HexHelper.IsInAngle. Each
        /// dequeued hex is reported through onAddClosedNode before its neighbours are examined.
        /// </summary>
        private void _SearchSectorCoords2(HexCoord2 centerCoord, bool rightSector, int minGridRange, int maxGridRange, float angle, Action<HexCoord2> onAddClosedNode)
        {
	        Queue<HexCoord2> openQueue = new Queue<HexCoord2>();
	        List<HexCoord2> closedList = new List<HexCoord2>();
			
	        for (int i = minGridRange; i <= maxGridRange; i++)
	        {
		        // Seeds are reported without the bounds, band and angle checks applied to expanded
		        // hexes. Example: centre (5,3) on the right side with range 2 to 3 seeds (7,3) and
		        // (8,3); the left side seeds (3,3) and (2,3).
		        int signedI = (rightSector ? i : -i);

		        // 지역 오픈리스트 초기화 (수평축에서 진행방향에 있는 시작좌표들)
		        HexCoord2 startNode = new HexCoord2(centerCoord.X + signedI, centerCoord.Y);
		        openQueue.Enqueue(startNode);
	        }

	        // Caps the search at 100 dequeued hexes, so a larger sector is cut off in
	        // breadth-first order and outer rings may come back partial or missing.
	        int maxLoopRun = 100;
	        // This order decides which neighbour is queued first and so the order in which hexes
	        // reach the callback.
	        DirectionType[] tryDirections = { DirectionType.NORTH_EAST, DirectionType.NORTH_WEST, DirectionType.SOUTH_EAST, DirectionType.SOUTH_WEST, DirectionType.EAST, DirectionType.WEST };
	        while (openQueue.Count > 0)
	        {
		        HexCoord2 openNode = openQueue.Dequeue();
		        closedList.Add(openNode);
                
                onAddClosedNode(openNode);

		        foreach (DirectionType directionType in tryDirections)
		        {
			        int newX, newY;
			        if (!HexHelper.TryGetAdjacencyCoordForDirectionType(openNode.X, openNode.Y, directionType, out newX, out newY))
			        {
				        continue;
			        }

			        HexCoord2 newCoord = new HexCoord2(newX, newY);
			        if (!IsInbound(newCoord))
			        {
				        continue;
			        }

			        // 이미 검색된 좌표인 경우 SKIP
			        if (closedList.Contains(newCoord))
			        {
				        continue;
			        }
					
			        if (rightSector)
			        {
				        if (newCoord.X < centerCoord.X)
				        {
					        continue;
				        }
			        }
			        else
			        {
				        if (newCoord.X > centerCoord.X)
				        {
					        continue;
				        }
			        }
					
			        int newCoordDist = newCoord.Distance(centerCoord);
			        if (newCoordDist > maxGridRange || newCoordDist < minGridRange)
			        {
				        continue;
			        }

			        if (!HexHelper.IsInAngle(centerCoord, newCoord, angle))
			        {
				        continue;
			        }

			        // Checking the queue as well as the closed list keeps a hex from being queued
			        // twice before it is visited.
			        if (!openQueue.Contains(newCoord))
			        {
				        openQueue.Enqueue(newCoord);
			        }
		        }

		        // 너무 많은 반복 연상을 방지한다.
		        maxLoopRun -= 1;
		        if (maxLoopRun <= 0)
		        {
			        break;
		        }
	        }
        }
        
		/// <summary>
		/// Fills breadth-first from centerCoord over in-bound neighbours in this direction order,
		/// stopping once count hexes are visited. The result always starts with centerCoord, even
		/// when it is out of bounds, so it is never empty and the method returns true. Example:
		/// count 1 returns only the centre, and a count larger than the reachable area returns all
		/// of it.
		/// </summary>
		public bool TryGetSectors(int count, HexCoord2 centerCoord, out List<HexCoord2> outCoordList)
        {
	        outCoordList = new List<HexCoord2>();
	        Queue<HexCoord2> openQueue = new Queue<HexCoord2>();
	        List<HexCoord2> closedList = new List<HexCoord2>();

	        // 지역 오픈리스트 초기화
	        openQueue.Enqueue(centerCoord);

	        DirectionType[] tryDirections = { DirectionType.WEST, DirectionType.EAST, DirectionType.NORTH_WEST, DirectionType.NORTH_EAST, DirectionType.SOUTH_WEST, DirectionType.SOUTH_EAST };
	        while (openQueue.Count > 0)
	        {
		        HexCoord2 openNode = openQueue.Dequeue();
		        closedList.Add(openNode);

		        // The check runs right after each add, so exactly count hexes are returned when
		        // enough are reachable.
		        if (closedList.Count >= count)
		        {
			        // 조기탈출
			        break;
		        }

		        foreach (DirectionType directionType in tryDirections)
		        {
			        int newX, newY;
			        if (!HexHelper.TryGetAdjacencyCoordForDirectionType(openNode.X, openNode.Y, directionType, out newX, out newY))
			        {
				        continue;
			        }

			        HexCoord2 newCoord = new HexCoord2(newX, newY);
			        if (!IsInbound(newCoord))
			        {
				        continue;
			        }

			        // 이미 검색된 좌표인 경우 SKIP
			        if (closedList.Contains(newCoord))
			        {
				        continue;
			        }

			        if (!openQueue.Contains(newCoord))
			        {
				        openQueue.Enqueue(newCoord);
			        }
		        }
	        }

	        outCoordList.AddRange(closedList);
	        return outCoordList.Count > 0;
        }
		
			/// <summary>
			/// Returns BASE_DIRECTION only for a human-team, non-melee character whose acting hex
			/// has an X no smaller than that of each teammate listed before it. A missing stage or
			/// controller, an enemy or a melee character gets APPROACHING_DIRECTION. The acting hex
			/// is the current one unless a living target yields an approach spot.
			/// </summary>
			public ApproachingMethod SelectApproachingCondition(string objID)
			{
				if (WorldStageControllable == null)
				{
					return ApproachingMethod.APPROACHING_DIRECTION;
				}
				
				CharacterManager characterManager = WorldStageControllable.CharacterManager;


				Controllers.CharacterController selfCharCtrl;
				if (characterManager.TryGetCtrl(objID, out selfCharCtrl) == false)
				{
					return ApproachingMethod.APPROACHING_DIRECTION;
				}

				// 플레이어 팀이 아닌 경우는 적군팀(고정형)으로 판단하여 APPROACHING_DIRECTION 리턴
				if (selfCharCtrl.CharacterModel.TeamModel.IsHumanTeam == false)
				{
					return ApproachingMethod.APPROACHING_DIRECTION;
				}

				// 원거리가 아닌 경우는 Charccter 에서 ActingCoord 를 결정하므로 무시한다.
				if (selfCharCtrl.CharacterModel.IsMelee)
				{
					return ApproachingMethod.APPROACHING_DIRECTION;
				}

				CharacterModel selfCharModel = selfCharCtrl.CharacterModel;
				HexCoord2 actingCoord = selfCharModel.CurrentCoord;

				if (selfCharCtrl.CharacterModel.IsTargetActorAlive)
				{
					// 원거리 팀에서 타겟을 잡은 경우 생존한 타겟이 있다면 타겟팅
					int castableGridRange = selfCharModel.DefaultAttackModel.CastableGridRange;
					HexCoord2 currentCoord = selfCharModel.CurrentCoord;
					HexCoord2 targetCoord = selfCharModel.TargetActorModel.CurrentCoord;

					HexCoord2 approachingCoord; // 접근해야 할 HexCoord (out param)
				
					// The ranged band runs from _meleeRange to the attack's CastableGridRange. A
					// character left of its target in world x tries the target's left sector
					// first, the side it already stands on, and then the right sector. If both
					// fail, actingCoord stays the current hex.
					if (selfCharModel.CurrentPosition.x < selfCharModel.TargetActorModel.CurrentPosition.x)
					{
						// 왼쪽에 있는 경우에 대해서는 최초 우측정렬을 시도한다.
						if (TryGetLeftApproachingCoord(selfCharModel.ObjectID, currentCoord, targetCoord, _meleeRange, castableGridRange, out approachingCoord))
						{
							actingCoord = approachingCoord;
						}
						else if (TryGetRightApproachingCoord(selfCharModel.ObjectID, currentCoord, targetCoord, _meleeRange, castableGridRange, out approachingCoord))
						{
							actingCoord = approachingCoord;
						}
					}
					else
					{
						// 우측에 있는 경우에 대해서는 최초 좌측정렬을 시도한다.
						if (TryGetRightApproachingCoord(selfCharModel.ObjectID, currentCoord, targetCoord, _meleeRange, castableGridRange, out approachingCoord))
						{
							actingCoord = approachingCoord;
						}
						else if (TryGetLeftApproachingCoord(selfCharModel.ObjectID, currentCoord, targetCoord, _meleeRange, castableGridRange, out approachingCoord))
						{
							actingCoord = approachingCoord;
						}
					}
				}

				bool isFront = true;
				// Compares against members at list indices 0 to TeamIndex-2, so a TeamIndex of 1
				// or less checks nobody and yields BASE_DIRECTION. Example: TeamIndex 3 checks
				// members 0 and 1, and either one having a larger X than actingCoord makes isFront
				// false.
				for (int i = 0; i < selfCharCtrl.CharacterModel.TeamIndex - 1; i++)
				{
					var curCharModel = selfCharCtrl.CharacterModel.TeamModel.GetMemberActorList()[i];
                    
					if (curCharModel.CurrentCoord.X > actingCoord.X)
					{
						isFront = false;
					}
				}

				if (isFront)
				{
					return ApproachingMethod.BASE_DIRECTION;
				}
			
				return ApproachingMethod.APPROACHING_DIRECTION;
			}
		#endregion
    }
}
