/*
 * Drives a test runner across a three-lane grid and spawns coin drops near it. Update spawns coins
 * first, either on Z or on a random timer, and then moves the character. Spawns therefore use the
 * target point from the previous frame. Arrow or WASD presses change the horizontal speed in steps
 * and pick a lane that the character eases toward. The GUI shows the speed and toggles automatic
 * spawning.
 */
using Telreto;
using Telreto.ProjectD;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Helpers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Views;
using UnityEngine;

public class DropTestCharacter : MonoBehaviour {
	public DropManager DropManager;
	public RunnerView RunnerView;
	public float xSpeed;
	public float ySpeed = 10;
	
	/// <summary>
	/// Lane index, kept in 0..2 by the clamps in the movement code; it starts at 1 to match the
	/// grid row used in Start.
	/// </summary>
	private int _curYGrid = 1;
	/// <summary>
	/// Target point: its x advances by the same amount as the character each frame, and its y jumps
	/// straight to the chosen lane.
	/// </summary>
	private Vector3 _nextMovePos = Vector3.zero;
	private Vector3 _newPos = Vector3.zero;

	public int CoinMakeMinCount = 1;
	public int CoinMakeMaxCount = 10;
	public float CoinMakeMinInterval = 0.6f;
	public float CoinMakeMaxInterval = 1.5f;

	private bool _AutoMakeCoin = true;
	private float _remainCoinMakeInterval;

	public UnityEngine.Camera MapCam;
	public Vector3 CamDelta;

	private Telreto.ProjectD.Content.Controllers.RunnerTeamController _tmpRunnerTeamController;

	void Start () {
		RunnerView.TryPrepare("bone_hero_024_oliver_01", Vector3.one, "human_onehanded_", null);
		RunnerView.SyncLoad();
		RunnerView.ChangeDirection(right: true);
		RunnerView.StartMoving();
		_nextMovePos = GridHelper.ConvertCoordToVecor3(-2, 1);
		_newPos = _nextMovePos;
		this.transform.localPosition = _nextMovePos;
		_curYGrid = 1;
	}

	void Update () {
		_TestCoinGenUpdate();
		_TestCharMovement();
	}
	
	void OnGUI()
	{
		GUILayout.Box(string.Format("SPEED:{0}", xSpeed));
		_AutoMakeCoin = GUILayout.Toggle(_AutoMakeCoin, "AUTO COIN MAKE");
		GUILayout.Box(string.Format("PRESS 'Z' TO MAKE COIN"));
		GUILayout.Box(string.Format("좌우 방향키로 속도 변경"));
	}

	private void _TestCharMovement()
	{
		if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D))
		{
			xSpeed += 2.5f;
		}

		if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A))
		{
			xSpeed -= 2.5f;
		}

		if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W))
		{
			_curYGrid = Mathf.Clamp(_curYGrid + 1, 0, 2);
			var newY = GridHelper.ConvertCoordYToPositionY(_curYGrid);
			_nextMovePos.y = newY;
		}
		
		if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.S))
		{
			_curYGrid = Mathf.Clamp(_curYGrid - 1, 0, 2);
			var newY = GridHelper.ConvertCoordYToPositionY(_curYGrid);
			_nextMovePos.y = newY;
		}
		
		_nextMovePos.x += Time.deltaTime * xSpeed;

		var currPos = this.transform.localPosition;
		
		_newPos.x = currPos.x += Time.deltaTime * xSpeed;
		// The lerp factor is ySpeed times frame time: ySpeed 10 at 60 fps gives about 0.17, so
		// each frame closes about a sixth of the remaining gap, and Lerp clamps it at 1 so slow
		// frames snap.
		_newPos.y = Mathf.Lerp(currPos.y, _nextMovePos.y, ySpeed * Time.deltaTime);

		this.transform.localPosition = _newPos;
		
		if (MapCam != null)
			MapCam.transform.position = CamDelta + new Vector3(_newPos.x, 0.0f, 0.0f);
	}

	private void _TestCoinGenUpdate()
	{
		if (Input.GetKeyDown(KeyCode.Z))
		{
			// The int overload of Random.Range excludes its upper bound, hence the +1: with 1 and
			// 10 the count is 1 to 10.
			var coinGenCount = UnityEngine.Random.Range(CoinMakeMinCount, CoinMakeMaxCount + 1);
			for (int i = 0; i < coinGenCount; i++)
			{
				ObjectEventManager.RaiseEvent(new EnemyDiedObjectEvent("goblin", _nextMovePos));
			}
		}

		if (false == _AutoMakeCoin)
		{
			return;
		}

		if (0 == xSpeed)
		{
			return;
		}

		// The timer starts at 0 and only counts down while auto spawning is on and speed is
		// nonzero, since the returns above skip the decrement.
		if (_remainCoinMakeInterval < 0.0f)
		{
			var coinGenCount = UnityEngine.Random.Range(CoinMakeMinCount, CoinMakeMaxCount + 1);
			for (int i = 0; i < coinGenCount; i++)
			{
				ObjectEventManager.RaiseEvent(new EnemyDiedObjectEvent("goblin", _nextMovePos));
			}
			
			_remainCoinMakeInterval = UnityEngine.Random.Range(CoinMakeMinInterval, CoinMakeMaxInterval);
		}

		_remainCoinMakeInterval -= Time.deltaTime;
	}
}
