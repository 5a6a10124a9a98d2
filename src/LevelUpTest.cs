/*
 * Builds a test scene for run experience: Start creates an experience model, sets up the
 * statistics and table singletons, and binds the model to a HUD and the statistics before
 * resetting experience. Update advances the model by frame time, and LateUpdate keeps the camera
 * level with the runner team along x.
 */
using UnityEngine;

using Telreto;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Content.Types;

public class LevelUpTest : MonoBehaviour {
    public Transform _map;
    public Camera _camera;
    public RunnerManager _runnerManager;
    public GameObject _hudObj;
    private RunGameExpModel _model;
    private RunnerProto _proto;

    void Start() {
        _model = new RunGameExpModel();
        _proto = Telreto.ProjectD.Content.Configs.RunTest.Kael;

        InGameStatistics.CreateInstance();
        InGameStatistics.Instance.Initialize();
        RunGameTableManager.CreateInstance();
        RunGameTableManager.Instance.LoadTables();

        var view = _hudObj.AddComponent<RunGameInfoHUDController>();
        view.BindDocument("_ExpModel", _model);

        InGameStatistics.Instance.BindInGameModels(_model, _runnerManager.RunnerTeamModel);
        // Runs after both bindings, so the HUD and statistics are already attached when experience
        // is reset.
        _model.ResetExp(null);
    }

    void LateUpdate() {
        var caneraTransform = _camera.transform;
        // Only x is copied from the team, so the camera keeps its own y and z.
        var localPoition = caneraTransform.localPosition;
        localPoition.x = _runnerManager.TeamTransform.localPosition.x;
        caneraTransform.localPosition = localPoition;
    }

    void Update() {
        _model.UpdateTime(Time.deltaTime);
    }
}
