using UnityEngine;

namespace Telreto.ProjectD
{
    /// <summary>
    /// Geometry on the x-y plane, where the hex map lies (a cell's position is (x, y, 0)); z is
    /// height and is left out of the plane tests.
    /// </summary>
    public static class Vector3Helper
    {
        /// <summary>
        /// True when the point lies within the radius of the centre on the x-y plane, the rim
        /// included.
        /// </summary>
        public static bool IsInCircle(Vector3 point, Vector3 center, float radius)
        {
            float dx = point.x - center.x;
            float dy = point.y - center.y;

            return (dx * dx + dy * dy) <= (radius * radius);
        }

        public static float GetSquareDistance(Vector3 lhs, Vector3 rhs)
        {
            return (lhs - rhs).sqrMagnitude;
        }

        /// <summary>
        /// Angle of the delta on the x-y plane in degrees from 0 up to 360, counter-clockwise from
        /// +x: +x is 0, +y is 90, -x is 180 and -y is 270.
        /// </summary>
        public static float GetYSectorDegreeForTargetDelta(Vector3 targetDelta)
        {
            float degree = (float)(System.Math.Atan2(targetDelta.y, targetDelta.x) * 180.0 / System.Math.PI);
            if (degree < 0f)
            {
                degree += 360f;
            }

            return degree;
        }

        /// <summary>
        /// Index of the sector the direction falls in, when the circle is cut into sectorCount
        /// equal sectors with sector i centred on i * 360 / sectorCount degrees. For example, with
        /// 8 sectors +y gives 2 and a direction at 350 degrees gives 0.
        /// </summary>
        public static int GetYSectorIndexForDirection(int sectorCount, Vector3 direction)
        {
            float sectorDegree = 360f / sectorCount;
            int index = Mathf.RoundToInt(GetYSectorDegreeForTargetDelta(direction) / sectorDegree);

            return index % sectorCount;
        }
    }
}
