using UnityEngine;

/// <summary>
/// Common base of every bindable view (NGUI's UIRect and UIWidgetContainer derive from it), so a
/// window can collect its views and bind them to documents by name.
/// </summary>
public class UIView : MonoBehaviour
{
}
