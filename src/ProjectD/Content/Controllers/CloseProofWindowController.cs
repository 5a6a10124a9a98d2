using UnityEngine;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Content.Managers;

namespace Telreto.ProjectD.Content.Controllers
{
    /// <summary>
    /// 팝업 닫힘 보장 프록시 controller
    /// 어떤 이유든 type = none 인 WindowController 가 innngamestartscene 에 남는 일이 생기면
    /// 더이상 윈도우매니저에서 팝업을 열수 없게 된다
    /// 닫혀질 수 있다는 보장이 없기에 WindowManager 소속의 windowController
    /// 따라서 타입을 명확히 해줄 수 있는 이 컨트롤러를 상속받는 다른 컨트롤러를 만들어야 한다
    /// </summary>
    public class CloseProofWindowController : WindowController
    {        
        public CloseProofWindowController()
        {
        }

        /// <summary>
        /// Overridden with an empty body, so calling CloseWindow on this type does nothing.
        /// </summary>
        public override void CloseWindow()
        {
        }
    }
}
