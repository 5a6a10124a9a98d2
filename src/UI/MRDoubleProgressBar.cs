/*
 * An NGUI progress bar with a second fill widget (mEG) that is driven by ExtensionValue alongside
 * the base foreground value. Start, OnValidate, Update and the ExtensionValue setter redraw the
 * base fill with ForceUpdate and then the extension fill with _ExtensionForceUpdate. Setting
 * TweenValue changes the base value, raises onChange and plays a child MRTweener with both values.
 * Cache has to find that tweener before any tween can play; Start calls Cache and so does the
 * TweenValue setter.
 */
using System;

using Telreto;
using UnityEngine;
using UnityEngine.UI;

namespace Telreto.UI
{
    public class MRDoubleProgressBar : UIProgressBar
    {
        [SerializeField]
        [HideInInspector]
        protected UIWidget mEG;

        /// <summary>
        /// Looked up lazily by Cache. While no MRTweener is found it stays null, and each Cache
        /// call searches again.
        /// </summary>
        private MRTweener mCachedTweener = null;

        /// <summary>
        /// Extension fill fraction in 0..1. The default of 1 means fully filled.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        protected float _mExtensionValue = 1;

        public UIWidget extensiongroundWidget
        {
            get
            {
                return mEG;
            }
            set
            {
                // Only assigning a different widget marks the bar dirty, so the next Update
                // redraws it.
                if(mEG != value)
                {
                    mEG = value;
                    mIsDirty = true;
                }
            }
        }

