/*
 * Scrolls the map camera sideways at a fixed speed per second, so that both sliders, bound with
 * the camera's starting local position, follow it.
 */
using Telreto;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Configs;
using UnityEngine;

public class MapPerformanceTest : MonoBehaviour
{
	public UnityEngine.Camera _mapCamera;
	public LandscapeSlider LandscapeSlider;
	public GroundSlider GroundSlider;
	public float _cameraMoveSpeed;

	void Start()
	{
		LandscapeSlider.BindCamera(_mapCamera, this._mapCamera.transform.localPosition);
		GroundSlider.BindCamera(_mapCamera, this._mapCamera.transform.localPosition);
	}

	private void Update()
	{
		if (null != _mapCamera)
		{
			// Translate defaults to local space, so this moves along the camera's own x axis.
			_mapCamera.transform.Translate(_cameraMoveSpeed * Time.deltaTime, 0.0f, 0.0f);
		}
	}
}
