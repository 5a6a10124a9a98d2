using UnityEngine;

public class UnscaledTimeParticle : MonoBehaviour {

    /// <summary>
    /// Below a time scale of 0.01 the particles are stepped by hand with unscaled time, so they
    /// keep playing while the game is paused. Above that, the particle system runs on its own.
    /// </summary>
    void Update() {
        // Time.timeScale이 거의 정지상태에 가까워질 때
        if (Time.timeScale < 0.01f) {
            // 시간에 영향받지 않는 업데이트를 파티클에게 명령
            GetComponent<ParticleSystem>().Simulate(Time.unscaledDeltaTime, true, false);
        }
    }
}
