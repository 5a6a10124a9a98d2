namespace Telreto.ProjectD.Content.Controllers
{
    using UnityEngine;
    using Telreto.UI;
    using Telreto.ProjectD.Content.Types;
    using Telreto.ProjectD.Framework.Types;
    using Telreto.ProjectD.Framework.Controllers;
    using Telreto.ProjectD.Content.Events;
    using System.Collections;

    /// <summary>
    /// 유저에게 경고 및 안내 메시지를 표시하는 팝업의 컨트롤러 입니다.
    /// </summary>
    public class InstantPopupController : WindowController
    {
        private const int DEFAULT_DURATION = 2;

        private int _duration = DEFAULT_DURATION;

        protected override WindowType WindowType
        {
            get { return WindowType.NONE; }
        }

        protected override void _OnStartSucceeded()
        {
        }

        protected override void _OnDisable()
        {
            // Stops a pending auto-close when the popup is disabled early, so an old timer cannot
            // close a later message.
            this.StopAllCoroutines();
        }

        private IEnumerator _AutoClose()
        {
            // WaitForSeconds follows Time.timeScale, so while time is scaled to zero the popup
            // stays open.
            yield return new WaitForSeconds(_duration);
            this.CloseWindow();
        }

        /// <summary>
        /// 기본 시간 만큼 보여줄 메시지를 설정합니다
        /// </summary>
        /// <param name="message">메시지.</param>
        public void SetMessage(string message)
        {
            this._SetMessage(message, DEFAULT_DURATION);
        }

        /// <summary>
        /// 지정된 시간 만큼 메시지를 보여줍니다.
        /// </summary>
        /// <param name="message">메시지.</param>
        /// <param name="duration">시간 (초).</param>
        private void _SetMessage(string message,int duration)
        {
            this.SetLabel("_Message", message);
            // Each call starts another timer; the earliest running one closes the window.
            this.StartCoroutine(this._AutoClose());
        }
    }
}
