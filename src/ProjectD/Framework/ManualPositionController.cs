/*
 * Moves its GameObject every frame in the X/Y plane at Speed units per second. Arrow keys and
 * touches held near a screen edge both drive the movement, and their effects add together.
 */
using UnityEngine;

namespace Telreto.ProjectD.Framework
{
    public class ManualPositionController : MonoBehaviour
    {
        Transform _cachedTransform;
        /// <summary>
        /// World units per second, since every step is scaled by Time.deltaTime.
        /// </summary>
        public float Speed = 3f;

        public void Awake() {
            _cachedTransform = transform;
        }

        public void Update() {
            _UpdateCameraPosition();
        }

        private void _UpdateCameraPosition() {
            if(_cachedTransform == null) {
                return;
            }
            Vector3 dir = new Vector3(0, 0);
            if (Input.GetKey(KeyCode.RightArrow))
                dir.x += Speed * Time.deltaTime;

            if (Input.GetKey(KeyCode.LeftArrow))
                dir.x -= Speed * Time.deltaTime;

            if (Input.GetKey(KeyCode.UpArrow))
                dir.y += Speed * Time.deltaTime;
            if (Input.GetKey(KeyCode.DownArrow))
                dir.y -= Speed * Time.deltaTime;
            
            // A held touch in the left or right quarter of the screen moves along x, and in the
            // bottom or top quarter along y. For example, on an 800-pixel-wide screen, x < 200
            // moves left, x > 600 moves right, and the middle half does nothing.
            foreach(Touch t in Input.touches) {
                bool pressed = t.phase == TouchPhase.Stationary || t.phase == TouchPhase.Moved;
                if(pressed) {
                    if(t.position.x < Screen.width / 4f) {
                        dir.x -= Speed * Time.deltaTime;
                    }
                    else if(t.position.x > Screen.width * 3f / 4f) {
                        dir.x += Speed * Time.deltaTime;
                    }

                    if(t.position.y < Screen.height / 4f) {
                        dir.y -= Speed * Time.deltaTime;
                    }
                    else if(t.position.y > Screen.height * 3f / 4f) {
                        dir.y += Speed * Time.deltaTime;
                    }
                }
            }
            
            
            // Although named cameraAngles, this holds the world position, which is offset by dir.
            Vector3 cameraAngles = _cachedTransform.position;
            cameraAngles += dir;
            _cachedTransform.position = cameraAngles;
        }
    }
}
