/*
 * Popup window that registers its events on awake and unregisters them on destroy, pairing both
 * with the window's lifecycle.
 */
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Content.Controllers
{
    public class LoginPopupController : Framework.Controllers.WindowController
    {
        protected override void _OnAwake()
        {
            _RegisterEvents();
        }

        protected override void _OnDestroy()
        {
            _UnregisterEvents();
        }

        private void _RegisterEvents()
        {
        }

        private void _UnregisterEvents()
        {
        }
    }
}
