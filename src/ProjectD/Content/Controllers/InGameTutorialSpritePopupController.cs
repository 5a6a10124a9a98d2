/*
 * Builds a lookup of tutorial widgets on awake, one for each InGameTutorialSpriteType field value
 * that names a view here, and then hides them all. SetTutorialSprite shows one group by key after
 * hiding the rest. CloseWindow is overridden to hide the groups only, without calling the base
 * CloseWindow, so the popup object itself stays active.
 */
namespace Telreto.ProjectD.Content.Controllers
{
    using System.Collections.Generic;
    using UnityEngine;
    using System.Linq;
    using Telreto.UI;
    using Telreto.ProjectD.Framework.Types;
    using Telreto.ProjectD.Framework.Controllers;
    using Telreto.ProjectD.Content.Types;
    using Telreto.ProjectD.Framework.Configs;

    /// <summary>
    /// 인게임 튜토리얼 스프라이트 팝업의 컨트롤러입니다.
    /// </summary>
    public class InGameTutorialSpritePopupController : WindowController
    {
        private Dictionary<string, UIWidget> _spriteGroupDict = new Dictionary<string, UIWidget>();

        protected override WindowType WindowType
        {
            get { return WindowType.INGAME_HUD; }
        }

        protected override void _OnAwake()
        {
            this._TryBindSpriteGroups();
            this.DisableAllSpriteGroups();
        }

        protected override void _OnDestroy()
        {
        }

        public override void CloseWindow()
        {
            this.DisableAllSpriteGroups();
        }

        /// <summary>
        /// 뷰에 들어갈 스프라이트를 클래스타입에 검색해 활성화 처리 합니다.
        /// </summary>
        /// <param name="spriteType">Sprite type.</param>
        public void SetTutorialSprite(string spriteType)
        {
            UIWidget tutorialWidget;

            // An unknown key returns before anything is hidden, so the currently shown group stays
            // visible.
            if (!this._spriteGroupDict.TryGetValue(spriteType, out tutorialWidget))
            {
                return;
            }

            this.DisableAllSpriteGroups();

            tutorialWidget.gameObject.SetActive(true);
        }

        /// <summary>
        /// 패널이 갖고 있는 스프라이트 그룹들을 연결합니다.
        /// </summary>
        private void _TryBindSpriteGroups()
        {
            // Each public field is read with GetValue(null) and cast to string, so every public
            // field of that type must be a static string.
            foreach (var raceType in typeof(InGameTutorialSpriteType).GetFields())
            {
                string widgetKey = (string)raceType.GetValue(null);

                UIWidget widget;
                // Keys with no matching view are left out, so SetTutorialSprite with such a key
                // does nothing.
                if (!this.TryFindFirstUIView(widgetKey, out widget))
                {
                    continue;
                }

                // Add throws if two fields share the same string value.
                this._spriteGroupDict.Add(widgetKey, widget);
            }
        }

        /// <summary>
        /// 스프라이트 그룹들을 비활성화 합니다.
        /// </summary>
        public void DisableAllSpriteGroups()
        {
            var stats = this._spriteGroupDict.Values.ToList();
            foreach (var stat in stats)
            {
                stat.gameObject.SetActive(false);
            }
        }
    }
}
