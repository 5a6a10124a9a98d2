/*
 * Yes/no confirmation popup that also shows a price. Every enable calls Reset, which clears both
 * buttons' handlers, binds each one to close the popup and restores the localized yes/no labels.
 * SetAlertWithPrice must therefore run after the popup is enabled, or Reset would undo its label
 * and callbacks.
 */
using UnityEngine;

using Telreto.ProjectD.Framework.Controllers;

namespace Telreto.ProjectD.Content.Controllers
{
public class PriceAlertPopupController : WindowController
{
    private UIPanel _cachedPanel;

    protected override void _OnEnable()
    {
        Reset();
    }

    public void Reset()
    {
        ClearButtonClickEvent("_YesButton");
        this.BindButtonClickEvent("_YesButton", _DeactivateAlertPopup);

        ClearButtonClickEvent("_NoButton");
        this.BindButtonClickEvent("_NoButton", _DeactivateAlertPopup);

        SetLabelWithTextKey("_YesButtonLabel", "AlertPopup.Yes");
        SetLabelWithTextKey("_NoButtonLabel", "AlertPopup.No");
    }

    /// <summary>
    /// Caches the UIPanel on first use; with no panel, the call does nothing and the lookup is
    /// retried on the next call.
    /// </summary>
    public void SetAlertPopupDepth(int depth)
    {
        if(_cachedPanel == null)
        {
            _cachedPanel = GetComponent<UIPanel>();
            if(_cachedPanel == null)
            {
                return;
            }
        }
        _cachedPanel.depth = depth;
    }

    public void SetAlertWithPrice(string title, string message, string yesButton, string priceName, int price, EventDelegate.Callback yesCallBack, EventDelegate.Callback noCallBack)
    {
        SetLabel("_Title", title);
        SetLabel("_Message", message);
        SetLabel("_PriceTitle", priceName);
        SetLabel("_PriceValue", price.ToString());

        // A null or empty yes text keeps the default label, and null callbacks are skipped,
        // leaving that button with only the close handler bound by Reset.
        if (!string.IsNullOrEmpty(yesButton))
        {
            SetLabel("_YesButtonLabel", yesButton);
        }

        if (yesCallBack != null)
        {
            BindButtonClickEvent("_YesButton", yesCallBack);    
        }
        if (noCallBack != null)
        {
            BindButtonClickEvent("_NoButton", noCallBack);    
        }
    }

    private void _DeactivateAlertPopup()
    {
        CloseWindow();
    }
}
}
