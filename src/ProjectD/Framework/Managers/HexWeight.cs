/*
 * Holds one hex's state for HexMapManager: a neighbour weight that accumulates +1 and -1 deltas,
 * and either an occupation or a reservation tagged with the holder's ID. Setting one of those
 * states clears the other. While the hex is occupied, the properties hide the raw weight and the
 * reservation flag.
 */
namespace Telreto.ProjectD.Framework.Managers
{
    /// <summary>
    /// 가중치 구조체
    /// </summary>
    public class HexWeight
    {
        //====================================================================================================
        // 변수
        //====================================================================================================
        private int _weight;
        private bool _occupied;
        private bool _reserved;
        // 참조 시 액터 좌표를 주는 것을 고려하여, 특정 캐릭터가 참조하지 않도록 본인 것은 제외하도록 한다.
        private string _objectID = string.Empty;


        //====================================================================================================
        // 프로퍼티
        //====================================================================================================
        public int Weight
        {
            // An occupied hex reports int.MaxValue so minimum-weight searches never choose it;
            // _weight is kept underneath and reappears once the hex is released.
            get { return _occupied ? int.MaxValue : _weight; }
            private set { _weight = value; }
        }
        
        public bool Occupied => _occupied;

        /// <summary>
        /// Reads false while occupied, whatever _reserved holds.
        /// </summary>
        public bool Reserved => _occupied ? false : _reserved;

        public string ObjectID => _objectID;
        //====================================================================================================
        // 메소드
        //====================================================================================================

        /// <summary>
        /// 인자값만큼 가중치를 더한다.
        /// </summary>
        /// <param name="weightDelta"></param>
        public void AddWeight(int weightDelta)
        {
            this._weight += weightDelta;
        }

        /// <summary>
        /// Called with false it frees the hex completely, clearing the reservation and emptying the
        /// ID.
        /// </summary>
        public void SetOccupied(bool occupy, string objectID)
        {
            this._occupied = occupy;
            this._reserved = false;
            this._objectID = occupy ? objectID : string.Empty;
        }

        /// <summary>
        /// Reserving always drops occupation, and with reserve false the ID is emptied too.
        /// </summary>
        public void SetReserve(bool reserve, string objectID)
        {
            this._occupied = false;
            this._reserved = reserve;
            this._objectID = reserve ? objectID : string.Empty;
        }

        public override string ToString()
        {
            // Occupation is reported before reservation, and the weight only when neither applies.
            if (Occupied)
            {
                return $"Occupied By:{_objectID}";
            }
            if (Reserved)
            {
                return $"Reserved By:{_objectID}";
            }

            return $"Weight:{Weight}";
        }
    }
}
