/*
 * Test harness for the result and store popups. Start sets up the singletons the popups read: it
 * creates and loads the tables, seeds statistics with 300 money and 1500 score, loads the user's
 * possessions and creates the game service supervisor. OnGUI then offers buttons, hidden behind a
 * toggle, that open popups by resource path through the serialized WindowManager.
 */
using UnityEngine;
using Telreto;
using Telreto.ProjectD;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Tables;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Content.Infos;
using Telreto.ProjectD.Content.Supervisor;

public class RunGameUITest : MonoBehaviour
{
	[SerializeField]
	private WindowManager WindowManager;

	private RunOutGameController _outGame;

    private bool showButton;

	/// <summary>
	/// Each singleton is created before its instance is used, with the table manager loaded first.
	/// </summary>
	private void Start()
	{
        StaticSingleton<RunGameTableManager>.CreateInstance();
        StaticSingleton<RunGameTableManager>.Instance.LoadTables();

        StaticSingleton<InGameStatistics>.CreateInstance();
        StaticSingleton<InGameStatistics>.Instance.Initialize();
        StaticSingleton<InGameStatistics>.Instance.AddMoney(300);
        StaticSingleton<InGameStatistics>.Instance.AddScore(1500);

        BehaviourSingleton<RunnerOutGameInfo>.CreateInstance();
        BehaviourSingleton<RunnerOutGameInfo>.Instance.LoadUserPossession();

        StaticSingleton<GameServiceSupervisor>.CreateInstance();
	}

	//-----------------------------------------------------
	// Window
	//-----------------------------------------------------
	#region Window

	private void _OpenClearPopup(bool isClear, bool newScore)
	{
		// Opens the result popup with fixed test models; of the two flags, only isClear reaches
		// the popup.
		RunGameResultPopupController controller;
		if (WindowManager.TryOpenWindow<RunGameResultPopupController>(
			"RunGame/UI/Popups/GameResultPopup",
			out controller
		))
		{
			RunGameEndModel endModel = new RunGameEndModel(
				100,
				1000,
				100,
				100f+1023f
				);
			var expModel = new RunGameExpModel();
			// The exp model is reset with null and then raised by 1000 before it is shown; the
			// level-up outputs are not used.
			expModel.ResetExp(null);
			
			bool isNewLv = false;
			int replayLv = 0;
			expModel.AddExpDelta(1000f, out isNewLv, out replayLv);
			
			controller.StartShowResult(isClear, endModel, expModel, RunGameMode.NORMAL);
		}
	}

	private void _OpenIAP()
	{
		InAppStorePopupController controller;
		if (WindowManager.TryOpenWindow<InAppStorePopupController>(
			"RunGame/UI/Popups/InAppStorePopup",
			out controller
			))
		{
		}
	}

    private void _OpenAPStroe()
    {
        ApStorePopupController controller;
        if (WindowManager.TryOpenWindow<ApStorePopupController>(
            "RunGame/UI/Popups/ApStorePopup",
            out controller
            ))
        {
        }
    }

	private void _OpenOutGame()
	{
		// The opened controller is written straight into the _outGame field.
		if(!WindowManager.TryOpenWindow<RunOutGameController>(
		   "RunGame/UI/Popups/RunOutGame",
		   out _outGame
		   ))
		{
			return;
		}
	}

	public void _OpenTeamView()
	{
		TeamViewPopupController controller;
		if (WindowManager.TryOpenWindow<TeamViewPopupController>(
			"RunGame/UI/Popups/TeamViewPopup",
			out controller
		))
		{
			// Hands the popup this test's WindowManager.
			controller.BindWindowManager(WindowManager);
		}
	}

	private void _OnCloseButton(WindowController controller)
	{
		controller.CloseWindow();
	}

	#endregion

	//-----------------------------------------------------
	// OnGUI
	//-----------------------------------------------------
	#region OnGUI
	private void OnGUI()
	{
        if (GUILayout.Button("toggle buttons"))
        {
            // Flips the flag; it starts false, so only the toggle button shows until it is
            // pressed.
            showButton = showButton ? false : true;
        }

        if (!showButton)
            return; 

		if (GUILayout.Button("RunGameResult Clear:O NewScore:O"))
		{
			_OpenClearPopup(true, true);
		}

		if (GUILayout.Button("RunGameResult Clear:X NewScore:X"))
		{
			_OpenClearPopup(false, false);
		}

        // Opens the same AP store path as _OpenAPStroe, directly inline.
        if (GUILayout.Button("RunGame/UI/Popups/ApStorePopup"))
        {
            ApStorePopupController controller;
            if (WindowManager.TryOpenWindow<ApStorePopupController>(
                    "RunGame/UI/Popups/ApStorePopup",
                    out controller
                ))
            {
            }
        }
	}
	#endregion
}
