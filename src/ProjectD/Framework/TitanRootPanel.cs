/*
 * Exposes an Inspector-set panel name as a read-only property.
 */
using UnityEngine;

namespace Telreto.ProjectD.Framework
{
    public class TitanRootPanel : MonoBehaviour
    {
        [SerializeField] private string _panelName = string.Empty;

        public string PanelName { get { return _panelName; } }
    }
}
