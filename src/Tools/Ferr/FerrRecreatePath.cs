/*
 * On Start, in both edit and play mode, rebuilds the path of this object's terrain component.
 */
using UnityEngine;

namespace Telreto.Tools.Ferr
{
    [ExecuteInEditMode]
    internal class FerrRecreatePath : MonoBehaviour
    {
        private void Start()
        {
            var ferr = GetComponent<Ferr2DT_PathTerrain>();
            ferr.RecreatePath(true);
        }
    }
}
