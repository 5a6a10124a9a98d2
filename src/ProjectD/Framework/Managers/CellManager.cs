/*
 * Builds a list of UI cells by cloning a hidden source cell into a container and adding a
 * WindowController subtype to each clone, and tracks the cells in creation order. BindContainer
 * and BindSourceCell must both be called before any AddCell, because _AddCell clones from the
 * bound source into the bound container. Cells are removed by destroying their GameObjects
 * immediately. Index lookups work against the same ordered list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Telreto.ProjectD.Framework.Controllers;

namespace Telreto.ProjectD.Framework.Managers
{
	public class CellManager : BaseManager
	{
		//================================================================
		// Variables
		//================================================================
		//----------------------------------------------------------------
		// Private

		private Transform				_containerTransform			= null;
		/// <summary>
		/// Template for new cells; it is deactivated in BindSourceCell.
		/// </summary>
		private Transform				_srcCellTransform			= null;

		/// <summary>
		/// Cells in creation order; the list index is the cell index used by the lookup methods.
		/// </summary>
		private List<WindowController>	_totalCellControllers		= new List<WindowController>();

		//----------------------------------------------------------------
		// public
		public int						CellCount					{ get { return _totalCellControllers.Count; } }

		//================================================================
		// BindFunctions
		//================================================================

		public		void					BindContainer(UIWidgetContainer container)
		{
			_containerTransform = container.transform;
		}

		public		void					BindSourceCell(UIWidget srcCell)
		{
			// The source stays hidden so only its clones appear.
			srcCell.gameObject.SetActive(false);
			_srcCellTransform = srcCell.transform;
		}

		//================================================================
		// Cell 
		//================================================================
		public	void		RemoveAllCells()
		{
			// Removes from the end each time so no list entries shift, and stops when the list is
			// empty.
			while (_totalCellControllers.Count != 0)
			{
				TryRemoveCell(_totalCellControllers[_totalCellControllers.Count - 1]);
			}
		}

		public	bool		TryRemoveCell(WindowController cellController)
		{
			if (_totalCellControllers.Remove(cellController) == false)
			{
				return false;
			}

			// The cell is destroyed immediately, so it is gone before the call returns. A
			// controller not in the list is left untouched and the call returns false.
			GameObject.DestroyImmediate(cellController.gameObject);

			return true;
		}

		//----------------------------------------------------------------
		// Add
		//----------------------------------------------------------------
		private		T		_AddCell<T>(Transform srcCellTransform) where T : WindowController
		{
			Transform cellTransform = CloningHelper.Clone(_containerTransform, srcCellTransform);
			GameObject cellObj = cellTransform.gameObject;
			// The source was deactivated in BindSourceCell, so each clone is switched on here.
			cellObj.SetActive(true);

			T cellController = cellObj.AddComponent<T>();
			_totalCellControllers.Add(cellController);

			return cellController;
		}

		public		T		AddCell<T>() where T : WindowController
		{
			return _AddCell<T>(_srcCellTransform);
		}

		public		T		AddCell<T>(string docName, Document newDoc) where T : WindowController
		{
			T result = _AddCell<T>(_srcCellTransform);
			// The document is bound only after the controller is added and registered.
			result.BindDocument(docName, newDoc);
			return result;
		}

		//----------------------------------------------------------------
		// Try Get
		//----------------------------------------------------------------
		public		bool			TryGetSafeCellIndex(int inIndex, out int outIndex)
		{
			// Clamps out-of-range input and returns false. With 5 cells, -2 gives 0 and 7 gives 4;
			// with no cells, any index of 0 or more gives -1.
			if (inIndex < 0)
			{
				outIndex = 0;
				return false;
			}
			else if (inIndex >= _totalCellControllers.Count)
			{
				outIndex = _totalCellControllers.Count - 1;
				return false;
			}

			outIndex = inIndex;
			return true;
		}

		public		bool			TryGetCellTransformAt(int index, out Transform outTransform)
		{
			// Indexes the list directly, so the index must lie within 0 to CellCount - 1.
			outTransform = _totalCellControllers[index].transform;
			return true;
		}

		public		bool			TryGetCellIndexAt(Transform transform, out int index)
		{
			// Linear scan in creation order; it gives -1 and false when no cell has that
			// transform.
			int totalCount = _totalCellControllers.Count;
			for (int i = 0; i < totalCount; i++)
			{
				if (transform == _totalCellControllers[i].transform)
				{
					index = i;
					return true;
				}
			}

			index = -1;
			return false;
		}

		public		bool			TryGetLastCellController(out WindowController outCellController)
		{
			outCellController = null;
			int cellCount = CellCount;

			// With no cells, outCellController stays null and the call returns false.
			if (cellCount == 0)
			{
				return false;
			}

			outCellController = _totalCellControllers[cellCount - 1];
			return true;
		}
	}
}
