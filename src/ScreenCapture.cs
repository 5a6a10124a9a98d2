/*
 * A Unity component whose only member is a private screenshot counter.
 */
using UnityEngine;

public class ScreenCapture : MonoBehaviour
{
	private int screenshotCount;
}
