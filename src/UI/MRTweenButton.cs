/*
 * An NGUI widget container that responds to press, hover, release, select and drag messages by
 * playing the MRTweener components under it, sorted by tweenGroup. Each Show method plays one
 * group and disables every tweener in other groups. Press plays pressTweenGroup forward. Hover
 * plays hoverTweenGroup forward, or reverses the press group when hoverTweenGroup is negative.
 * Release does the same with releaseTweenGroup. A click runs onClick with the static current set
 * to this button.
 */
using UnityEngine;

namespace Telreto.UI
{
    public class MRTweenButton : UIWidgetContainer
    {
        /// <summary>
        /// Non-null only while onClick handlers are running.
        /// </summary>
        public static MRTweenButton current = null;

        public int pressTweenGroup = 0;
        /// <summary>
        /// A negative value means no group of its own; the press group is played in reverse
        /// instead.
        /// </summary>
        public int hoverTweenGroup = -1;
        public int releaseTweenGroup = -1;

        private MRTweener[] mCachedTweeners = null;
        public System.Collections.Generic.List<EventDelegate> onClick = new System.Collections.Generic.List<EventDelegate>();

        bool IsCached { get { return mCachedTweeners != null; } }
        
        /// <summary>
        /// Cache the MRTweener
        /// </summary>
        public void Cache()
        {
            if (mCachedTweeners != null)
                return;
            // Collected once, including this object. Tweeners added later are not picked up.
            mCachedTweeners = this.gameObject.GetComponentsInChildren<MRTweener>();
        }

        /// <summary>
        /// Show Press State
        /// </summary>
        public void ShowPress()
        { 
            Cache();

            for (int i = 0; i < mCachedTweeners.Length; ++i)
            {
                var tblTwe = mCachedTweeners[i];
                if (tblTwe.tweenGroup == pressTweenGroup)
                {
                    tblTwe.PlayForward();
                }
                else
                {
                    // Disabling the other groups stops them mid-animation, so only one group moves
                    // at a time.
                    tblTwe.enabled = false;
                }
            }

        }

        /// <summary>
        /// Show Hover State
        /// </summary>
        public void ShowHover()
        {
            Cache();
            // hover 选中
            if (hoverTweenGroup < 0)
            {
                for (int i = 0; i < mCachedTweeners.Length; ++i)
                {
                    var tblTwe = mCachedTweeners[i];
                    if (tblTwe.tweenGroup == pressTweenGroup)
                    {
                        tblTwe.PlayReverse();
                    }
                    else
                    {
                        tblTwe.enabled = false;
                    }
                }
            }
            else
            {
                for (int i = 0; i < mCachedTweeners.Length; ++i)
                {
                    var tblTwe = mCachedTweeners[i];
                    if (tblTwe.tweenGroup == hoverTweenGroup)
                    {
                        tblTwe.PlayForward();
                    }
                    else
                    {
                        tblTwe.enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Show Release State
        /// </summary>
        public void ShowRelease()
        {
            Cache();

            // A release group that is the same as the press group, or negative, simply reverses
            // the press animation back to rest.
            if (pressTweenGroup == releaseTweenGroup || releaseTweenGroup < 0)
            {
                // 释放
                for (int i = 0; i < mCachedTweeners.Length; ++i)
                {
                    var tblTwe = mCachedTweeners[i];
                    if (tblTwe.tweenGroup == pressTweenGroup)
                    {
                        tblTwe.PlayReverse();
                    }
                    else
                    {
                        tblTwe.enabled = false;
                    }
                }
            }
            else
            {
                // 释放
                for (int i = 0; i < mCachedTweeners.Length; ++i)
                {
                    var tblTwe = mCachedTweeners[i];
                    if (tblTwe.tweenGroup == releaseTweenGroup)
                    {
                        tblTwe.PlayForward();
                    }
                    else
                    {
                        tblTwe.enabled = false;
                    }
                }
            }
        }

        protected virtual void OnEnable()
        {
            // Hover is re-synced only if a Show method has already cached the tweeners. It then
            // replays the current touch if it is pressing or resting on this object.
            if (IsCached)
            {
                OnHover(UICamera.IsHighlighted(gameObject));
            }

            if (UICamera.currentTouch != null)
            {
                if (UICamera.currentTouch.pressed == gameObject)
                {
                    OnPress(true);
                }
                else if (UICamera.currentTouch.current == gameObject)
                {
                    OnHover(true);
                }
            }
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnPress(bool isPressed)
        {
            if (enabled && UICamera.currentTouch != null)
            {
                // A release while still over the button under the controller scheme returns to
                // hover. Any other release shows the release state.
                if (isPressed) ShowPress();
                else if (UICamera.currentTouch.current == gameObject && UICamera.currentScheme == UICamera.ControlScheme.Controller)
                    ShowHover();
                else ShowRelease();
            }
        }

        protected virtual void OnHover(bool isOver)
        {
            if (enabled)
            {
                if (isOver) ShowHover();
                else ShowRelease();
            }
        }

        protected virtual void OnDragOver()
        {
            if (enabled)
            {
                ShowPress();
            }
        }

        protected virtual void OnDragOut()
        {
            if (enabled)
            {
                ShowRelease();
            }
        }

        protected virtual void OnSelect(bool isSelected)
        {
            if (enabled)
            {
                // Selection drives hover only under the controller scheme. Deselection always
                // shows release through OnHover(false).
                if (!isSelected || UICamera.currentScheme == UICamera.ControlScheme.Controller)
                {
                    OnHover(isSelected);
                }
            }
        }

        protected virtual void OnClick()
        {
            if (enabled)
            {
                // Handlers can read current to find the button that was clicked.
                current = this;
                EventDelegate.Execute(onClick);
                current = null;
            }    
        }
    }
}
