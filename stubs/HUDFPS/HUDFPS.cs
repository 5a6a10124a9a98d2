// Stand-in for HUDFPS (the Unify community frames-per-second display script); the project only turns
// it on and off. Nothing is measured or drawn.
using UnityEngine;

public class HUDFPS : MonoBehaviour
{
}
