using System.Collections.Generic;
using UnityEngine;

namespace Telreto.UI
{
    /// <summary>
    /// Timeline over the tween attributes of its object. While enabled it waits `delay`, then moves
    /// its factor from 0 to 1 (forward) or 1 to 0 (reverse) over `duration`, shows each attribute at
    /// the eased factor, and at the end disables itself and runs onFinished. It runs on real time,
    /// so it keeps playing while the game's time scale is 0 (pause popups).
    /// </summary>
    public class MRTweener : MonoBehaviour
    {
        public float duration = 1f;
        public float delay = 0f;
        public int tweenGroup = 0;
        /// <summary>
        /// Read by a window on opening: the window's own tweener is replayed only when set.
        /// </summary>
        public bool PlayOnStart = true;
        public MREasingType easingType = MREasingType.Linear;
        public List<EventDelegate> onFinished = new List<EventDelegate>();

        // The attributes this tweener plays, in order. Each type keeps its settings in its field
        // below, also while it is not played, so a type can be switched on with the values it has.
        [SerializeField]
        private List<MRTweenType> _tweenTypes = new List<MRTweenType>();
        [SerializeField]
        private MRTweenAlpha _alpha = new MRTweenAlpha();
        [SerializeField]
        private MRTweenColor _color = new MRTweenColor();
        [SerializeField]
        private MRTweenScale _scale = new MRTweenScale();
        [SerializeField]
        private MRTweenRotationZ _rotationZ = new MRTweenRotationZ();
        [SerializeField]
        private MRTweenRotationY _rotationY = new MRTweenRotationY();
        [SerializeField]
        private MRTweenPosition _position = new MRTweenPosition();
        [SerializeField]
        private MRTweenFillRadius _fillRadius = new MRTweenFillRadius();
        [SerializeField]
        private MRTweenProgressBar _progress = new MRTweenProgressBar();
        [SerializeField]
        private MRTweenDoubleProgressBar _doubleProgress = new MRTweenDoubleProgressBar();
        [SerializeField]
        private MRTweenText _labelText = new MRTweenText();
        [SerializeField]
        private MRTweenNumberLabel _numberLabel = new MRTweenNumberLabel();

        private bool _isAttrsBound = false;
        private bool _isStarted = false;
        private float _remainDelay = 0f;
        private float _factor = 0f;
        private float _direction = 1f;
        private List<EventDelegate> mTemp;

        public float tweenFactor
        {
            get { return _factor; }
        }

        /// <summary>
        /// The attribute of that type when this tweener plays it, else null.
        /// </summary>
        public MRTweenAttr GetAttrByType(MRTweenType type)
        {
            if (!_tweenTypes.Contains(type))
                return null;

            return _GetAttr(type);
        }

        public void PlayForward()
        {
            _direction = 1f;
            enabled = true;
        }

        public void PlayReverse()
        {
            _direction = -1f;
            enabled = true;
        }

        /// <summary>
        /// Rewinds to the start of the last played direction and shows it; the delay is waited
        /// again on the next play.
        /// </summary>
        public void ResetToBeginning()
        {
            _isStarted = false;
            _factor = (_direction < 0f) ? 1f : 0f;
            Sample(_factor, false);
        }

        public void Sample(float factor, bool isFinished)
        {
            _BindAttrs();

            float easedFactor = MREasingFunctions.GetFunction(easingType)(0f, 1f, factor);
            foreach (MRTweenType type in _tweenTypes)
            {
                MRTweenAttr attr = _GetAttr(type);
                // None has no attribute and does nothing.
                if (attr != null)
                    attr.ApplyFactor(easedFactor, isFinished);
            }
        }

        public void SetTweenAlpha(float from, float to)
        {
            _AddTweenType(MRTweenType.Alpha);
            _alpha.from = from;
            _alpha.to = to;
        }

        /// <summary>
        /// Plays the colour attribute with the colours it already has.
        /// </summary>
        public void SetTweenColor()
        {
            _AddTweenType(MRTweenType.Color);
        }

