/*
 * Tests a map swap hidden behind a fade. Start creates the resource, table, config and statistics
 * singletons and binds the sliders to the world camera, including those under the current map.
 * Update keeps the fader's x on the camera's x. Space adds a runner and moves it to a new sorting
 * layer. The left bracket starts a coroutine that fades in, replaces the map while the screen is
 * covered, and fades back out.
 */
using Telreto;
using Telreto.ProjectD;
using Telreto.ProjectD.Content.Configs;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Configs;
using Telreto.UI;
using UnityEngine;

public class FadeOutTest : MonoBehaviour {
	[SerializeField]
	private RunnerManager _manager;

	[SerializeField]
	private UnityEngine.Camera _worldCam;

	[SerializeField]
	private GroundSlider _groundSlider;

	[SerializeField]
	private LandscapeSlider _landscapeSlider;

	[SerializeField]
	private Transform _mapRoot;

	[SerializeField]
	private Transform _map;

	[SerializeField]
	private MRTweener _fader;

	void Start()
	{
		_groundSlider.BindCamera(_worldCam);
		_landscapeSlider.BindCamera(_worldCam);
		
		BehaviourSingleton<ResourceManager>.CreateInstance();
		StaticSingleton<RunGameTableManager>.CreateInstance();
		StaticSingleton<RunGameTableManager>.Instance.LoadTables();

		StaticSingleton<AppConfig>.CreateInstance();

		StaticSingleton<InGameStatistics>.CreateInstance();
		StaticSingleton<InGameStatistics>.Instance.Initialize();
		
		// The fader starts hidden; the swap coroutine activates it before playing the tween.
		_fader.gameObject.SetActive(false);

		GroundSlider groundSlider = _map.GetComponentInChildren<GroundSlider>();
		if (null != groundSlider)
		{
			groundSlider.BindCamera(_worldCam);
		}

		LandscapeSlider landscapeSlider = _map.GetComponentInChildren<LandscapeSlider>();
		if (null != landscapeSlider)
		{
			landscapeSlider.BindCamera(_worldCam);
		}
	}

	void Update ()
	{
		var fadeLocalPos = _fader.transform.localPosition;
		// Only x is copied, so the fader slides with the camera while keeping its own y and z.
		fadeLocalPos.x = _worldCam.transform.localPosition.x;
		_fader.transform.localPosition = fadeLocalPos;

		if (Input.GetKeyDown(KeyCode.Space))
		{
			_manager.AddRunner(RunTest.Kael);
			_ChangeLayer(_manager.TeamTransform, "CharacterHighlight");
		}

		if (Input.GetKeyDown(KeyCode.LeftBracket))
		{
			StartCoroutine(_OnChageMap());
		}

		if (Input.GetKeyDown(KeyCode.RightBracket))
		{
		}
	}

	System.Collections.IEnumerator _OnChageMap()
	{
		_fader.gameObject.SetActive(true);
		_fader.PlayForward();
		yield return new WaitForSeconds(2.0f);
		
		GameObject mapPrefab;
		// If the prefab does not load, the old map stays and the fade still reverses after the
		// later wait.
		if (BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab("World/Maps/deepforest_map_01", out mapPrefab))
		{
			Transform mapTransform = CloningHelper.Clone(_mapRoot, mapPrefab.transform);
			if (null != mapTransform)
			{
				Transform camera = mapTransform.Find("Camera");
				if (null != camera)
				{
					// The world camera takes the place of the new map's own Camera node, which is
					// then removed so the cloned map does not bring a second camera.
					_worldCam.transform.parent = camera.parent;
					DestroyImmediate(camera.gameObject);
				}
				DestroyImmediate(_map.gameObject);
				_map = mapTransform;

				GroundSlider groundSlider = mapTransform.GetComponentInChildren<GroundSlider>();
				if (null != groundSlider)
				{
					groundSlider.BindCamera(_worldCam);	
				}

				LandscapeSlider landscapeSlider = mapTransform.GetComponentInChildren<LandscapeSlider>();
				if (null != landscapeSlider)
				{
					landscapeSlider.BindCamera(_worldCam);	
				}
			}
		}
		
		yield return new WaitForSeconds(4.0f);
		_fader.PlayReverse();
	}

	private void _ChangeLayer(Transform targetTransform, string layerName)
	{
		// The true argument includes inactive children, so hidden runner parts also get the new
		// layer.
		var setters = targetTransform.GetComponentsInChildren<SortingLayerSetter>(true);
		foreach (var toChange in setters)
		{
			toChange.SortingLayerName = layerName;
		}
	}
}
