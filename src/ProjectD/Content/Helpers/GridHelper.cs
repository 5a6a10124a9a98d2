/*
 * Converts between world positions and lane grid coordinates, with cells 2.2 wide in X and 3.3
 * tall in Y and the Y grid starting at 5.5.
 */
using UnityEngine;

namespace Telreto.ProjectD.Content.Helpers
{
    public class GridHelper
    {
        private const float BASE_POS_Y = 5.5f;
        public const float GRID_SCALE_X = 2.2f;
        public const float GRID_SCALE_Y = 3.3f;

        public static int ConvertPositionXToCoordX(float posX)
        {
            float divide = 1f / GRID_SCALE_X;
            return Mathf.FloorToInt(posX * divide);
        }

        /// <summary>
        /// Y is offset by 5.5 before dividing and then floored, so 10 gives floor(4.5/3.3) = 1 and
        /// 5.0 gives -1.
        /// </summary>
        public static int ConvertPositionYToCoordY(float posY)
        {
            float divide = 1f / GRID_SCALE_Y;
            float correctY = posY - BASE_POS_Y;
            return Mathf.FloorToInt(correctY * divide);
        }

        public static float ConvertCoordXToPositionX(int coordX)
        {
            return (coordX * GRID_SCALE_X);
        }

        public static float ConvertCoordYToPositionY(int coordY)
        {
            return (coordY * GRID_SCALE_Y) + BASE_POS_Y;
        }

        /// <summary>
        /// Z is always 0; coordinate (1, 1) gives (2.2, 8.8, 0).
        /// </summary>
        public static Vector3 ConvertCoordToVecor3(int coordX, int coordY)
        {
            return (new Vector3(ConvertCoordXToPositionX(coordX), ConvertCoordYToPositionY(coordY), 0));
        }
    }
}
