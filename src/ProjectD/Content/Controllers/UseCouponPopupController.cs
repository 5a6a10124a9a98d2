/*
 * Coupon entry popup: it checks the typed code against a fixed format and closes only when the
 * format matches, otherwise showing an invalid-code notice. The input component is cached once in
 * _OnAwake and then read on each click.
 */
using Telreto.ProjectD.Framework.Controllers;

namespace Telreto.ProjectD.Content.Controllers
{
    public class UseCouponPopupController : WindowController
    {
        /// <summary>
        /// Read by the click handler; it stays null if no "_Input" view exists.
        /// </summary>
        private UIInput _cachedInput = null;
        
        protected override void _OnAwake()
        {
            UIView input = null;
            if (TryFindFirstUIView("_Input", out input))
            {
                _cachedInput = input.gameObject.GetComponent<UIInput>();
            }
            
            SetLabel("_InvalidCodeNotice", StringHelper.GetText("UseCoupon.InvalidCode"));

            BindButtonsEvent();
        }
        
        protected override void _OnEnable()
        {
            // Each time the window opens, the input label goes back to the hint text and any
            // earlier error notice is hidden.
            SetLabel("_Input", StringHelper.GetText("UseCoupon.Hint"));
            HideWidget("_InvalidCodeNotice");
        }

        void BindButtonsEvent()
        {
            BindButtonClickEvent("_UseCoupon", _OnClickedUseCoupon);
            BindButtonClickEvent("_CloseButton", CloseWindow);
        }

        void _OnClickedUseCoupon()
        {
            // Check the validation of coupon code.
            string couponCode = _cachedInput.label.text;
            // Only the format is checked here; a matching code just closes the window.
            if (_CheckCouponValidation(couponCode))
            {
                HideWidget("_InvalidCodeNotice");
                CloseWindow();
            }
            else
            {
                ShowWidget("_InvalidCodeNotice");
            }
        }

        bool _CheckCouponValidation(string couponCode)
        {
            // The code must be four groups of four ASCII letters or digits joined by hyphens, with
            // nothing before or after: "AB12-cd34-EF56-gh78" matches, while "AB12-CD34" or a code
            // with a trailing space does not.
            System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z0-9]{4}-[a-zA-Z0-9]{4}-[a-zA-Z0-9]{4}-[a-zA-Z0-9]{4}$");
            return rx.Match(couponCode).Success;
        }
    }
}
