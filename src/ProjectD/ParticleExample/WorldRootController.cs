/*
 * Spawns copies of a particle prefab under this object and replays each one every three seconds
 * through NsEffectManager. A label shows how many copies exist. Start makes one copy; MakeClone
 * can be called again to add more. Each copy gets its own endless coroutine, which Unity stops
 * when this behaviour's object is disabled or destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ProjectD.ParticleExample
{
    public class WorldRootController : MonoBehaviour
    {

        public GameObject ParticlePrefab;
        public UILabel ParticleStatusLabel;

        private Transform _cachedTransform;

        /// <summary>
        /// Never trimmed, so the displayed count only rises.
        /// </summary>
        private List<GameObject> _cloneObjects = new List<GameObject>();

        public void Awake()
        {
            _cachedTransform = transform;
        }

        public void Start()
        {
            MakeClone();
        }

        public void MakeClone()
        {
            GameObject cloned = Instantiate(ParticlePrefab) as GameObject;

            // Each copy passes through SetReplayEffect once, before its coroutine first calls
            // RunReplayEffect.
            NsEffectManager.SetReplayEffect(cloned);

            Transform clonedTransform = cloned.transform;
            clonedTransform.parent = _cachedTransform;
            // Copies land at a random local offset of up to 2 units on x and z, at this object's
            // height.
            clonedTransform.localPosition = new Vector3(Random.Range(-2f, 2f), 0, Random.Range(-2f, 2f));
            // Assigning parent keeps the world scale, so local scale is set back to one to match
            // this root's scale.
            clonedTransform.localScale = Vector3.one;

            _cloneObjects.Add(cloned);

            // Start replaying the particle periodically
            StartCoroutine(_RestartParticle(cloned));

            ParticleStatusLabel.text = string.Format("ParticleCount:{0}", _cloneObjects.Count);
        }

        IEnumerator _RestartParticle(GameObject targetObject)
        {
            while(true)
            {
                NsEffectManager.RunReplayEffect(targetObject, true);

                // Each cycle replays the effect, waits three seconds, then switches the object
                // off. The loop replays it again within the same frame, so the switch-off only
                // ends the previous run.
                yield return new WaitForSeconds(3.0f);

                NsEffectManager.SetActiveRecursively(targetObject, false);
            }
        }
    }


}
