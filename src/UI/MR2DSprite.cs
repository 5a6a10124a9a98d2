using UnityEngine;

namespace Telreto.UI
{
    /// <summary>
    /// UI2DSprite that can add a tint colour on top of its sprite (the additive shader variant),
    /// switched by IsUsingAdditiveColor.
    /// </summary>
    public class MR2DSprite : UI2DSprite
    {
        [SerializeField]
        private bool _isUsingAdditiveColor = false;
        [SerializeField]
        private Color _additiveColor = Color.clear;

        public bool IsUsingAdditiveColor
        {
            get { return _isUsingAdditiveColor; }
            set
            {
                if (_isUsingAdditiveColor != value)
                {
                    _isUsingAdditiveColor = value;
                    MarkAsChanged();
                }
            }
        }

        public Color AdditiveColor
        {
            get { return _additiveColor; }
            set
            {
                if (_additiveColor != value)
                {
                    _additiveColor = value;
                    MarkAsChanged();
                }
            }
        }
    }
}
