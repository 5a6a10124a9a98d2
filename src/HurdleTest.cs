/*
 * Drives the hurdle and runner managers from the keyboard and GUI. Start creates the singletons,
 * adds a camera controller that tracks the runner team, and binds the hurdle manager to that
 * camera and team. Update places hurdles on the lanes in turn and raises attack events by key.
 * Pressing 1 adds a runner and starts the stage. The GUI starts and stops timed hurdle
 * regeneration with the set intervals.
 */
using System.Collections.Generic;
using Telreto;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Content.Types;
using UnityEngine;

public class HurdleTest : MonoBehaviour
{
	public HurdleManager _hurdleManager;
	public RunnerManager _runnerManager;
	public Camera _camera;

	List<int> _lines;
	int _curIndex = 0;

	public float minInterval = 3.0f;
	public float maxInterval = 5.0f;

	private void Start()
	{
		_lines = new List<int> { 0, 1, 2 };
		_curIndex = 0;

		StaticSingleton<InGameStatistics>.CreateInstance();

		StaticSingleton<RunGameTableManager>.CreateInstance();
		StaticSingleton<RunGameTableManager>.Instance.LoadTables();

		// A hurdle that hits the leading runner counts an achievement step.
		StaticSingleton<Telreto.ProjectD.Content.Supervisor.GameServiceSupervisor>.CreateInstance();

		RunCameraController cameraController = _camera.gameObject.AddComponent<RunCameraController>();
		cameraController.BindTrackingTarget(_runnerManager.TeamTransform);
		
		_hurdleManager.BindCamera(_camera);
		// Both bindings use the same team transform that the camera tracks.
		_hurdleManager.BindTeamTransform(_runnerManager.TeamTransform);
	}

	void Update () {
		if (Input.GetKeyDown(KeyCode.Space))
		{
			_hurdleManager.AddHurdle(_lines[_curIndex]);
			_curIndex++;
			// The modulo wraps the lane index: after lane 2, index 3 becomes 0, so lanes go 0, 1,
			// 2, 0.
			_curIndex %= _lines.Count;
		}

		if (Input.GetKeyDown(KeyCode.LeftBracket))
		{
			Telreto.ProjectD.ObjectEventManager.RaiseEvent(new RunnerAttackObjectEvent(AttackType.SKILL));
		}

		if (Input.GetKeyDown(KeyCode.RightBracket))
		{
			Telreto.ProjectD.ObjectEventManager.RaiseEvent(new RunnerAttackObjectEvent(AttackType.DEFAULT));
		}

		if (Input.GetKeyDown(KeyCode.W))
		{
			Telreto.ProjectD.ObjectEventManager.RaiseEvent(new RunnerAttackObjectEvent(AttackType.UP));
		}

		if (Input.GetKeyDown(KeyCode.S))
		{
			Telreto.ProjectD.ObjectEventManager.RaiseEvent(new RunnerAttackObjectEvent(AttackType.DOWN));
		}

		if (Input.GetKeyDown(KeyCode.Alpha1))
		{
			_runnerManager.AddRunner(Telreto.ProjectD.Content.Configs.RunTest.Kael);
			_runnerManager.StartMove();
			_runnerManager.BeginStage(10000, null);
		}

	}

	private void OnGUI()
	{
		GUILayout.Box(string.Format("MinInterval:{0}", this.minInterval));
		GUILayout.Box(string.Format("MaxInterval:{0}", this.maxInterval));
		
		if (GUILayout.Button("StartRegen"))
		{
			// Regeneration uses the current interval fields, which the GUI only displays; they are
			// set in the inspector.
			_hurdleManager.StartRegenHurdle(this.minInterval, this.maxInterval);
		}

		if (GUILayout.Button("StopRegen"))
		{
			_hurdleManager.StopRegenHurdle();
		}
	}
}
