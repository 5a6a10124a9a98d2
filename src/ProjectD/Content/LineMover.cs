using UnityEngine;

namespace Telreto.ProjectD.Content
{
    using Telreto.ProjectD.Content.Helpers;

    public class LineMover : MonoBehaviour
    {
        private const int MIN_LINE = 0;
        private const int MAX_LINE = 2;
        private int _curLine = 0;
        private bool _isLineChanging = false;
        private float _srcPosY = 0f;
        private float _dstPosY = 0f;
        private float _moveTime = 0f;
        private float _duration = 0f;
        private EasingType _easingType = EasingType.Linear;

        public bool IsMoving => _isLineChanging;
        public int CurLine => _curLine;

        /// <summary>
        /// Call this after placing the object directly, since line checks use the stored line, not
        /// the position.
        /// </summary>
        public void RefreshCurLine()
        {
            _curLine = GridHelper.ConvertPositionYToCoordY(transform.localPosition.y);
        }

        public bool CanMoveLine(bool isUp)
        {
            int nextLine = _curLine;
            if (isUp)
            {
                ++nextLine;
            }
            else
            {
                --nextLine;
            }

            if (nextLine < MIN_LINE)
            {
                return false;
            }

            if (nextLine > MAX_LINE)
            {
                return false;
            }

            if (nextLine == _curLine)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// No check is made for a move already running, so calling this mid-move restarts from the
        /// current eased Y toward the next line.
        /// </summary>
        public bool TryStartMoveLine(bool isUp, float duration, EasingType easingType)
        {
            if (!CanMoveLine(isUp))
            {
                return false;
            }

            _isLineChanging = true;
            _easingType = easingType;
            _moveTime = 0f;
            _duration = duration;
            _srcPosY = transform.localPosition.y;

            if (isUp)
            {
                ++_curLine;
            }
            else
            {
                --_curLine;
            }

            _dstPosY = GridHelper.ConvertCoordYToPositionY(_curLine);
            return true;
        }

        private void Update()
        {
            if (!_isLineChanging)
            {
                return;
            }

            var localPos = transform.localPosition;

            _moveTime += Time.deltaTime;
            // A zero duration snaps on the first frame, and finishing writes the exact target
            // rather than an eased value.
            if (_moveTime >= _duration)
            {
                localPos.y = _dstPosY;
                _isLineChanging = false;
            }
            else
            {
                var t = (_moveTime / _duration);
                EasingHelper.EasingFunction easingFunction = EasingHelper.GetEasingFunction(_easingType);
                var currentY = easingFunction(_srcPosY, _dstPosY, t);
                localPos.y = currentY;
            }

            transform.localPosition = localPos;
        }
    }
}
