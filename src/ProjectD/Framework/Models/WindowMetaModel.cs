using System;
using System.Collections.Generic;

namespace Telreto.ProjectD.Framework.Models
{
    /// <summary>
    /// What reopens a window of the window stack: its controller type, the API to call before
    /// opening it (none when ApiName is empty) and the prefab it is cloned from.
    /// </summary>
    public class WindowMetaModel
    {
        // The outgame windows' prefabs lie under this folder, named after their controller
        // without the "Controller" suffix (e.g. "UI/Popups/TextInputPopup").
        private const string POPUP_PREFAB_DIR = "UI/Popups/";
        private const string CONTROLLER_SUFFIX = "Controller";

        public WindowMetaModel()
        {
        }

        public Type Type
        {
            get; set;
        }

        public string ApiName
        {
            get; set;
        }

        public Dictionary<string, object> ApiRequest
        {
            get; set;
        }

        /// <summary>
        /// For example CharactersPopupController gives "UI/Popups/CharactersPopup".
        /// </summary>
        public string PrefabPath
        {
            get
            {
                string windowName = Type.Name;
                if (windowName.EndsWith(CONTROLLER_SUFFIX))
                    windowName = windowName.Substring(0, windowName.Length - CONTROLLER_SUFFIX.Length);

                return POPUP_PREFAB_DIR + windowName;
            }
        }
    }
}
