/*
 * Shows a non-negative integer as a row of atlas sprites, one child UISprite per digit, with
 * optional prefix and suffix sprites. Awake gathers existing child sprites into a reusable pool
 * and hides them. Setting a number picks each digit's sprite name from a format string, grows the
 * pool when more digits are needed and hides the spare sprites. Child objects are renamed so that
 * the alphabetic sorting of the disabled UITable or UIGrid puts prefix, digits and suffix in
 * order. The layout is then repositioned by hand, and in grid mode the optional widget is resized
 * to fit.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using Telreto.UI;

[RequireComponent(typeof(UITable))]
[RequireComponent(typeof(UIGrid))]
[RequireComponent(typeof(MRTweener))]
public class SpriteNumLabel : UIView
{
	[SerializeField]
	public UIAtlas TargetAtlas;
	[SerializeField]
	private string _numSpriteNameFormat = "font_hud_number_{0}";
	[SerializeField]
	private string _prefixSpriteName = string.Empty;
	[SerializeField]
	private string _suffixSpriteName = string.Empty;
	[SerializeField]
	private int _spriteDepth;
	[SerializeField]
	private UIWidget _widget;

	public bool UsePrefixSprite;
	public bool UseSuffixSprite;
	/// <summary>
	/// Selects whether UITable or UIGrid is repositioned, and whether the widget bounds are
	/// recalculated.
	/// </summary>
	public bool UseTable = true;

	private int _curValue;
	private bool _isShown;
	private UITable _table;
	private UIGrid _grid;
	private MRTweener _cachedTweener;
	
	private UISprite _cachedPrefixSprite;
	private UISprite _cachedSuffixSprite;
	private List<UISprite> _cachedNumSprites = new List<UISprite>();
	private int _prevLength;
	private StringBuilder _strBuilder;

	public int Value {
		get {return _curValue;}
		set {_SetNumber(value);}
	}

	#region life cycle

	private void Awake() 
	{
		Initialize();
	}

	#endregion

	#region public method

	public void Initialize()
	{
		_table = GetComponent<UITable>();
        _table.sorting = UITable.Sorting.Alphabetic;
		// Both layouts are disabled so they don't reposition by themselves; _SetNumber calls
		// Reposition explicitly after the digits change.
		_table.enabled = false;

		_grid = GetComponent<UIGrid>();
		_grid.sorting = UIGrid.Sorting.Alphabetic;
		_grid.enabled = false;

		_cachedTweener = GetComponent<MRTweener>();

		_cachedNumSprites = new List<UISprite>();
		// Passing true includes inactive children, so sprites hidden earlier are reused rather
		// than duplicated.
		var existingSprites = transform.GetComponentsInChildren<UISprite>(true);
		if(existingSprites != null
			|| existingSprites.Length > 0
		)
		{
			for(int i = 0; i < existingSprites.Length; i++) {
				var sprite = existingSprites[i];
				if(sprite == _cachedPrefixSprite) {continue;}
				if(sprite == _cachedSuffixSprite) {continue;}
			
				_cachedNumSprites.Add(sprite);
			}

			SetEmpty();
		}
	}

	public void SetNumber(int number)
	{
		// A redraw is skipped only while a number is displayed; after SetEmpty the same value is
		// drawn again.
		if(_isShown && _curValue.Equals(number)) {
			return;
		}

		_SetNumber(number);
	}

	public void ForceSetNumber(int number)
	{
		_SetNumber(number);
	}

	public void SetEmpty()
	{
		_isShown = false;
		for(int i = 0; i < _cachedNumSprites.Count; i++)
		{
			_cachedNumSprites[i].gameObject.SetActive(false);
		}

		if(_cachedSuffixSprite != null)
		{
			_cachedSuffixSprite.gameObject.SetActive(false);
		}
	}

	public void SetTweenNumber(int number)
	{
		if(_cachedTweener != null)
		{
			// The tweener receives the currently stored value as the start and the new number as
			// the end, then restarts from its beginning.
			_cachedTweener.SetTweenNumLabel(this.Value, number);
			_cachedTweener.ResetToBeginning();
			_cachedTweener.PlayForward();
		}
	}

	#endregion
	
	#region private method
	private void _SetNumber(int number)
	{
		if(number < 0) {
			Debug.LogError("SPRITE_NUM_LABEL_NOT_SUPPORT_NEGATIVE_NUMBER");
			// Negative input is logged and clamped to 0, so -5 displays as 0.
			number = 0;
		}

		_curValue = number;
		_prevLength = 0;
		
		_CheckPrefixSprite();

		int startIndex = 1;
		var numberStr = Convert.ToString(number);
		var requiredExpectedLength = numberStr.Length;
		// This returns false only when no atlas is set; the value is still stored, but the sprites
		// are left unchanged.
		if(!_TryPrepareSprites(requiredExpectedLength)) {
			return;
		}
		_isShown = true;

		for(int i = 0; i < _cachedNumSprites.Count; i++)
		{
			var currentSprite = _cachedNumSprites[i];
			if(i < requiredExpectedLength)
			{
				// The character code minus 48 gives the digit, e.g. '7' is 55, giving 7.
				var currentDigit = Convert.ToInt32(numberStr[i]) - 48;
				var spriteNewName = string.Format(_numSpriteNameFormat, currentDigit);
				if(!currentSprite.spriteName.Equals(spriteNewName))
				{
					currentSprite.spriteName = spriteNewName;
				}
				currentSprite.MakePixelPerfect();
				if(currentSprite.depth != _spriteDepth)
				{
					currentSprite.depth = _spriteDepth;
				}
				// Digits are named from index 1, e.g. SPRITE:1, SPRITE:2, which falls between the
				// prefix SPRITE:0 and the suffix SPRITE:9999.
				currentSprite.gameObject.name = _GetSpriteName(startIndex + i);
				currentSprite.gameObject.SetActive(true);
			}
			else
			{
				// disable sprite
				currentSprite.gameObject.SetActive(false);
			}
		}

		_CheckSuffixSprite();

		// The layout is repositioned and bounds recalculated only when this differs from the
		// stored previous length.
		if(_prevLength != requiredExpectedLength)
		{
			if(UseTable)
			{
				_table.Reposition();
			}
			else
			{
				_grid.Reposition();
			}

			_CalculateWidgetBound();
		}

		_prevLength = requiredExpectedLength;
	}

	private void _CalculateWidgetBound()
	{
		if(_widget == null) {
			return;
		}

		if(UseTable)
		{
		}
		else
		{
			int finalWidth = 0;
			int finalHeight = 0;
			for(int i = 0; i < _cachedNumSprites.Count; i++)
			{
				var sprite = _cachedNumSprites[i];
				if(!sprite.gameObject.activeInHierarchy) {
					continue;
				}

				if(finalHeight < sprite.height) {
					finalHeight = sprite.height;
				}

				// Width adds one grid cell per active digit and height is the tallest sprite, e.g.
				// three digits with cellWidth 20 give width 60.
				finalWidth += (int)_grid.cellWidth;
			}

			_widget.width = finalWidth;
			_widget.height = finalHeight;
		}
	}

	private string _GetSpriteName(int index)
	{
		if(_strBuilder == null) {
			// The buffer starts as "SPRITE:INDEX"; the next step keeps only its first 7
			// characters, "SPRITE:".
			_strBuilder = new StringBuilder("SPRITE:INDEX");
		}

		if(_strBuilder.Length > 7) {
			_strBuilder.Remove(7, _strBuilder.Length-7);
		}
		// With index 12 the result is "SPRITE:12".
		_strBuilder.Insert(7, index.ToString());
		return _strBuilder.ToString();
	}

	private void _CheckPrefixSprite()
	{
		if(UsePrefixSprite && !string.IsNullOrEmpty(_prefixSpriteName))
		{
			if(_cachedPrefixSprite == null)
			{
				_cachedPrefixSprite = _MakeUISprite();
			}

			// Depth, pixel-perfect size and the object name are reapplied only when the sprite
			// name changes.
			if(!_cachedPrefixSprite.spriteName.Equals(_prefixSpriteName))
			{
				_cachedPrefixSprite.spriteName = _prefixSpriteName;
				_cachedPrefixSprite.MakePixelPerfect();
				_cachedPrefixSprite.depth = _spriteDepth;
				_cachedPrefixSprite.gameObject.name = "SPRITE:0";
			}
			_cachedPrefixSprite.gameObject.SetActive(true);
		}
		else
		{
			if(_cachedPrefixSprite != null)
			{
				_cachedPrefixSprite.gameObject.SetActive(false);
			}
		}
	}

	private void _CheckSuffixSprite()
	{
		if(UseSuffixSprite && !string.IsNullOrEmpty(_suffixSpriteName))
		{
			if (_cachedSuffixSprite == null) {
				_cachedSuffixSprite = _MakeUISprite();
			}

			if(!_cachedSuffixSprite.spriteName.Equals(_suffixSpriteName))
			{
				_cachedSuffixSprite.spriteName = _suffixSpriteName;
				_cachedSuffixSprite.MakePixelPerfect();
				_cachedSuffixSprite.depth = _spriteDepth;
				_cachedSuffixSprite.gameObject.name = "SPRITE:9999";
			}
			_cachedSuffixSprite.gameObject.SetActive(true);
		}
		else
		{
			if(_cachedSuffixSprite != null)
			{
				_cachedSuffixSprite.gameObject.SetActive(false);
			}
		}
	}

	private bool _TryPrepareSprites(int number)
	{
		if(TargetAtlas == null)
		{
			Debug.LogError("ImageAtlas Not Exist");
			return false;
		}

		// The pool never shrinks; sprites beyond the digit count are hidden by the loop in
		// _SetNumber.
		if(_cachedNumSprites.Count >= number)
		{
			return true;
		}

		while(_cachedNumSprites.Count < number)
		{
			_cachedNumSprites.Add(_MakeUISprite());
		}

		return true;
	}
	
	private UISprite _MakeUISprite()
	{
		// Each new sprite is a child on the "NGUI" layer, so the layout components see it and it
		// renders with the atlas.
		var go = new GameObject();
		go.layer = LayerMask.NameToLayer("NGUI");
		go.transform.parent = transform;

		var sprite = go.AddComponent<UISprite>();
		sprite.atlas = TargetAtlas;
		return sprite;
	}
	#endregion
}
