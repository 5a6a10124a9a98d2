/*
 * Minimal scene bootstrap for runner tests: Start creates the in-game statistics singleton and the
 * table manager and loads the tables, while the map, camera and RunnerManager are assigned in the
 * Inspector.
 */
using UnityEngine;
using Telreto;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Content.Tables;
using Telreto.ProjectD.Content.Views;

public class RunnerTest : MonoBehaviour
{
	public Transform _map;
	public Camera _camera;
    public RunnerManager _runnerManager;
    
    //-----------------------------------------------------
    // Unity
    //-----------------------------------------------------
    #region Unity
	private void Start()
	{
        // Statistics are only created here, not initialized.
        StaticSingleton<InGameStatistics>.CreateInstance();

        StaticSingleton<RunGameTableManager>.CreateInstance();
        StaticSingleton<RunGameTableManager>.Instance.LoadTables();
    }

    private void Update()
    {

    }
    #endregion
}
