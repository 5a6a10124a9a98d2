/*
 * Pushes a progress value, clamped to 0..1, and a color into the renderer's material as the _Angle
 * and _Color shader properties.
 */
using UnityEngine;

namespace Telreto.ProjectD.Content
{
    [RequireComponent(typeof(Renderer))]
    public class ProgressCircle : MonoBehaviour
    {
        public float progressValue = 0f;
        private Renderer _cachedRenderer;

        private void Awake()
        {
            _cachedRenderer = GetComponent<Renderer>();
        }

        public void SetProgress(float progress, Color color)
        {
            progressValue = Mathf.Clamp(progress, 0f, 1f);
            // Before Awake has run, only progressValue is updated.
            if (_cachedRenderer != null)
            {
                _cachedRenderer.material.SetFloat("_Angle", progressValue);
                _cachedRenderer.material.SetColor("_Color", color);
            }
        }
    }
}
