/*
 * Links a cell list with a centering component so a cell can be brought to the center by index. It
 * can also build a row of indicator dots, one per cell, that mark which cell is centered.
 * TryBindCellManager must succeed first, because BindScroll and TrySetCenterCellIndex read
 * _cellManager, and centering uses _centerOnChild. The dots are updated only once BindScroll has
 * run.
 */
using UnityEngine;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;

namespace Telreto.ProjectD.Framework.Controllers
{
    public class SlideController : BaseBehaviour
    {
        CellManager _cellManager;
        UICenterOnChild _centerOnChild;

        CellManager _scrollCellManager;

        List<SlideScrollButton> _totalSlideScrollButton = new List<SlideScrollButton>();

        /// <summary>
        /// One indicator dot: its cell controller, the sprite shown when selected and the sprite
        /// shown otherwise.
        /// </summary>
        struct SlideScrollButton
        {
            public WindowController SlideScrollButtonController;
            public UISprite SelectedCircle;
            public UISprite DeselectedCircle;
        }

        public bool TryBindCellManager(CellManager cellManager)
        {
            // Binding fails and changes nothing when the cell manager's object has no
            // UICenterOnChild.
            UICenterOnChild centerOnChild = cellManager.GetComponent<UICenterOnChild>();
            if (centerOnChild == null)
                return false;

            _centerOnChild = centerOnChild;

            _cellManager = cellManager;
            
            return true;
        }

        public void BindScroll(UITable scrollTable, UIWidget scrollCell)
        {
            CellManager scrollCellManager = GetOrAddComponent<CellManager>(scrollTable);
            scrollCellManager.BindSourceCell(scrollCell);
            scrollCellManager.BindContainer(scrollTable);
            // Existing dots are removed so rebinding does not duplicate them, and the button
            // list is cleared with them.
            scrollCellManager.RemoveAllCells();
            _totalSlideScrollButton.Clear();
            
            _scrollCellManager = scrollCellManager;

            // Only the first dot starts selected; all later ones start deselected.
            bool selected = true;

            for (int i = 0; i < _cellManager.CellCount; i++)
            {
                var scrollCell_Ctrl = _scrollCellManager.AddCell<WindowController>();

                UISprite selectedCircle;
                // A cell missing either sprite ends the build early: earlier dots remain and the
                // table is not repositioned.
                if (scrollCell_Ctrl.TryFindFirstUIView("_PartyScroll", "Selected", out selectedCircle) == false)
                    return;

                UISprite deselectedCircle;
                if (scrollCell_Ctrl.TryFindFirstUIView("_PartyScroll", "Deselected", out deselectedCircle) == false)
                    return;

                SlideScrollButton slideScrollBtn;
                slideScrollBtn.SlideScrollButtonController = scrollCell_Ctrl;
                slideScrollBtn.SelectedCircle = selectedCircle;
                slideScrollBtn.DeselectedCircle = deselectedCircle;

                selectedCircle.gameObject.SetActive(selected);
                deselectedCircle.gameObject.SetActive(!selected);
                selected = false;

                _totalSlideScrollButton.Add(slideScrollBtn);
            }

            scrollTable.Reposition();
        }

        public bool TrySetCenterCellIndex(int inCellIndex, out int outCellIndex)
        {
            // The requested index is replaced by a valid one from the cell manager, and the caller
            // gets back the index actually used.
            if (_cellManager.TryGetSafeCellIndex(inCellIndex, out outCellIndex) == false)
                return false;

            Transform centerTransform;
            if (_cellManager.TryGetCellTransformAt(outCellIndex, out centerTransform) == false)
                return false;

            _centerOnChild.CenterOn(centerTransform);

            if (_scrollCellManager != null)
            {
                // Dot i corresponds to cell i because dots were created in cell order; only the
                // centered one shows its selected sprite.
                for (int i = 0; i < _totalSlideScrollButton.Count; i++)
                {
                    if (i == outCellIndex)
                    {
                        _totalSlideScrollButton[i].SelectedCircle.gameObject.SetActive(true);
                        _totalSlideScrollButton[i].DeselectedCircle.gameObject.SetActive(false);
                    }
                    else
                    {
                        _totalSlideScrollButton[i].SelectedCircle.gameObject.SetActive(false);
                        _totalSlideScrollButton[i].DeselectedCircle.gameObject.SetActive(true);
                    }
                }
            }
            return true;
        }
    }
}