        public void SetTweenColor(Color from, Color to)
        {
            _AddTweenType(MRTweenType.Color);
            _color.from = from;
            _color.to = to;
        }

        public void SetTweenScale(Vector3 from, Vector3 to)
        {
            _AddTweenType(MRTweenType.Scale);
            _scale.from = from;
            _scale.to = to;
        }

        public void SetTweenPosition(Vector3 from, Vector3 to)
        {
            _AddTweenType(MRTweenType.Position);
            _position.from = from;
            _position.to = to;
        }

        public void SetTweenProgressBar(float from, float to)
        {
            _AddTweenType(MRTweenType.Progress);
            _progress.from = from;
            _progress.to = to;
        }

        public void SetTweenDoubleProgressBar(float from, float to)
        {
            _AddTweenType(MRTweenType.DoubleProgress);
            _doubleProgress.from = from;
            _doubleProgress.to = to;
        }

        public void SetTweenLabel(int from, int to, string format)
        {
            _AddTweenType(MRTweenType.LabelText);
            _labelText.SetTweenText(from, to, format);
        }

        public void SetTweenNumLabel(int from, int to)
        {
            _AddTweenType(MRTweenType.NumberLabel);
            _numberLabel.SetTweenText(from, to);
        }

        /// <summary>
        /// The callback runs when the label's step count after the tween ends.
        /// </summary>
        public void AddTweenLabelBreakFinished(EventDelegate del)
        {
            _labelText.AddOnFinished(del);
        }

        private void Update()
        {
            float deltaTime = Time.unscaledDeltaTime;

            if (!_isStarted)
            {
                _isStarted = true;
                _remainDelay = delay;
            }

            if (_remainDelay > 0f)
            {
                _remainDelay -= deltaTime;
                return;
            }

            // A zero duration jumps straight to the end.
            _factor += (duration > 0f) ? _direction * deltaTime / duration : _direction;

            bool isFinished = (_direction > 0f) ? _factor >= 1f : _factor <= 0f;
            if (!isFinished)
            {
                Sample(_factor, false);
                return;
            }

            _factor = Mathf.Clamp01(_factor);
            Sample(_factor, true);
            enabled = false;

            // Callbacks run from a detached list, so ones added during execution go into the fresh
            // list; the executed ones are then added back.
            mTemp = onFinished;
            onFinished = new List<EventDelegate>();
            EventDelegate.Execute(mTemp);

            for (int i = 0; i < mTemp.Count; ++i)
            {
                EventDelegate.Add(onFinished, mTemp[i]);
            }

            mTemp = null;
        }

        private MRTweenAttr _GetAttr(MRTweenType type)
        {
            switch (type)
            {
                case MRTweenType.Alpha:             return _alpha;
                case MRTweenType.Color:             return _color;
                case MRTweenType.Scale:             return _scale;
                case MRTweenType.RotationZ:         return _rotationZ;
                case MRTweenType.RotationY:         return _rotationY;
                case MRTweenType.Position:          return _position;
                case MRTweenType.FillRadius:        return _fillRadius;
                case MRTweenType.Progress:          return _progress;
                case MRTweenType.DoubleProgress:    return _doubleProgress;
                case MRTweenType.LabelText:         return _labelText;
                case MRTweenType.NumberLabel:       return _numberLabel;
            }

            return null;
        }

        // The played attributes are bound to this object on first use, once the object exists.
        private void _BindAttrs()
        {
            if (_isAttrsBound)
                return;

            _isAttrsBound = true;
            foreach (MRTweenType type in _tweenTypes)
            {
                MRTweenAttr attr = _GetAttr(type);
                if (attr != null)
                    attr.BindGameObject(gameObject);
            }
        }

        // A type switched on here is bound at once, before the caller sets its values.
        private void _AddTweenType(MRTweenType type)
        {
            _BindAttrs();

            if (_tweenTypes.Contains(type))
                return;

            _tweenTypes.Add(type);
            _GetAttr(type).BindGameObject(gameObject);
        }
    }
}
