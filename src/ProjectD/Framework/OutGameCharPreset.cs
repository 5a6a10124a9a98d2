/*
 * Inspector data for an out-game character: leader flag, run toggle, walk and run speeds, and
 * patrol settings.
 */
using UnityEngine;

namespace Telreto.ProjectD.Framework
{
public class OutGameCharPreset : MonoBehaviour
	{
		public bool		IsLeader;
		public bool		Run;
		public float	WalkSpeed = 20.0f;
		public float	RunSpeed = 40.0f;
		public bool		AutoPatrol = false;
		public float	PatrolTargetPosition = 0;
	}
}
