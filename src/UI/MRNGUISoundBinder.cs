/*
 * Attaches a sound callback to the first supported NGUI control on this GameObject: a UIButton's
 * onPress, or else a UIToggle's onChange, or else a UIProgressBar's onChange. When the control
 * fires, a SoundPlayObjectEvent carrying InteractSoundID and SoundDelay is raised through
 * ObjectEventManager. Binding happens in Start. UnbindSoundPlayEvent removes the callback from the
 * list that was bound.
 */
using Telreto.ProjectD;
using Telreto.ProjectD.Framework.Events;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.UI {
    public class MRNGUISoundBinder : MonoBehaviour
    {
        /// <summary>
        /// 是否使用声音
        /// </summary>
        public bool UseSound = true;

        /// <summary>
        /// 播放延迟
        /// </summary>
        public float SoundDelay = 0f;

        /// <summary>
        /// 按钮声音ID
        /// </summary>
        public string InteractSoundID = "system_button_common";

        /// <summary>
        /// 缓存的事件列表
        /// </summary>
        private List<EventDelegate> _cachedEvList;
        
        private void Start()
        {
            BindSoundPlayEvent();
        }

        public void BindSoundPlayEvent()
        {
            UIWidgetContainer component = null;
            var obj = gameObject;
            // The first match wins, in the order button, toggle, progress bar. A button sounds on
            // its press callbacks.
            if(_TryGetComponent<UIButton>(obj, out component))
            {
                _cachedEvList = (component as UIButton).onPress;
            }
            else if(_TryGetComponent<UIToggle>(obj, out component))
            {
                _cachedEvList = (component as UIToggle).onChange;
            }
            else if(_TryGetComponent<UIProgressBar>(obj, out component))
            {
                _cachedEvList = (component as UIProgressBar).onChange;
            }
            // Nothing is bound when no supported control exists or the sound ID is empty.
            if (_cachedEvList != null && (!string.IsNullOrEmpty(InteractSoundID)))
            {
                EventDelegate.Add(_cachedEvList, new EventDelegate.Callback(_RaisePlaySound));
            }
        }

        public void UnbindSoundPlayEvent()
        {
            EventDelegate.Remove(_cachedEvList, new EventDelegate.Callback(_RaisePlaySound));
        }

        private void _RaisePlaySound()
        {
            // UseSound is read each time the callback fires, so it can be toggled without
            // rebinding.
            if (!UseSound)
                return;
            ObjectEventManager.RaiseEvent(new SoundPlayObjectEvent(this.InteractSoundID, SoundDelay));
        }

        private bool _TryGetComponent<T>(GameObject obj, out UIWidgetContainer component) where T : UIWidgetContainer
        {
            component = null;
            if (obj == null)
                return false;
            // GetComponent<T> also matches subclasses, so an MRDoubleProgressBar counts as a
            // UIProgressBar.
            component = obj.GetComponent<T>() as UIWidgetContainer;
            if (component != null)
            {
                return true;
            }
            return false;
        }
    }
}
