/*
 * Applies a sorting layer name and order to the renderers under this object. Renderers that have a
 * closer SortingLayerSetter above them in the hierarchy are left to that setter. Property setters
 * re-apply only when the value changes. Awake records the serialized values so ResetInit can
 * restore them. Start applies once, and OnEnable re-applies on each later enable.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class SortingLayerSetter : MonoBehaviour
{
    [SerializeField]
    private string _sortingLayerName;

    [SerializeField]
    private int _sortingOrder;

    string _initLayerName;
    int _initOrder;

    private bool isStarted;

    public string SortingLayerName
    {
        get { return _sortingLayerName; }
        set {
            if (_sortingLayerName == value)
            {
                return;
            }
            _sortingLayerName = value;
            RefreshSortingLayerName();
        }
    }

    public int SortingOrder
    {
        get { return _sortingOrder; }
        set {
            if (_sortingOrder == value)
            {
                return;
            }
            _sortingOrder = value;
            RefreshSortingOrder();
        }
    }

    void Awake()
    {
        // Snapshot of the serialized values that ResetInit restores.
        _initLayerName = _sortingLayerName;
        _initOrder = _sortingOrder;
    }

    // Use this for initialization
    void Start ()
    {
		Refresh();
        isStarted = true;
    }

    void OnEnable()
    {
        // Skipped on the first enable, because OnEnable runs before Start and Start does the first
        // refresh.
        if(isStarted)
        {
            Refresh();
        }
    }

    // Update is called once per frame
    void Update ()
    {
		
	}

    public void ResetInit()
    {
        _sortingLayerName = _initLayerName;
        _sortingOrder = _initOrder;
        Refresh();
    }

    public void Refresh()
    {
        RefreshSortingLayerName();
        RefreshSortingOrder();
    }

    private void RefreshSortingLayerName()
    {
        ApplyValues((r) => r.sortingLayerName = _sortingLayerName);
    }


    private void RefreshSortingOrder()
    {
        ApplyValues((r) => r.sortingOrder = _sortingOrder);
    }

    private void ApplyValues(Action<Renderer> applyAction)
    {
        var rendererList = GetComponentsInChildren<Renderer>();
        foreach(var r in rendererList)
        {
            // The search starts at the renderer's own object and moves upward, so the nearest
            // setter is found. The value is applied only when that setter is this one.
            var sortingLayerSetter = r.gameObject.GetComponentInParent<SortingLayerSetter>();
            if (sortingLayerSetter == this || sortingLayerSetter == null)
                applyAction(r);
        }
    }
}
