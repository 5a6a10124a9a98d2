/*
 * Swaps a UI2DSprite's shader for an effect shader and back. OnEffect saves the sprite's current
 * shader into _targetShader, overwriting any serialized value, and OffEffect restores it.
 * SetEffect calls either one only when the requested state differs.
 */
using UnityEngine;

namespace Telreto.ProjectD.Functors
{
    public class BlackWhiteEffecter : MonoBehaviour
    {
        [SerializeField]
        private UI2DSprite _targetSprite;
        [SerializeField]
        private Shader _targetShader;
        [SerializeField]
        private Shader _effectShader;
 

        private bool _effectSwitch = false;
        

        public void OnEffect()
        {
            if (_effectSwitch)
            {
                return;
            }

            _effectSwitch = true;
            _targetShader = _targetSprite.shader;
            _targetSprite.shader = _effectShader;           
        }

        /// <summary>
        /// Unlike OnEffect this has no guard, so calling it while already off writes _targetShader
        /// back again.
        /// </summary>
        public void OffEffect()
        {
            _effectSwitch = false;
            _targetSprite.shader = _targetShader;
        }

        public void SetEffect(bool isActive)
        {
            if (_effectSwitch == isActive)
            {
                return;
            }

            if (isActive)
            {
                OnEffect();
            }
            else
            {
                OffEffect();
            }
        }
    }
}
