/*
 * A test behaviour that creates the config, table and object-event singletons in Awake and flips a
 * debug flag each time the backquote key is pressed.
 */
using UnityEngine;

using Telreto;
using Telreto.ProjectD;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;

using Telreto.ProjectD.Content.Infos;

public class SkillUITest : MonoBehaviour {

    private bool _showDebug = false;
    bool _flag =  false;

    void Awake()
    {
        StaticSingleton<AppConfig>.CreateInstance();
        BehaviourSingleton<TableManager>.CreateInstance();
        BehaviourSingleton<ObjectEventManager>.CreateInstance();
    }


	void Start () {
	}

	void Update () {

        // GetKeyDown is true only in the frame the key goes down, so holding the key toggles the
        // flag once.
        if (Input.GetKeyDown(KeyCode.BackQuote))
            _showDebug = !_showDebug;
    }
}
