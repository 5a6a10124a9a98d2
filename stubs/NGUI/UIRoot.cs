// Stands in for NGUI (the project's modified copy): UIRoot, the top of the NGUI hierarchy. It keeps
// the virtual screen height the project sets from the aspect ratio; nothing is scaled or drawn.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;
}
