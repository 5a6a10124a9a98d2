/*
 * Scrolls a hurdle left along its local x at _speed units per second; the speed is zero until
 * SetSpeed is called. It kills the leading runner when that runner's body touches the hurdle,
 * unless the runner is invincible.
 */
using UnityEngine;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Supervisor;

namespace Telreto.ProjectD.Content.Controllers {
    public class HurdleController : BaseBehaviour
    {
        private float _speed = 0.0f;

        public void SetSpeed(float speed)
        {
            _speed = speed;
        }

        // Update is called once per frame
        void Update()
        {
            var localPosition = this.transform.localPosition;
            // Scaling by deltaTime makes the motion frame-rate independent: at speed 6 and 60
            // frames per second the hurdle moves 0.1 units each frame.
            localPosition.x -= (_speed * Time.deltaTime);
            this.transform.localPosition = localPosition;
        }

        void OnTriggerEnter(Collider coll)
        {
            if(coll.gameObject.CompareTag("HERO_BODY"))
            {
                var runner = coll.gameObject.GetComponent<RunnerController>();
                // Only the first runner is affected, and an achievement is credited before the
                // runner dies.
                if(runner.IsFirst && !runner.RunnerModel.IsInvincible)
                {
                    var gameServiceSupervisor = GameServiceSupervisor.Instance;
                    gameServiceSupervisor.IncrementAchievement("ACHIEVEMENT_ID_PLACEHOLDER", 1.0f);

                    runner.Die();
                    SoundPlayer.PlaySound("sound_meteor_hit");
                }
            }
        }
    }
}
