/*
 * Sets up a money-drop test: both sliders follow the world camera, and the statistics singleton is
 * created and initialized before its money-changed callback is hooked to the number label.
 * Pressing Space asks the drop manager for a money drop at the cursor's local position.
 */
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Framework;
using UnityEngine;

public class DropTestScene : MonoBehaviour
{
	[SerializeField]
	private DropManager _manager;

	[SerializeField]
	private SpriteNumLabel _spriteNumLabel;
	
	[SerializeField]
	private Camera _worldCam;

	[SerializeField]
	private GroundSlider _groundSlider;

	[SerializeField]
	private LandscapeSlider _landscapeSlider;

	[SerializeField]
	private GameObject _cursor;
	
	void Start()
	{
		_groundSlider.BindCamera(_worldCam);
		_landscapeSlider.BindCamera(_worldCam);
		Telreto.StaticSingleton<Telreto.ProjectD.Content.Singletons.InGameStatistics>.CreateInstance();
		Telreto.StaticSingleton<Telreto.ProjectD.Content.Singletons.InGameStatistics>.Instance.Initialize();
		Telreto.StaticSingleton<Telreto.ProjectD.Content.Singletons.InGameStatistics>.Instance.AddOnMoneyChanged(
			(totalMoney) =>
			{
				// Unity's overloaded null check is also true for a destroyed label, so late
				// callbacks do nothing.
				if (null != _spriteNumLabel)
					_spriteNumLabel.SetTweenNumber(totalMoney);
			});
	}
	
	void Update () {
		if (Input.GetKeyDown(KeyCode.Space))
		{
			if (null != _manager && null != _cursor)
			{
				_manager.MakeDropMoney(9, _cursor.transform.localPosition, 6.0f);
			}
		}
	}
}
