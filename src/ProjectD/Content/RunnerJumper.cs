using UnityEngine;

namespace Telreto.ProjectD.Content
{
    /// <summary>
    /// Simulates jump height as an offset above the ground (0), with gravity of 28 units per second
    /// squared.
    /// </summary>
    public class RunnerJumper : MonoBehaviour
    {
        private const float G_FORCE = 28f;
        private float _jumpForceY = 0f;
        private float _curPosY = 0f;

        public float CurJumpPosY => _curPosY;
        public bool IsLanding
        {
            get
            {
                if ((_curPosY <= 0f) && (_jumpForceY < 0f))
                {
                    return true;
                }

                return false;
            }
        }

        public void ResetJumper()
        {
            _jumpForceY = 0f;
            _curPosY = 0f;
        }

        /// <summary>
        /// Removes the energy the current height already accounts for, so a mid-air call still
        /// peaks at jumpForce²/(2·G): a force of 14 peaks at 3.5. If the height is already above
        /// that peak, the jump starts with no upward speed and falls from there.
        /// </summary>
        public void SetJumpForce(float jumpForce)
        {
            _jumpForceY = Mathf.Sqrt(Mathf.Max(0f, jumpForce * jumpForce - 2 * _curPosY * G_FORCE));
        }

        /// <summary>
        /// Reverses and damps velocity on a bounce. Speeds under 0.05 stop outright, so the bounce
        /// cannot go on forever.
        /// </summary>
        public void SetBound(float elasticForce)
        {
            if (Mathf.Abs(_jumpForceY) < 0.05f)
            {
                _jumpForceY = 0;
                return;
            }

            _jumpForceY *= -elasticForce;
        }

        private void Update()
        {
            // Gravity applies only while airborne or rising, so velocity stays at rest on the
            // ground.
            if ((_curPosY > 0f) || (_jumpForceY > 0f))
            {
                _jumpForceY -= G_FORCE * Time.deltaTime;
                _curPosY += _jumpForceY * Time.deltaTime;
                _curPosY = Mathf.Max(0f, _curPosY);
            }
        }
    }
}
