/*
 * Static hex-grid helpers on offset coordinates where odd rows sit half a cell to the east. They
 * convert between six directions and indices 0 to 5, find a cell's neighbour in a direction,
 * collect every cell within a ring radius, classify where one cell lies from another, test angles,
 * and walk from cell to cell toward a target. Neighbour lookup is the core: the circle area grows
 * ring by ring through it, and Trace steps through it after GetCoordDirectionType picks each
 * direction. The only state is the fixed direction table.
 */
using System.Collections.Generic;
using Telreto.ProjectD.Framework;
using UnityEngine;

namespace Telreto.ProjectD
{
    public partial class HexHelper : MonoBehaviour
    {
        #region public :: Hexagon

        public static readonly int SECTOR_COUNT = 6;
        /// <summary>
        /// Counter-clockwise from EAST; the positions match the indices returned by
        /// TryGetDirectionIndexForType.
        /// </summary>
        private static DirectionType[] _dirTypes =
        {
            DirectionType.EAST,
            DirectionType.NORTH_EAST,
            DirectionType.NORTH_WEST,
            DirectionType.WEST,
            DirectionType.SOUTH_WEST,
            DirectionType.SOUTH_EAST
        };

        /// <summary>
        /// Indices from -1 to -5 count back from the end, so -1 gives SOUTH_EAST. Index -6 or lower
        /// returns false with NONE. Non-negative indices wrap modulo 6, so 7 gives NORTH_EAST.
        /// </summary>
        public static bool TryGetDirectionTypeForIndex(int dirIndex, out DirectionType outDirType)
        {
            if (dirIndex < 0)
            {
                if (dirIndex <= -_dirTypes.Length)
                {
                    outDirType = DirectionType.NONE;

                    return false;
                }

                outDirType = _dirTypes[_dirTypes.Length + dirIndex];

                return true;
            }

            outDirType = _dirTypes[dirIndex % _dirTypes.Length];

            return true;
        }

        /// <summary>
        /// The inverse of the table order. Any direction outside the six, such as NORTH or CENTER,
        /// gives -1 and false.
        /// </summary>
        public static bool TryGetDirectionIndexForType(DirectionType dirType, out int outDirIndex)
        {
            switch (dirType)
            {
                case DirectionType.EAST:
                {
                    outDirIndex = 0;

                    return true;
                }
                case DirectionType.NORTH_EAST:
                {
                    outDirIndex = 1;

                    return true;
                }
                case DirectionType.NORTH_WEST:
                {
                    outDirIndex = 2;

                    return true;
                }
                case DirectionType.WEST:
                {
                    outDirIndex = 3;

                    return true;
                }
                case DirectionType.SOUTH_WEST:
                {
                    outDirIndex = 4;

                    return true;
                }
                case DirectionType.SOUTH_EAST:
                {
                    outDirIndex = 5;

                    return true;
                }
                default:
                {
                    outDirIndex = -1;

                    return false;
                }
            }
        }

        /// <summary>
        /// On an unknown direction this logs an error and pauses the editor, then still returns the
        /// (0, 0) result.
        /// </summary>
        public static HexCoord2 GetAdjacencyCoordForDirectionType(HexCoord2 sourceCoord, DirectionType dirType)
        {
            HexCoord2 aroundCoord;

            if (TryGetAdjacencyCoordForDirectionType(sourceCoord, dirType, out aroundCoord) == false)
            {
                Debug.LogError("UNKNOWN_DIRECTION_TYPE:" + dirType);
                Debug.Break();
            }

            return aroundCoord;
        }

        /// <summary>
        /// The neighbour of the cell in the direction; on an unknown direction it is (0, 0) and
        /// the result false, as in the int form.
        /// </summary>
        public static bool TryGetAdjacencyCoordForDirectionType(HexCoord2 sourceCoord, DirectionType dirType, out HexCoord2 outAroundCoord)
        {
            int aroundX, aroundY;
            bool result = TryGetAdjacencyCoordForDirectionType(sourceCoord.X, sourceCoord.Y, dirType, out aroundX, out aroundY);
            outAroundCoord = new HexCoord2(aroundX, aroundY);

            return result;
        }

