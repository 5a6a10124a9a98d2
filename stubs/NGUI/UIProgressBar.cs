// Stands in for NGUI (the project's modified copy): UIProgressBar. A bar keeps a value in 0..1
// (snapped to numberOfSteps when there are more than one) and shows it on its foreground widget: a
// filled sprite's fill amount, or any other widget's draw region, and the thumb's position along the
// bar. Changing the value runs onChange with UIProgressBar.current set to the bar, while the bar is
// active; Start runs it once too. In this copy Start, Update, OnValidate and alpha are virtual and
// the widgets, value and dirty flag are protected, for the project's double progress bar.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
	public enum FillDirection
	{
		LeftToRight,
		RightToLeft,
		BottomToTop,
		TopToBottom,
	}

	public static UIProgressBar current;

	public Transform thumb;

	[SerializeField]
	protected UIWidget mBG;
	[SerializeField]
	protected UIWidget mFG;
	[SerializeField]
	protected float mValue = 1f;
	[SerializeField]
	protected FillDirection mFill = FillDirection.LeftToRight;

	[System.NonSerialized]
	protected bool mIsDirty = false;

	// 0 and 1 both mean a continuous value.
	public int numberOfSteps = 0;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	public UIWidget backgroundWidget
	{
		get { return mBG; }
	}

	public UIWidget foregroundWidget
	{
		get { return mFG; }
	}

	public float value
	{
		get
		{
			if (numberOfSteps > 1)
				return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return mValue;
		}
		set
		{
			float val = Mathf.Clamp01(value);
			if (mValue == val)
				return;

			float before = this.value;
			mValue = val;
			if (before == this.value)
				return;

			ForceUpdate();
			if (current == null && NGUITools.GetActive(this) && EventDelegate.IsValid(onChange))
			{
				current = this;
				EventDelegate.Execute(onChange);
				current = null;
			}
		}
	}

	// The foreground's alpha; setting it sets the foreground, background and thumb widgets, and a
	// widget whose alpha is 0.001 or less stops taking input (its collider is disabled).
	public virtual float alpha
	{
		get
		{
			if (mFG != null)
				return mFG.alpha;
			if (mBG != null)
				return mBG.alpha;
			return 1f;
		}
		set
		{
			_SetWidgetAlpha(mFG, value);
			_SetWidgetAlpha(mBG, value);
			if (thumb != null)
				_SetWidgetAlpha(thumb.GetComponent<UIWidget>(), value);
		}
	}

	private static void _SetWidgetAlpha(UIWidget widget, float alpha)
	{
		if (widget == null)
			return;

		widget.alpha = alpha;
		Collider collider = widget.GetComponent<Collider>();
		if (collider != null)
		{
			collider.enabled = widget.alpha > 0.001f;
			return;
		}
		Collider2D collider2d = widget.GetComponent<Collider2D>();
		if (collider2d != null)
			collider2d.enabled = widget.alpha > 0.001f;
	}

	protected bool isHorizontal
	{
		get { return mFill == FillDirection.LeftToRight || mFill == FillDirection.RightToLeft; }
	}

	protected bool isInverted
	{
		get { return mFill == FillDirection.RightToLeft || mFill == FillDirection.TopToBottom; }
	}

	protected virtual void Start()
	{
		Upgrade();

		if (mBG != null)
			mBG.autoResizeBoxCollider = true;
		OnStart();

		if (current == null)
		{
			current = this;
			EventDelegate.Execute(onChange);
			current = null;
		}

		ForceUpdate();
	}

	// Hook for a subclass to bring old settings up to date; there are none here.
	protected virtual void Upgrade()
	{
	}

	// Hook for a subclass to set itself up at Start.
	protected virtual void OnStart()
	{
	}

	protected virtual void Update()
	{
		if (mIsDirty)
			ForceUpdate();
	}

	// Unity sends it from the editor only, so it never runs here; the double progress bar overrides it.
	protected virtual void OnValidate()
	{
	}

	public virtual void ForceUpdate()
	{
		mIsDirty = false;
		float val = value;

		if (mFG != null)
		{
			UIBasicSprite sprite = mFG as UIBasicSprite;
			if (sprite != null && sprite.type == UIBasicSprite.Type.Filled)
			{
				// A straight fill follows the bar's direction; a radial fill keeps its own.
				if (sprite.fillDirection == UIBasicSprite.FillDirection.Horizontal || sprite.fillDirection == UIBasicSprite.FillDirection.Vertical)
				{
					sprite.fillDirection = isHorizontal ? UIBasicSprite.FillDirection.Horizontal : UIBasicSprite.FillDirection.Vertical;
					sprite.invert = isInverted;
				}
				sprite.fillAmount = val;
			}
			else
			{
				if (isHorizontal)
					mFG.drawRegion = isInverted ? new Vector4(1f - val, 0f, 1f, 1f) : new Vector4(0f, 0f, val, 1f);
				else
					mFG.drawRegion = isInverted ? new Vector4(0f, 1f - val, 1f, 1f) : new Vector4(0f, 0f, 1f, val);
				mFG.enabled = val > 0.001f;
			}
		}

		if (thumb != null && (mFG != null || mBG != null))
		{
			// The thumb runs along the middle line of the foreground (else the background), inset
			// by its border.
			UIWidget widget = (mFG != null) ? mFG : mBG;
			Vector3[] corners = widget.localCorners;
			Vector4 b = widget.border;
			corners[0].x += b.x;
			corners[1].x += b.x;
			corners[2].x -= b.z;
			corners[3].x -= b.z;
			corners[0].y += b.y;
			corners[1].y -= b.w;
			corners[2].y -= b.w;
			corners[3].y += b.y;
			Transform t = widget.cachedTransform;
			for (int i = 0; i < 4; ++i)
				corners[i] = t.TransformPoint(corners[i]);

			float f = isInverted ? 1f - val : val;
			if (isHorizontal)
			{
				Vector3 left = Vector3.Lerp(corners[0], corners[1], 0.5f);
				Vector3 right = Vector3.Lerp(corners[2], corners[3], 0.5f);
				SetThumbPosition(Vector3.Lerp(left, right, f));
			}
			else
			{
				Vector3 bottom = Vector3.Lerp(corners[0], corners[3], 0.5f);
				Vector3 top = Vector3.Lerp(corners[1], corners[2], 0.5f);
				SetThumbPosition(Vector3.Lerp(bottom, top, f));
			}
		}
	}

	protected void SetThumbPosition(Vector3 worldPos)
	{
		thumb.position = worldPos;
	}
}
