/*
 * Controls one cell of a runner list. It binds an out-game runner model to the cell's views and
 * toggles the model's selected state. It recenters the list on this cell through a UICenterOnChild
 * found on the same object at awake.
 */
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework.Controllers;

namespace Telreto.ProjectD.Content.Controllers {
    public class OutGameRunnerCellController : WindowController {
        private OutGameRunnerModel _runnerModel;

        private UICenterOnChild _centerOnChild;

        protected override void _OnAwake() {
            _centerOnChild = base.GetComponent<UICenterOnChild>();
        }

        public void SetRunnerModel(OutGameRunnerModel model) {
            _runnerModel = model;
            base.BindDocument("_RunnerModel", _runnerModel);
        }

        public void OnSelectCell() {
            base.BindDocument("_RunnerModel", _runnerModel);
            // SetRunnerModel must have run first. Selecting rebinds the model before marking it
            // selected.
            _runnerModel.SetSelectState(true);
        }

        public void OnReleaseCell() {
            _runnerModel.SetSelectState(false);
        }

        public void OnCenterOnChild() {
            _centerOnChild.Recenter();
        }
    }
}