        /// <summary>
        /// Offsets depend on row parity because odd rows are shifted east by half a cell. From (2,
        /// 0) NORTH_EAST is (2, 1), while from (2, 1) NORTH_EAST is (3, 2). EAST and WEST are the
        /// same for both parities.
        /// </summary>
        public static bool TryGetAdjacencyCoordForDirectionType(
            int x,
            int y,
            DirectionType dirType,
            out int outAroundX,
            out int outAroundY)
        {
            // For a negative odd y the remainder is -1, not 0, so such rows also take the odd
            // branch.
            if (y % 2 == 0)
            {
                // Even
                switch (dirType)
                {
                    case DirectionType.EAST:
                    {
                        outAroundX = x + 1;
                        outAroundY = y;

                        return true;
                    }
                    case DirectionType.NORTH_EAST:
                    {
                        outAroundX = x;
                        outAroundY = y + 1;

                        return true;
                    }
                    case DirectionType.NORTH_WEST:
                    {
                        outAroundX = x - 1;
                        outAroundY = y + 1;

                        return true;
                    }
                    case DirectionType.WEST:
                    {
                        outAroundX = x - 1;
                        outAroundY = y;

                        return true;
                    }
                    case DirectionType.SOUTH_WEST:
                    {
                        outAroundX = x - 1;
                        outAroundY = y - 1;

                        return true;
                    }
                    case DirectionType.SOUTH_EAST:
                    {
                        outAroundX = x;
                        outAroundY = y - 1;

                        return true;
                    }
                    default:
                    {
                        outAroundX = 0;
                        outAroundY = 0;

                        return false;
                    }
                }
            }
            else
            {
                // Odd
                switch (dirType)
                {
                    case DirectionType.EAST:
                    {
                        outAroundX = x + 1;
                        outAroundY = y;

                        return true;
                    }
                    case DirectionType.NORTH_EAST:
                    {
                        outAroundX = x + 1;
                        outAroundY = y + 1;

                        return true;
                    }
                    case DirectionType.NORTH_WEST:
                    {
                        outAroundX = x;
                        outAroundY = y + 1;

                        return true;
                    }
                    case DirectionType.WEST:
                    {
                        outAroundX = x - 1;
                        outAroundY = y;

                        return true;
                    }
                    case DirectionType.SOUTH_WEST:
                    {
                        outAroundX = x;
                        outAroundY = y - 1;

                        return true;
                    }
                    case DirectionType.SOUTH_EAST:
                    {
                        outAroundX = x + 1;
                        outAroundY = y - 1;

                        return true;
                    }
                    default:
                    {
                        outAroundX = 0;
                        outAroundY = 0;

                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Grows the area outward one ring per step, so width w yields 1 + 3w(w + 1) cells. For
        /// example, width 1 gives 7 cells and width 2 gives 19. Width 0 or less yields only the
        /// center. Cells are ordered center first, then ring by ring.
        /// </summary>
        public static void GetHexCircleArea(HexCoord2 center, int width, out List<HexCoord2> outHexArea)
        {
            //Provide return variable
            var area = new List<HexCoord2>();

            //Always add up the center value.
            var prev = new List<HexCoord2>();
            area.Add(center);
            prev.Add(center);

            //Drawing map.
            for (int i = 0; i < width; i++)
            {
                // Cells found for the ring being built; it is checked too so that two previous
                // cells sharing a neighbour add it once.
                var temp = new List<HexCoord2>();

                //Until the previous ring is over, it is completed.
                foreach (HexCoord2 p in prev)
                {
                    // Every DirectionType value is tried; those without a neighbour offset, such
                    // as NORTH or CENTER, fail and are skipped.
                    var dirTypes = System.Enum.GetValues(typeof(DirectionType));
                    foreach (DirectionType dirType in dirTypes)
                    {
                        HexCoord2 findHex;
                        if (TryGetAdjacencyCoordForDirectionType(p, dirType, out findHex) == false)
                        {
                            continue;
                        }

                        //When drawing the previously drawn ring,
                        //select only the ones that were not drawn in the next ring.
                        bool findArea = area.Exists(m => findHex.Equals(m));
                        // Exists reports whether any cell matches, so a neighbor equal to ZERO is
                        // recognised like any other cell.
                        if (findArea == false)
                        {
                            findArea = temp.Exists(m => findHex.Equals(m));
                            if (findArea == false)
                            {
                                temp.Add(findHex);
                            }
                        }
                    }
                }

                //Once mapped, it is changed to the previous ring
                //Provides data for Mapping in the next for statement
                prev.Clear();
                foreach (HexCoord2 t in temp)
                {
                    area.Add(t);
                    prev.Add(t);
                }
            }

            outHexArea = area;
        }

        #endregion

        /// <summary>
        /// Called by Trace with each visited cell.
        /// </summary>
        public delegate void OnTrace(HexCoord2 coord);

        #region public :: Util

        /// <summary>
        /// With beyond angle b: [0, b) is EAST, [b, 90) NORTH_EAST, [90, 180 - b] NORTH_WEST, (180
        /// - b, 180 + b) WEST, [180 + b, 270) SOUTH_WEST, [270, 360 - b] SOUTH_EAST, and above that
        /// EAST. For example, with b = 30, 45 degrees gives NORTH_EAST and 170 gives WEST.
        /// </summary>
        public static DirectionType GetDirectionTypeForTargetDelta(Vector3 targetDelta)
        {
            float degree = Vector3Helper.GetYSectorDegreeForTargetDelta(targetDelta);
            float beyondDegree = DynamicSingleton<HexConfig>.Instance.BeyondAngleDegree;
            if (degree < 180)
            {
                if (degree < 90)
                {
                    if (degree < beyondDegree)
                    {
                        return DirectionType.EAST;
                    }
                    else
                    {
                        return DirectionType.NORTH_EAST;
                    }
                }
                else
                {
                    if (degree <= -beyondDegree + 180f)
                    {
                        return DirectionType.NORTH_WEST;
                    }
                    else
                    {
                        return DirectionType.WEST;
                    }
                }
            }
            else
            {
                if (degree < 270)
                {
                    if (degree < beyondDegree + 180f)
                    {
                        return DirectionType.WEST;
                    }
                    else
                    {
                        return DirectionType.SOUTH_WEST;
                    }
                }
                else
                {
                    if (degree <= -beyondDegree + 360f)
                    {
                        return DirectionType.SOUTH_EAST;
                    }
                    else
                    {
                        return DirectionType.EAST;
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether the candidate lies within limitAngle of the horizontal axis pointing
        /// toward its side of the basis.
        /// </summary>
        public static bool IsInAngle(HexCoord2 basisCoord, HexCoord2 candidateCoord, float limitAngle)
        {
            var candidateDirection = (candidateCoord.ExtractPosition3() - basisCoord.ExtractPosition3());
            float angle = 0;

            // The same X counts as east on an even row but west on an odd row. With odd rows
            // shifted east, an equal-X cell in the next row lies east of an even-row basis and
            // west of an odd-row basis.
            if (basisCoord.Y % 2 == 0)
            {
                angle = Vector3.Angle(basisCoord.X <= candidateCoord.X ? Vector3.right : Vector3.left,
                    candidateDirection);
            }
            else
            {
                angle = Vector3.Angle(basisCoord.X < candidateCoord.X ? Vector3.right : Vector3.left,
                    candidateDirection);
            }

            if (angle > limitAngle || angle < -limitAngle)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Cells in another row are split by world X into three outcomes: the two diagonals, or
        /// NORTH/SOUTH when X is level. Cells in the same row compare X. NORTH, SOUTH and CENTER
        /// have no neighbour offset, so callers must map them.
        /// </summary>
        public static DirectionType GetCoordDirectionType(HexCoord2 sourceCoord, HexCoord2 targetCoord)
        {
            if (targetCoord.Y < sourceCoord.Y)
            {
                //Lower
                float target = targetCoord.PositionX;
                float center = sourceCoord.PositionX;

                if (target < center)
                {
                    return DirectionType.SOUTH_WEST;
                }

                if (target > center)
                {
                    return DirectionType.SOUTH_EAST;
                }

                return DirectionType.SOUTH;
            }
            else if (targetCoord.Y > sourceCoord.Y)
            {
                //Upper
                float target = targetCoord.PositionX;
                float center = sourceCoord.PositionX;

                if (target < center)
                {
                    return DirectionType.NORTH_WEST;
                }

                if (target > center)
                {
                    return DirectionType.NORTH_EAST;
                }

                return DirectionType.NORTH;
            }
            else
            {
                //Middle
                if (targetCoord.X < sourceCoord.X)
                {
                    return DirectionType.WEST;
                }

                if (targetCoord.X > sourceCoord.X)
                {
                    return DirectionType.EAST;
                }

                return DirectionType.CENTER;
            }
        }

        /// <summary>
        /// Steps greedily from source toward target, one neighbour at a time, calling onTrace for
        /// each visited cell, the source included. Returns the step count on arrival. It returns -1
        /// when a direction has no neighbour, and maxDistance when the loop runs out. For example,
        /// from (0, 0) to (2, 0) it visits (0, 0), (1, 0) and (2, 0) and returns 2.
        /// </summary>
        public static int Trace(HexCoord2 sourceCoord, HexCoord2 targetCoord, int maxDistance,
            OnTrace onTrace = null)
        {
            DirectionType nType, sType;

            // The diagonal side is chosen once from the starting positions, so every straight-up
            // or straight-down step leans the same way.
            if (targetCoord.PositionX < sourceCoord.PositionX)
            {
                nType = DirectionType.NORTH_WEST;
                sType = DirectionType.SOUTH_WEST;
            }
            else
            {
                nType = DirectionType.NORTH_EAST;
                sType = DirectionType.SOUTH_EAST;
            }

            var c = sourceCoord;
            // A maxDistance of 0 runs no step and returns 0. If the target is exactly maxDistance
            // steps away, the loop ends before visiting it and returns maxDistance, which is the
            // same number.
            for (int i = 0; i != maxDistance; ++i)
            {
                if (onTrace != null)
                {
                    onTrace(c);
                }

                if (c.Equals(targetCoord))
                {
                    return i;
                }

                var dirType = GetCoordDirectionType(c, targetCoord);
                switch (dirType)
                {
                    case DirectionType.NORTH:
                        dirType = nType;

                        break;
                    case DirectionType.SOUTH:
                        dirType = sType;

                        break;
                }

                HexCoord2 pos;
                if (TryGetAdjacencyCoordForDirectionType(c, dirType, out pos) == false)
                {
                    return -1;
                }

                c = pos;
            }

            return maxDistance;
        }

        #endregion
    }
}