        public float ExtensionValue
        {
            get
            {
                // Snaps to steps without changing the stored value. With numberOfSteps 5 there are
                // 4 intervals, so a raw value of 0.6 gives Round(2.4) = 2, which is 0.5.
                if (numberOfSteps > 1){
                    return Mathf.Round(_mExtensionValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
                }else{
                    return _mExtensionValue;
                }
            }

            set
            {
                // Out-of-range input is clamped. On an actual change, both fills are redrawn
                // immediately rather than waiting for Update.
                float val = Mathf.Clamp01(value);

                if (_mExtensionValue != val){
                    _mExtensionValue = val;
                    ForceUpdate();
                    _ExtensionForceUpdate();  
                }
            }
        }

        public float TweenValue
        {
            get
            {
                if (numberOfSteps > 1){
                    return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
                }else{
                    return mValue; 
                }
                
            }

            set
            {
                float val = Mathf.Clamp01(value);

                if (mValue != val)
                {
                    // The comparison uses the stepped base value, so a change within one step does
                    // nothing. With 5 steps, moving from 0.5 to 0.55 still snaps to 0.5
                    // (Round(2.2) = 2), so there is no redraw, tween or onChange.
                    float prev = this.value;
                    mValue = val;

                    if (prev != this.value)
                    {
                        ForceUpdate();
                        Cache();
                        // The tweener receives the current ExtensionValue and the new stepped
                        // value, and is rewound before playing forward. Without a child MRTweener,
                        // only the immediate redraw happens.
                        if (mCachedTweener != null){
                            mCachedTweener.SetTweenDoubleProgressBar(ExtensionValue, this.value);
                            mCachedTweener.ResetToBeginning();
                            mCachedTweener.PlayForward();
                        }
                        
                        // Setting the shared "current" lets handlers read the bar that fired.
                        // Skipping when another bar is already current prevents nested
                        // notifications.
                        if (current == null && NGUITools.GetActive(this) && EventDelegate.IsValid(onChange))
                        {
                            current = this;
                            EventDelegate.Execute(onChange);
                            current = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Alpha of the extension widget, reported as 1 when there is none. A 3D collider is
        /// checked first, then a 2D collider; either one is enabled only while alpha is above
        /// 0.001, so a faded-out widget stops taking input.
        /// </summary>
        public float ExtensionWidgetAlhpa
        {
            get
            {
                if (mEG != null) 
                    return mEG.alpha;
                else
                    return 1f;
            }

            set
            {
                if (mEG != null)
                {
                    mEG.alpha = value;
                    if (mEG.GetComponent<Collider>() != null)
                    {
                        mEG.GetComponent<Collider>().enabled = (mEG.alpha > 0.001f);
                    }
                    else if (mEG.GetComponent<Collider2D>() != null)
                    {
                        mEG.GetComponent<Collider2D>().enabled = (mEG.alpha > 0.001f);
                    }
                }
            }
        }

        /// <summary>
        /// Same collider rule as ExtensionWidgetAlhpa, applied to the base foreground widget mFG.
        /// </summary>
        public override float alpha
        {
            get
            {
                if (mFG != null) 
                    return mFG.alpha;
                else
                    return 1f;
            }

            set
            {
                if (mFG != null)
                {
                    mFG.alpha = value;
                    if (mFG.GetComponent<Collider>() != null)
                    {
                        mFG.GetComponent<Collider>().enabled = (mFG.alpha > 0.001f);
                    }
                    else if (mFG.GetComponent<Collider2D>() != null)
                    {
                        mFG.GetComponent<Collider2D>().enabled = (mFG.alpha > 0.001f);
                    }
                }
            }
        }

        /// <summary>
        /// In play mode, onChange fires once at startup unless another bar is mid-notification.
        /// Both fills are drawn and the tweener is cached in edit mode as well.
        /// </summary>
        protected override void Start () 
        {
            Upgrade();

            if (Application.isPlaying)
            {
                if (mBG != null) mBG.autoResizeBoxCollider = true;
                OnStart();

                if (current == null && onChange != null)
                {
                    current = this;
                    EventDelegate.Execute(onChange);
                    current = null;
                }
            }

            ForceUpdate();
            _ExtensionForceUpdate();

            Cache();

        }

        /// <summary>
        /// Editor edits are clamped: both values to 0..1 and numberOfSteps to 0..100. The bar
        /// redraws only while it is active.
        /// </summary>
        protected override void OnValidate () 
        {
            if (NGUITools.GetActive(this))
            {
                Upgrade();
                mIsDirty = true;
            }

            float valN = Mathf.Clamp01(mValue);
            if (mValue != valN) mValue = valN;

            float valE = Mathf.Clamp01(_mExtensionValue);
            if (_mExtensionValue != valE) _mExtensionValue = valE;

            if (numberOfSteps < 0) numberOfSteps = 0;
            else if (numberOfSteps > 100) numberOfSteps = 100;

            if (NGUITools.GetActive(this))
            {
                ForceUpdate();
                _ExtensionForceUpdate();
            }
        }

        /// <summary>
        /// Update the progress bar.
        /// </summary>
        protected override void Update () { if (mIsDirty){ ForceUpdate(); _ExtensionForceUpdate(); }}

        /// <summary>
        /// Mirrors the base fill logic for mEG. It then places the thumb by ExtensionValue. That
        /// placement is the last thumb update wherever this runs after ForceUpdate.
        /// </summary>
        private void _ExtensionForceUpdate()
        {
            // Update the fill region
            if (mEG != null)
            {
                var asepriteg = mEG as UIBasicSprite;

                if (isHorizontal)
                {
                    // Only a Filled sprite whose direction is already Horizontal or Vertical is
                    // switched to the bar's orientation and inversion. Radial fills keep their
                    // direction and only get the new fillAmount.
                    if (asepriteg != null && asepriteg.type == UIBasicSprite.Type.Filled)
                    {
                        if (asepriteg.fillDirection == UIBasicSprite.FillDirection.Horizontal 
                            || asepriteg.fillDirection == UIBasicSprite.FillDirection.Vertical)
                        {
                            asepriteg.fillDirection = UIBasicSprite.FillDirection.Horizontal;
                            asepriteg.invert = isInverted;
                        }
                        asepriteg.fillAmount = ExtensionValue;
                    }
                    else
                    {
                        // drawRegion is (left, bottom, right, top) in 0..1. Inverted with
                        // ExtensionValue 0.3, it is (0.7, 0, 1, 1), showing the rightmost 30%. The
                        // widget is disabled when the value is near zero.
                        mEG.drawRegion = isInverted? new Vector4(1f - ExtensionValue, 0f, 1f, 1f) : new Vector4(0f, 0f, ExtensionValue, 1f);
                        mEG.enabled = (ExtensionValue > 0.001f);
                    }
                    
                }
                else
                {
                    if (asepriteg != null && asepriteg.type == UIBasicSprite.Type.Filled)
                    {
                        if (asepriteg.fillDirection == UIBasicSprite.FillDirection.Horizontal 
                            || asepriteg.fillDirection == UIBasicSprite.FillDirection.Vertical)
                        {
                            asepriteg.fillDirection = UIBasicSprite.FillDirection.Vertical;
                            asepriteg.invert = isInverted;
                        }
                        asepriteg.fillAmount = ExtensionValue;
                    }
                    else
                    {
                        mEG.drawRegion = isInverted? new Vector4(0f, 1f - ExtensionValue, 1f, 1f) : new Vector4(0f, 0f, 1f, ExtensionValue);
                        mEG.enabled = (ExtensionValue > 0.001f);
                    }
                }
            }

            // Update the thumb position
            if (thumb != null)
            {
                // The thumb track follows the extension widget, or the background when there is no
                // extension widget.
                if (mEG != null || mBG != null)
                {
                    Vector3[] corners = (mEG != null) ? mEG.localCorners : mBG.localCorners;
                    Vector4 b = (mEG != null) ? mEG.border : mBG.border;
                    // localCorners run bottom-left, top-left, top-right, bottom-right. x is inset
                    // by the left (b.x) and right (b.z) borders, and y by the bottom (b.y) and top
                    // (b.w) borders.
                    corners[0].x += b.x;
                    corners[1].x += b.x;
                    corners[2].x -= b.z;
                    corners[3].x -= b.z;

                    corners[0].y += b.y;
                    corners[1].y -= b.w;
                    corners[2].y -= b.w;
                    corners[3].y += b.y;
                    Transform cachedTransform = (mEG != null) ? mEG.cachedTransform : mBG.cachedTransform;
                    for (int i = 0; i < 4; ++i) corners[i] = cachedTransform.TransformPoint(corners[i]);

                    if (isHorizontal)
                    {
                        // The thumb sits between the midpoints of the left and right edges. A
                        // value of 0.25 places it a quarter of the way from the left, or from the
                        // right when inverted.
                        Vector3 lt = Vector3.Lerp(corners[0], corners[1], 0.5f);
                        Vector3 rb = Vector3.Lerp(corners[2], corners[3], 0.5f);
                        SetThumbPosition(Vector3.Lerp(lt, rb, isInverted ? 1f - ExtensionValue : ExtensionValue));
                    }
                    else
                    {
                        Vector3 lb = Vector3.Lerp(corners[0], corners[3], 0.5f);
                        Vector3 rt = Vector3.Lerp(corners[1], corners[2], 0.5f);
                        SetThumbPosition(Vector3.Lerp(lb, rt, isInverted ? 1f - ExtensionValue : ExtensionValue));
                    }
                }
            }
        }

        public bool IsCached{get{ return mCachedTweener != null; }}

        /// <summary>
        /// Cache the MRTweener
        /// </summary>
        public void Cache()
        {
            if (mCachedTweener != null)
                return;
            // Takes only the first MRTweener on this object or its children.
            mCachedTweener = this.gameObject.GetComponentInChildren<MRTweener>();
        }

        /// <summary>
        /// Reset the value
        /// </summary>
        public void ResetValue()
        {
            // Zeroes the base value and the extension value without playing any tween.
            value = 0f;
            ExtensionValue = 0f;
        }

        /// <summary>
        /// Fill Tween Bar
        /// </summary>
        /// <param name="value">Value</param>
        public void FillTweenBar(float value)
        {
            TweenValue = value;
            return;
        }
    }
}
