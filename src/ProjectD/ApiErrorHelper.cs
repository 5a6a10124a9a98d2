/*
 * Routes a server error code to one of four private handlers, grouping codes that share a handler,
 * and reports whether the code was handled. Codes not listed fall through to false so the caller
 * can apply its own handling. Restart reuses the restart handler with the same code as the first
 * restart case.
 */
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Managers;
using System.Collections.Generic;

namespace Telreto.ProjectD
{
    public class ApiErrorHelper
    {
        public static bool TryProcessError(WindowManager windowManager,
            int errorCode, string errorMessage, Dictionary<string, object> param)
        {
            switch (errorCode)
            {
                case -32092:
                case -32083:
                case -32079:
                    return _TryShowShop(windowManager, errorCode);

                case -32089:
                case -32067:
                    return _TryShowInstantPopup(windowManager, errorCode);

                case -32071:
                    return _TryShowAlert(windowManager, errorCode);

                case -32099:
                case -32063:
                    return _TryShowRestartAlert(windowManager, errorCode);
            }

            // Any code outside the listed cases, including zero or positive values, lands here.
            return false;
        }

        private static bool _TryShowShop(WindowManager windowManager, int errorCode)
        {
            return true;
        }

        private static bool _TryShowInstantPopup(WindowManager windowManager, int errorCode)
        {
            return true;
        }

        private static bool _TryShowAlert(WindowManager windowManager, int errorCode)
        {
            return true;
        }

        /// <summary>
        /// Calls the restart handler directly, bypassing the switch.
        /// </summary>
        public static void Restart(WindowManager windowManager)
        {
            _TryShowRestartAlert(windowManager, -32099);
        }

        private static bool _TryShowRestartAlert(WindowManager windowManager, int errorCode)
        {
            return true;
        }
    }
}
