/*
 * Shows recent runner attack events as debug text and has a button that switches the control type.
 * Start creates the config and event manager singletons before registering the attack handler,
 * OnDestroy removes that handler, and Update pumps the event manager each frame.
 */
using System.Collections.Generic;
using Telreto;
using Telreto.ProjectD;
using Telreto.ProjectD.Content.Configs;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Types;
using UnityEngine;

public class GestureInputTest : MonoBehaviour {
	private bool isButtonControl = false;

	private Queue<string> _debugTxtQueue = new Queue<string>();
	
	void Start()
	{
		StaticSingleton<AppConfig>.CreateInstance();
		BehaviourSingleton<ObjectEventManager>.CreateInstance();
		ObjectEventManager.RegisterEvent<RunnerAttackObjectEvent>(_OnRunnerAttacked);

		StaticSingleton<RunGameTableManager>.CreateInstance();
		StaticSingleton<RunGameTableManager>.Instance.LoadTables();
	}

	void OnDestroy()
	{
		ObjectEventManager.UnregisterEvent<RunnerAttackObjectEvent>(_OnRunnerAttacked);
	}

	void Update()
	{
		BehaviourSingleton<ObjectEventManager>.Instance.PumpEvents(5);
	}

	private void _OnRunnerAttacked(RunnerAttackObjectEvent ev)
	{
		_AddDebugText(ev.AttackType.ToString());
	}

	private void _AddDebugText(string txt)
	{
		_debugTxtQueue.Enqueue(txt);
		// Keeps only the last 10 entries: the 11th enqueue drops the oldest.
		if (_debugTxtQueue.Count > 10)
		{
			_debugTxtQueue.Dequeue();
		}
	}
	
	void OnGUI()
	{
		if (GUILayout.Button("ControlTypeChange"))
		{
			this.isButtonControl = !this.isButtonControl;
			// The event carries the toggled value, so after the first click listeners receive
			// true.
			ObjectEventManager.RaiseEvent(new ControlTypeChangeObjectEvent(this.isButtonControl));
		}
		
		foreach (var txt in this._debugTxtQueue)
		{
			GUILayout.Box(txt);
		}
	}
}
