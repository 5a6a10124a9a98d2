// Stand-in for Reporter (the Unity Log Viewer's in-game log console); the project only turns it on
// and off. Nothing is drawn.
using UnityEngine;

public class Reporter : MonoBehaviour
{
}
