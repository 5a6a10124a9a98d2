/*
 * Small character summary popup that follows a given transform. SetPosition stores the pivot and
 * offset and raises a dirty flag. LateUpdate then runs _AutoAdjustPosition once, and it raises the
 * flag again whenever the background sprite's size changes, so new content is placed again on the
 * next frame. Placement keeps the background inside a virtual screen of the configured fixed
 * width. SetCharInfo and SetEnemyInfo bind the character model and fill the boss, level and star
 * labels.
 */
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace Telreto.ProjectD.Content.Controllers
{
    public class CharSummaryPopupController : WindowController
    {
        private Transform _pivotParent;
        private UISprite _cachedBgSprite;
        private UIWidget _cachedAnchor;

        private bool _isDirty;
        private Vector2 _offset = Vector2.zero;
        private Vector2 _lastUpdatedSize = Vector2.zero;

        public CharSummaryPopupController()
            : base() { }

        /// <summary>
        /// Looked up on first use; while the lookup fails, every access tries again.
        /// </summary>
        private UISprite _bgSprite
        {
            get
            {
                if (_cachedBgSprite == null)
                {
                    TryFindFirstUIView<UISprite>("_Back", out _cachedBgSprite);
                }
                return _cachedBgSprite;
            }
        }

        private UIWidget _anchor
        {
            get
            {
                if (_cachedAnchor == null)
                {
                    TryFindFirstUIView<UIWidget>("_Anchor", out _cachedAnchor);
                }
                return _cachedAnchor;
            }
        }

        /// <summary>
        /// Moves the anchor to the pivot's world position, adds the offset in local space, and then
        /// shifts it so the background stays inside half the virtual width and height. The
        /// horizontal check treats x as the sprite's center; the vertical check treats y as its top
        /// edge.
        /// </summary>
        private void _AutoAdjustPosition()
        {
            if (_pivotParent == null)
            {
                return;
            }
            if (_bgSprite == null)
            {
                return;
            }
            if (_anchor == null)
            {
                return;
            }

            Vector2 adjustOffset = _offset;
            Vector2 summaryEdgeSize = new Vector2(_bgSprite.width, _bgSprite.height);
            _anchor.transform.position = _pivotParent.position;
            Vector3 localPos = _anchor.transform.localPosition;
            localPos += new Vector3(adjustOffset.x, adjustOffset.y, 0);

            float centerLeft = localPos.x - summaryEdgeSize.x / 2;
            float centerRight = localPos.x + summaryEdgeSize.x / 2;

            float fixedWidthHalf = StaticSingleton<AppConfig>.Instance.FixedScreenWidth / 2f;

            // check leftside out.
            if (centerLeft < -fixedWidthHalf)
            {
                // Example: half-width 360, sprite width 200 and x -300 give a left edge of -400. x
                // moves by 40 to -260, so the left edge lands on -360.
                localPos.x -= (fixedWidthHalf + centerLeft);
            }
            // check rightside out.
            else if (centerRight > fixedWidthHalf)
            {
                localPos.x += (fixedWidthHalf - centerRight);
            }

            float centerTop = localPos.y;
            float centerBottom = localPos.y - summaryEdgeSize.y;

            // Virtual height at the fixed width with the screen's aspect ratio, in integer math.
            // Example: fixed width 720 on a 1080x1920 screen gives 1920 * 720 / 1080 = 1280, so
            // the half is 640.
            int fixedHight = (Screen.height * StaticSingleton<AppConfig>.Instance.FixedScreenWidth) / Screen.width;
            float fixedHeightHalf = fixedHight / 2f;
            if (centerTop > fixedHeightHalf)
            {
                localPos.y = fixedHeightHalf;
            }
            else if (centerBottom < -fixedHeightHalf)
            {
                // Puts the bottom edge exactly on the lower bound.
                localPos.y = -fixedHeightHalf + summaryEdgeSize.y;
            }

            _anchor.transform.localPosition = localPos;
        }

        /// <summary>
        /// When the sprite size changes, one frame records the new size and raises the flag, and
        /// the next frame does the placement.
        /// </summary>
        private void LateUpdate()
        {
            if (_isDirty == true)
            {
                _AutoAdjustPosition();
                _isDirty = false;
            }
            else if (_bgSprite != null)
            {
                if (_lastUpdatedSize.x != _bgSprite.width ||
                    _lastUpdatedSize.y != _bgSprite.height)
                {
                    _lastUpdatedSize.x = _bgSprite.width;
                    _lastUpdatedSize.y = _bgSprite.height;
                    _isDirty = true;
                }
            }
        }

        public void SetPosition(Transform pivotParent)
        {
            _pivotParent = pivotParent;
            // The offset is a fixed 50 units upward, and it replaces any earlier offset.
            _offset = new Vector2(0, 50);
            _isDirty = true;
        }

        public void SetCharInfo(string charID)
        {
            // Builds the model from the ID alone. The boss mark is hidden and the level and star
            // labels are cleared, since there is no enemy data for them.
            OutGameCharModel charModel = new OutGameCharModel();
            charModel.BindCharID(charID);
            charModel.TryPrepare();
            BindDocument("_CharModel", charModel);
            HideWidget("_BossMark");
            SetLabel("_Level", string.Empty);
            SetLabel("_Star", string.Empty);
        }

        public void SetEnemyInfo(BattleProto.EnemyInfo enemyInfo)
        {
            OutGameCharModel charModel = new OutGameCharModel(enemyInfo);
            charModel.TryPrepare();
            SetLabel("_BossMark", StringHelper.GetText("BattleInfo.BossMark"));
            // The boss mark text is set every time, but the widget is enabled only for bosses.
            ChangeWidgetEnable("_BossMark", enemyInfo.IsBoss);
            SetLabel("_Level", StringHelper.GetText("Format.LevelString", enemyInfo.Level));
            // The star label is filled only for a positive star count and cleared otherwise.
            if (enemyInfo.Star > 0)
            {
                SetLabel("_Star", StringHelper.GetText("Format.Plus", enemyInfo.Star));
            }
            else
            {
                SetLabel("_Star", string.Empty);
            }
            BindDocument("_CharModel", charModel);
        }
    }
}
