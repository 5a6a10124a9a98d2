/*
 * Converts between world positions and integer coordinates on an offset hex grid whose cell size
 * comes from one unit width and height. SetUnit2 derives every cached value (inverse scale, half
 * scale, neighbour vectors and their angles) from that size, so it has to run before any
 * conversion. Odd rows are shifted right by half a width, and row 0 sits HEX_BASE_COORD_Y rows
 * above world y = 0. The static MakeConfig, PushConfig and PopConfig calls manage the shared
 * instance, with PushConfig and PopConfig keeping a stack of earlier unit sizes so a temporary
 * size can be undone.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Telreto
{
    // 육각 그리드 좌표를 계산해주기 위한 도구.
    [System.Serializable]
    public class HexConfig : DynamicSingleton<HexConfig>
    {
        [SerializeField] private float _oddLineBaseX;

        [SerializeField] private float _unitAngleDegree;
        [SerializeField] private float _beyondAngleDegree;
        [SerializeField] private float _adjacencyAngleDegree;

        /// <summary>
        /// Filled by SetUnit2; all zero until it runs.
        /// </summary>
        [SerializeField] private Vector2 _unitScale = Vector2.zero;
        [SerializeField] private Vector2 _unitRevScale = Vector2.zero;
        [SerializeField] private Vector2 _unitHalfScale = Vector2.zero;
        [SerializeField] private Vector2 _overlapUnit = Vector2.zero;

        [SerializeField] private Vector2 _beyondVector = Vector2.zero;
        [SerializeField] private Vector2 _adjacencyVector = Vector2.zero;
         
        // 0번째 y의 좌표이다.
        public static int HEX_BASE_COORD_Y = 3;
        public static int HEX_MIN_COORD_X = 0;
        public static int HEX_MIN_COORD_Y = 0;
        public static int HEX_MAX_COORD_X = 1000;
        public static int HEX_MAX_COORD_Y = 8;

        /// <summary>
        /// Stack of unit sizes saved by PushConfig, static so every instance shares it; PopConfig
        /// restores them in reverse order.
        /// </summary>
        private static List<Vector2> _oldUnits = new List<Vector2>();
        public static void MakeConfig(float w, float h)
        {
            var instance = CreateInstance();
            instance.SetUnit2(w, h);
        }
        
        public static void PushConfig(float w, float h)
        {
            HexConfig instance;
            
            if (TryGetInstance(out instance))
            {
                _oldUnits.Add(instance.Unit);
            }
            else
            {
                instance = CreateInstance();
                // With no instance to save, Vector2.one is pushed, so the matching PopConfig
                // restores a 1 x 1 unit.
                _oldUnits.Add(Vector2.one);
            }
            
            instance.SetUnit2(w, h);
        }

        public static void PopConfig()
        {
            // Popping with nothing pushed leaves the config unchanged.
            if (_oldUnits.Count <= 0)
                return;
            
            var lastIndex = _oldUnits.Count - 1;
            var popUnit = _oldUnits[lastIndex];
            
            Instance.SetUnit2(popUnit);
            _oldUnits.RemoveAt(lastIndex);
        }
        
        public HexConfig()
        {
            BindInstance(this);
        }
        
        public HexConfig(float w, float h)
        {
            SetUnit2(w, h);
            BindInstance(this);
        }
        
        public void SetUnit2(float w, float h)
        {
            _unitHalfScale = new Vector2(0.5f * w, 0.5f * h);
            
            _unitRevScale = new Vector2(1f / w, 1f / h);
            _unitScale = new Vector2(w, h);
            // Scaled to 40% of the cell, e.g. unit (2, 1) gives (0.8, 0.4).
            _overlapUnit = _unitScale * 0.4f;
            
            _adjacencyVector = new Vector2(w * 0.5f, h);
            _beyondVector = new Vector2(w * 1.5f, h);
            
            // Angles from the x axis, rounded to whole degrees; for unit (2, 1): unit vector 27,
            // adjacency (1, 1) 45, beyond (3, 1) 18.
            _unitAngleDegree = Mathf.Round(Vector2.Angle(Vector2.right, _unitScale.normalized));
            _adjacencyAngleDegree = Mathf.Round(Vector2.Angle(Vector2.right, _adjacencyVector.normalized));
            _beyondAngleDegree = Mathf.Round(Vector2.Angle(Vector2.right, _beyondVector.normalized));
            
            _oddLineBaseX = w * 0.5f;
        }
        
        public void SetUnit2(Vector2 v)
        {
            SetUnit2(v.x, v.y);
        }
        
        public void SetUnit3(Vector3 v)
        {
            SetUnit2(v.x, v.y);
        }
        
        public void ConvertPosition2ToCoord2(float inPosX, float inPosY, out int outCoordX, out int outCoordY)
        {
            // y를 구한다.
            var halfPosY = inPosY + _unitHalfScale.y;
            // Adding half a cell before flooring centres each cell on its nominal position. With
            // unit (2, 1), position (3.2, 4.3) gives floor(4.8) - 3 = row 1.
            outCoordY = Mathf.FloorToInt(halfPosY * _unitRevScale.y) - HEX_BASE_COORD_Y;
            
            var halfPosX = inPosX + _unitHalfScale.x;
            // C# keeps the sign in %, so row -1 gives -1, not 0, and negative odd rows still take
            // the shifted branch. In the example, row 1 is odd: (4.2 - 1) * 0.5 = 1.6, column 1.
            if (outCoordY % 2 == 0)
            {
                outCoordX = Mathf.FloorToInt(halfPosX * _unitRevScale.x);
            }
            else
            {
                outCoordX = Mathf.FloorToInt((halfPosX - _oddLineBaseX) * _unitRevScale.x);
            }
        }

        /// <summary>
        /// Inverse of the row formula: row 1 with unit height 1 maps back to y = (1 + 3) * 1 = 4.
        /// </summary>
        public void ConvertCoord2ToPosition2(int inCoordX, int inCoordY, out float outPosX, out float outPosY)
        {
            // y는 extended를 고려한다.
            outPosY = (inCoordY + HEX_BASE_COORD_Y) * _unitScale.y;
            outPosX = ConvertPositionXByCoord2(inCoordX, inCoordY);
        }
        
        public float ConvertPositionXByCoord2(int inCoordX, int inCoordY)
        {
            if (inCoordY % 2 == 0)
            {
                return inCoordX * _unitScale.x;
            }
            else
            {
                // Odd rows add the half-width shift: column 1, row 1 with width 2 gives x = 3.
                return inCoordX * _unitScale.x + _oddLineBaseX;
            }
        }

        /// <summary>
        /// Compares cells, not raw positions: both points are first turned into coordinates.
        /// </summary>
        public bool IsSameCoordPosition(Vector3 leftPos, Vector3 rightPos)
        {
            int leftX, leftY;
            ConvertPosition2ToCoord2(leftPos.x, leftPos.y, out leftX, out leftY);

            int rightX, rightY;
            ConvertPosition2ToCoord2(rightPos.x, rightPos.y, out rightX, out rightY);

            return (leftX == rightX) && (leftY == rightY);
        }
        
        public void ArrangePosition3(ref Vector3 refPos)
        {
            float outX, outY;
            ArrangePosition2(refPos.x, refPos.y, out outX, out outY);
            
            refPos.x = outX;
            refPos.y = outY;
        }

        public Vector3 ArrangePosition3(Vector3 inPos)
        {
            float outX, outY;
            ArrangePosition2(inPos.x, inPos.y, out outX, out outY);

            return new Vector3(outX, outY, inPos.z);
        }
        
        /// <summary>
        /// Snaps a point to its cell centre by converting to coordinates and back; (3.2, 4.3) with
        /// unit (2, 1) becomes (3, 4).
        /// </summary>
        public void ArrangePosition2(float inPosX, float inPosY, out float outPosX, out float outPosY)
        {
            int coordX, coordY;
            ConvertPosition2ToCoord2(inPosX, inPosY, out coordX, out coordY);
            
            ConvertCoord2ToPosition2(coordX, coordY, out outPosX, out outPosY);
        }
        
        public float EstimateGridDistancef(float inPosW, float inPosH)
        {
            // Measures in cell units: width 4 and height 3 with unit (2, 1) give 2 and 3, so the
            // distance is sqrt(13), about 3.61.
            var lhs = inPosW * _unitRevScale.x;
            var rhs = inPosH * _unitRevScale.y;
            var distance = Mathf.Sqrt(lhs * lhs + rhs * rhs);
            
            return distance;
        }
        
        // proxy of Mathf.RoundToInt
        public int EstimateGridDistancei(float inPosW, float inPosH)
        {
            var distance = EstimateGridDistancef(inPosW, inPosH);
            // The example distance 3.61 rounds to 4.
            return Mathf.RoundToInt(distance);
        }

        public Vector2 Unit { get { return _unitScale; } }
        /// <summary>
        /// Same value as Unit.
        /// </summary>
        public Vector2 UnitScale { get { return _unitScale; } }
        public Vector2 OverlapUnit { get { return _overlapUnit; } }
        public Vector2 ReversedUnitScale { get { return _unitRevScale; } }
        
        public float UnitAngleDegree { get { return _unitAngleDegree; } }
        public float AdjacencyAngleDegree { get { return _adjacencyAngleDegree; } }
        public float BeyondAngleDegree { get { return _beyondAngleDegree; } }
    }    
}
