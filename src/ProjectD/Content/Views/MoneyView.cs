/*
 * Shows a dropped money item as one of two models, chosen by a ruby flag, and raises it for a
 * jump; each step is skipped when its transform is unassigned.
 */
using Telreto;
using Telreto.ProjectD.Framework.Configs;
using UnityEngine;

namespace Telreto.ProjectD.Content.Views
{
    public class MoneyView : BaseBehaviour
    {
        [SerializeField]
        private Transform _coinTransform;

        [SerializeField]
        private Transform _moneyTransform;

        [SerializeField]
        private Transform _jumpTransform;

        /// <summary>
        /// When isRuby is true, _moneyTransform is shown and _coinTransform hidden; when false, the
        /// reverse.
        /// </summary>
        public void SetType(bool isRuby)
        {
            if(_coinTransform != null)
            {
                _coinTransform.gameObject.SetActive(!isRuby);
            }
            if(_moneyTransform != null)
            {
                _moneyTransform.gameObject.SetActive(isRuby);
            }
        }

        public void SetJumpHeight(float height)
		{
			if (_jumpTransform == null)
				return;

			var pos = _jumpTransform.localPosition;
			pos.y = height;
			_jumpTransform.localPosition = pos;
		}
    }
}
