using UnityEngine;

namespace Telreto.UI
{
    public static class UIHelper
    {
        /// <summary>
        /// Sizes the widget to the whole screen of the UIRoot above the parent: the root's height,
        /// and the width that keeps the screen's aspect.
        /// </summary>
        public static void MaximizeWidgetSize(UIWidget widget, Transform parent)
        {
            UIRoot root = NGUITools.FindInParents<UIRoot>(parent.gameObject);
            int height = root.manualHeight;

            widget.height = height;
            widget.width = Mathf.RoundToInt(height * (float)Screen.width / Screen.height);
        }
    }
}
