/*
 * Shows a title status label and a progress gauge that starts hidden. ShowProgress and
 * HideProgress toggle the gauge, and SetProgress has no effect if the gauge was not found at
 * start.
 */
namespace Telreto.ProjectD.Content.Controllers
{
	using Telreto.ProjectD.Framework.Controllers;

	public class TitlePopupController : WindowController
	{
		private UIProgressBar _cachedProgress;

		protected override void _OnStartSucceeded()
		{
			if (TryFindFirstUIView<UIProgressBar>("_Gauge", out _cachedProgress))
			{
				_cachedProgress.gameObject.SetActive(false);
			}
		}

		public void ShowProgress()
		{
			ShowWidget("_Gauge");
		}

		public void HideProgress()
		{
			HideWidget("_Gauge");
		}

		public void SetStatus(string status)
		{
			SetLabel("_TitleStatus", status);
		}

		public void SetProgress(float progressValue)
		{
			if (_cachedProgress == null)
				return;

			_cachedProgress.value = progressValue;
		}
	}
}
