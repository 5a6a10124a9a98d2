/*
 * Sets up a test scene. Start raises the camera focus to the height of grid row 1 and loads a
 * fixed test map, and the map camera follows that focus only if the load succeeds. OnGUI shows a
 * single button that stops the EnemyManager's regen while it runs.
 */
using Telreto.ProjectD.Content.Helpers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Views;
using UnityEngine;

[RequireComponent(typeof (Telreto.ProjectD.Content.TestMapLoader))]
public class EnemyTest : MonoBehaviour 
{
    [SerializeField]
    private Transform _cameraFocus;

    [SerializeField]
    private Transform _enemyTarget;

    [SerializeField]
    private EnemyManager _manager;

    private Telreto.ProjectD.Content.TestMapLoader _testMapLoader;
    private float _speed = 3f;

    private void Start()
    {
        // Only the y component changes, so the focus keeps the x and z it was placed at in the
        // scene.
        var pos = _cameraFocus.localPosition;
        pos.y = GridHelper.ConvertCoordYToPositionY(1);
        _cameraFocus.localPosition = pos;

        _testMapLoader = this.GetComponent<Telreto.ProjectD.Content.TestMapLoader>();
        // If the map fails to load, the map camera is never told to follow the focus.
        if(_testMapLoader.TryLoadTestMap("World/Maps/pav_map_01") == true)
        {
            _testMapLoader.MapCamera.Focus(_cameraFocus);
        }
    }

    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.LeftBracket) == true)
        {
            _speed -= 0.5f;
            _speed = Mathf.Max(0f, _speed);
        }

        if(Input.GetKeyDown(KeyCode.RightBracket) == true)
        {
            _speed += 0.5f;
        }
    }

    private void OnGUI()
    {
        // With no manager assigned, no button is drawn.
        if(_manager == null)
        {
            return;
        }

        // Start and Stop share one rectangle, so only one of them shows at a time, depending on
        // IsRegenStart.
        if(_manager.IsRegenStart == false)
        {
            if(GUI.Button(new Rect(10, 50, 200, 30), "Start") == true)
            {
                Debug.LogError("EnemyPatternGenerator 삭제됨.");
            }
        }
        else
        {
            if(GUI.Button(new Rect(10, 50, 200, 30), "Stop") == true)
            {
                _manager.StopRegen();
            }
        }
    }
}
