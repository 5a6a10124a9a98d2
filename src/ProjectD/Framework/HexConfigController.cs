#if UNITY_EDITOR
using UnityEditor;
#endif

using UnityEngine;


namespace Telreto.ProjectD.Framework
{
    [ExecuteInEditMode]
    public class HexConfigController : BehaviourSingleton<HexConfigController>
    {
        [HideInInspector]
        [SerializeField] HexConfig _config = 
            DynamicSingleton<HexConfig>.CreateInstance();


        #region BehaviourSingleton Method

        protected override void _OnAwake()
        {
            _RegisterPrerequisiteBehaviour();
        }

        protected override void _OnDestroy()
        {
            _UnregisterPrerequisiteBehaviour();
        }
        
        #endregion


        #region ETC

        public Vector2 Unit {
            get {
                return _config.Unit;
            }
        }

        public void ReplaceUnit(Vector2 newUnit){
            _config.SetUnit2(newUnit);
        }
        #endregion

    }
}
