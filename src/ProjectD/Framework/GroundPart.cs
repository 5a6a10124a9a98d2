using UnityEngine;
namespace Telreto.ProjectD.Framework {
    [ExecuteInEditMode]
    public class GroundPart : MonoBehaviour {
    }
}
