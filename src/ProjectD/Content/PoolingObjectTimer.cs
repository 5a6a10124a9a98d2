/*
 * Returns its GameObject to an ObjectPool once a countdown runs out; nothing counts until SetTimer
 * supplies the pool, and SetTimer restarts the countdown from _time.
 */
using UnityEngine;
using Telreto.ProjectD.Framework.Pools;

namespace Telreto.ProjectD.Content
{
    public class PoolingObjectTimer : MonoBehaviour
    {
        [SerializeField]
        private float _time;
        private float _curTime;
        private ObjectPool _objectPool;

        public void SetTimer(ObjectPool objectPool)
        {
            _curTime = _time;
            _objectPool = objectPool;
        }

        public void SetInitTime(float initTime)
        {
            _time = initTime;
            _curTime = _time;
        }

        private void Update()
        {
            if (_objectPool == null)
            {
                return;
            }

            // The object is freed once, on the frame the count drops below zero; after that
            // _curTime stays negative and this branch is skipped.
            if (_curTime > 0f)
            {
                _curTime -= Time.deltaTime;
                // 설정된 시간이 지나면 ObjectPool에 반환됩니다.
                if (_curTime < 0f)
                {
                    _objectPool.FreeObject(this.gameObject);
                }
            }
        }
    }
}
