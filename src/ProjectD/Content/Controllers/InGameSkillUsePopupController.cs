/*
 * Builds a fixed number of hero and enemy skill popup cells in the "_HeroSkills" and
 * "_EnemySkills" grids when the window starts. The cells are stacked vertically by the grid's cell
 * height and hidden until shown. Each cell closes itself when its longest-running tween finishes.
 * A character-died window event handler is registered on awake and unregistered on destroy.
 */
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Models;
using Telreto.UI;


namespace Telreto.ProjectD.Content.Controllers
{
    public class InGameSkillUsePopupController : WindowController
    {
        #region &Const Variables

        /// <summary>
        /// Count of cells created per side in _OnStartSucceeded, so each of the two grids receives
        /// this many cells.
        /// </summary>
        const int MAX_POPUP_NUM = 2;

        #endregion

        #region &Local Variables
        private int _heroIndex;
        private int _enemyIndex;

        private List<WindowController> _heroCtrl = new List<WindowController>();
        private List<WindowController> _enemyCtrl = new List<WindowController>();

        /// <summary>
        /// Fallback vertical spacing, used only when no "_HeroSkills" grid is found; otherwise it
        /// is replaced by that grid's cellHeight before any cell is placed.
        /// </summary>
        private float _cellHeight = 74;
        #endregion

        protected override void _OnAwake()
        {
            _RegisterEvents();
        }

        protected override void _OnDestroy()
        {
            _UnregisterEvents();
        }

        protected override void _OnStartSucceeded()
        {
            UIGrid heroGrid = null;
            if(TryFindFirstUIView("_HeroSkills", out heroGrid))
            {
                _cellHeight = heroGrid.cellHeight;
            }
            
            // The lists are emptied so they hold only the cells created by this start.
            _heroCtrl.Clear(); _enemyCtrl.Clear();

            for(int i = 0; i < MAX_POPUP_NUM; i++)
            {
                // Each iteration adds one hero cell and one enemy cell, and binds each to this
                // window's manager before it is positioned and hidden.
                WindowController heroSkillCell = 
                    this.AddGridCell<WindowController>("_HeroSkills");
                heroSkillCell.BindWindowManager(WindowManager);

                WindowController enemySkillCell =
                    this.AddGridCell<WindowController>("_EnemySkills");
                enemySkillCell.BindWindowManager(WindowManager);

                _heroCtrl.Add(heroSkillCell);
                _enemyCtrl.Add(enemySkillCell);

                // Hero and enemy cells with the same index share a y offset, so the two columns
                // line up row by row.
                _SetCellCtrl(heroSkillCell, i);
                _SetCellCtrl(enemySkillCell, i);
            }

            _heroIndex = 0; _enemyIndex = 0;
        }

        /// <summary>
        /// Sets y to _cellHeight * index while keeping x and z; with the default 74, indices 0 and
        /// 1 land at y 0 and y 74.
        /// </summary>
        private void _SetCellCtrl(WindowController cell, int index)
        {
            Vector3 vec = cell.transform.localPosition;
            vec.y = _cellHeight * index;
            cell.transform.localPosition = vec;

            MRTweener[] tweeners = cell.GetComponentsInChildren<MRTweener>();
            MRTweener mainTweener = null;
            float durationAndDelay = 0;
            // Picks the child tweener with the largest duration + delay, which is the one that
            // ends last. Because the comparison is <=, on a tie the later tweener in the array
            // wins.
            foreach(var tweener in tweeners)
            {
                if(durationAndDelay <= tweener.duration + tweener.delay)
                {
                    durationAndDelay = tweener.duration + tweener.delay;
                    mainTweener = tweener;
                }
            }

            // With no tweener in the cell, no close callback is attached and the cell is not
            // closed by this path.
            if(mainTweener != null)
                EventDelegate.Add(mainTweener.onFinished, () => { 
                    cell.CloseWindow(); });

            // Cells start inactive and are only shown when something activates them.
            cell.gameObject.SetActive(false);
        }

        #region &Event

        private void _RegisterEvents()
        {
            WindowEventManager.RegisterEvent<CharacterDiedWindowEvent>(_OnCharacterDied);
        }
        
        private void _UnregisterEvents()
        {
            WindowEventManager.UnregisterEvent<CharacterDiedWindowEvent>(_OnCharacterDied);
        }
        public void OnFinishTween(GameObject sender)
        {
            Debug.LogError(sender);
        }
        private void _OnCharacterDied(CharacterDiedWindowEvent actorDeadEvent)
        {
            
        }
        #endregion
    }
}
