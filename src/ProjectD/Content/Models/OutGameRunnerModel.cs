/*
 * Holds the out-of-run display state of one runner built from a RunnerProto. The constructor
 * prepares prices, team slot and Spine animation names. Setters change lock, selection, rental and
 * position state, and some of them re-sync the views that depend on it. _TrySyncUIView turns that
 * state into labels, visibility toggles and looping Spine animations. It loads the skeleton asset
 * on the first body view and reuses it afterwards. SetUnlock, SetRentalOpened and SetRentalCount
 * change state without touching views, so the affected views keep old values until something syncs
 * them.
 */
using System;
using UnityEngine;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Infos;
using Telreto.ProjectD.Functors;

namespace Telreto.ProjectD.Content.Models
{
    public class OutGameRunnerModel : Document
    {
        private string _runnerID = string.Empty;
        private string _runnerName = string.Empty;
        private string _runnerDecs = string.Empty;
        private RunnerPositionType _runnerPosition;
        private bool _isSelect;
        private bool _isUnloack;
        private bool _isRentalOpen;
        /// <summary>
        /// Number of rentals held. IsRental is true above 0 and IsMaxRental at 99 or more, the same
        /// 99 shown as the cap in RentalTextCount.
        /// </summary>
        private int _rentalCount;
        /// <summary>
        /// Full animation names, made of the proto's SpineAniPrefix plus a fixed suffix and built
        /// once in the constructor.
        /// </summary>
        private string _cachedMovingAni = string.Empty;
        private string _cachedWaitingAni = string.Empty;
        private string _cachedClearingAni = string.Empty;
        /// <summary>
        /// Resource path under World/Spines; _spineAsset caches what is loaded from it.
        /// </summary>
        private string _cachedSpinePath = string.Empty;
        private Vector3 _bodyScale = Vector3.one;
        /// <summary>
        /// Null until the first successful load in _TryLoadSpineSkelAni, and never cleared
        /// afterwards.
        /// </summary>
        private SkeletonDataAsset _spineAsset;
        private int _rentalOpenPrice;
        private int _rentalPrice;
        private int _unlockPrice;
        private int _sortOrder;

        public OutGameRunnerModel(RunnerProto runnerProto)
        {
            this._runnerID = runnerProto.RunnerID;
            this._runnerName = runnerProto.RunnerName;
            this._runnerDecs = runnerProto.RunnerDesc;
            this._rentalOpenPrice = runnerProto.RentalOpenPrice;
            // Rental price is the unlock price divided by 100 with integer division. 2500 gives
            // 25, 150 gives 1, and any price below 100, including 0, gives 0.
            this._rentalPrice = runnerProto.Price == 0 ? 0 : runnerProto.Price / 100;
            this._unlockPrice = runnerProto.Price;
            this._bodyScale = runnerProto.BodyScale;
            this._sortOrder = runnerProto.SortOrder;
            this._cachedMovingAni = runnerProto.SpineAniPrefix + "moving_1";
            this._cachedWaitingAni = runnerProto.SpineAniPrefix + "waiting_1";
            this._cachedClearingAni = runnerProto.SpineAniPrefix + "clearing_1";
            this._cachedSpinePath = "World/Spines/" + runnerProto.SpineFileName;
            // The team slot comes from the RunnerOutGameInfo singleton. The value written to the
            // out parameter is kept whatever TryCheckTeamPosition returns.
            RunnerOutGameInfo outGameInfo = BehaviourSingleton<RunnerOutGameInfo>.Instance;
            outGameInfo.TryCheckTeamPosition(this._runnerID, out this._runnerPosition);
        }

        /// <summary>
        /// Animation for the Body view: the moving loop only when the runner is both selected and
        /// unlocked, otherwise the waiting loop.
        /// </summary>
        private string _OutGameAniName
        {
            get
            {
                if (this._isSelect == true && this._isUnloack == true)
                {
                    return this._cachedMovingAni;
                }
                return this._cachedWaitingAni;
            }
        }

        public Boolean IsUnlock
        {
            get
            {
                return this._isUnloack;
            }
        }
        public Boolean IsRentalOpen
        {
            get
            {
                return this._isRentalOpen;
            }
        }
        public Boolean IsRental
        {
            get
            {
                return this._rentalCount > 0;
            }
        }
        /// <summary>
        /// The rental count is treated as capped at 99.
        /// </summary>
        public Boolean IsMaxRental
        {
            get
            {
                return this._rentalCount >= 99;
            }
        }
        public RunnerPositionType RunnerPositionType
        {
            get
            {
                return this._runnerPosition;
            }
        }
        public String RunnerID
        {
            get
            {
                return this._runnerID;
            }
        }
        public int SortOrder
        {
            get
            {
                return this._sortOrder;
            }
        }
        public int UnlockPrice
        {
            get
            {
                return this._unlockPrice;
            }
        }
        public int RentalPrice
        {
            get
            {
                return this._rentalPrice;
            }
        }
        public int RentalOpenPrice
        {
            get
            {
                return this._rentalOpenPrice;
            }
        }
        public String RunnerName
        {
            get
            {
                return this._runnerName;
            }
        }

        public void SetRentalCount(int rentalCount)
        {
            this._rentalCount = rentalCount;
        }

        /// <summary>
        /// Changes the flag without re-syncing Body or LockedIcon, unlike SetUnlockState.
        /// </summary>
        public void SetUnlock(Boolean isUnlock)
        {
            this._isUnloack = isUnlock;
        }

        /// <summary>
        /// Re-syncs Body, whose animation and glitter depend on the lock, and LockedIcon.
        /// </summary>
        public void SetUnlockState(Boolean isUnlock)
        {
            this._isUnloack = isUnlock;

            this.TrySyncAttrUIViews("Body");
            this.TrySyncAttrUIViews("LockedIcon");
        }

        public void SetRentalOpened(Boolean isRentalOpen)
        {
            this._isRentalOpen = isRentalOpen;
        }

        /// <summary>
        /// Re-syncs both the mark's visibility and the slot number.
        /// </summary>
        public void SetRunnerPosition(RunnerPositionType positionType)
        {
            this._runnerPosition = positionType;

            this.TrySyncAttrUIViews("TeamMark");
            this.TrySyncAttrUIViews("TeamIndex");
        }

        /// <summary>
        /// Only Body depends on selection, through _OutGameAniName.
        /// </summary>
        public void SetSelectState(Boolean isSelect)
        {
            this._isSelect = isSelect;

            this.TrySyncAttrUIViews("Body");
        }

        /// <summary>
        /// Loads the Spine asset at most once; later calls return true from the cache. A failed
        /// load leaves _spineAsset null, so the next call tries again.
        /// </summary>
        private Boolean _TryLoadSpineSkelAni(UIView view)
        {
            if (this._spineAsset != null)
            {
                return true;
            }
            if (BehaviourSingleton<ResourceManager>.Instance.TryLoadSpineAsset(this._cachedSpinePath, out this._spineAsset) == false)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Each body case loads the asset first. It assigns the asset to the view's
        /// SkeletonAnimation only when it differs, so re-syncing the same view keeps the skeleton
        /// and its scale in place.
        /// </summary>
        protected override Boolean _TrySyncUIView(String attrName, UIView view)
        {
            switch (attrName)
            {
                default: return base._TrySyncUIView(attrName, view);
                case "TeamMark":
                    {
                        // The mark shows for any slot other than NONE.
                        if (this._runnerPosition == RunnerPositionType.NONE)
                        {
                            view.gameObject.SetActive(false);
                        }
                        else
                        {
                            view.gameObject.SetActive(true);
                        }
                        return true;
                    }
                case "TeamIndex":
                    {
                        string number;
                        // FRONT, MID and TAIL map to 1, 2 and 3; any other position clears the
                        // label.
                        if (this._runnerPosition == RunnerPositionType.FRONT)
                        {
                            number = "1";
                        }
                        else if (this._runnerPosition == RunnerPositionType.MID)
                        {
                            number = "2";
                        }
                        else if (this._runnerPosition == RunnerPositionType.TAIL)
                        {
                            number = "3";
                        }
                        else
                        {
                            number = string.Empty;
                        }
                        return this._TrySetLabel(view, number);
                    }
                case "Name":
                {
                    return this._TrySetLabel(view, this._runnerName);
                }
                case "Desc":
                {
                    return this._TrySetLabel(view, this._runnerDecs);
                }
                case "LockedIcon":
                {
                        // The lock icon hides when the runner is unlocked or currently rented.
                        view.gameObject.SetActive(!(this._isUnloack || this.IsRental));
                        return true;
                }
                case "Body":
                {
                    if (this._TryLoadSpineSkelAni(view) == false)
                    {
                        return false;
                    }
                    var skeleton = view.GetComponent<SkeletonAnimation>();
                    if (skeleton == null)
                    {
                        return false;
                    }
                    // Asset, scale and Reset are applied only on first bind or when the asset
                    // changes, so the skeleton is rebuilt from the new data.
                    if (skeleton.skeletonDataAsset != this._spineAsset)
                    {
                        skeleton.skeletonDataAsset = this._spineAsset;
                        view.transform.localScale = this._bodyScale;
                        skeleton.Reset();
                    }
                    // Playback runs at double speed in every body view.
                    skeleton.timeScale = 2f;
                    // The SpineGlitter lookup is used without a null check, so Body views need
                    // that component.
                    var glitter = view.GetComponent<SpineGlitter>();
                    // Unlocked runners get HideInner; locked ones get ShowInner(0).
                    if (this._isUnloack == true)
                    {
                        glitter.HideInner();
                    }
                    else
                    {
                        glitter.ShowInner(0);
                    }
                    // The looping animation on track 0 replaces whatever was playing there.
                    skeleton.state.SetAnimation(0, this._OutGameAniName, true);
                    return true;
                }
                case "UnlockedBody":
                    {
                        if (this._TryLoadSpineSkelAni(view) == false)
                        {
                            return false;
                        }
                        var skeleton = view.GetComponent<SkeletonAnimation>();
                        if (skeleton == null)
                        {
                            return false;
                        }
                        if (skeleton.skeletonDataAsset != this._spineAsset)
                        {
                            skeleton.skeletonDataAsset = this._spineAsset;
                            view.transform.localScale = this._bodyScale;
                            skeleton.Reset();
                        }
                        // Fallback chain for the clearing loop: the runner's own prefixed clearing
                        // animation, then the shared runner_common_clearing_1, then the runner's
                        // waiting loop.
                        string clearingAni = this._cachedClearingAni;
                        var sd = skeleton.state.Data.SkeletonData;
                        if (sd.FindAnimation(this._cachedClearingAni) == null)
                        {
                            if(sd.FindAnimation("runner_common_clearing_1") != null)
                            {
                                clearingAni = "runner_common_clearing_1";
                            }
                            else
                            {
                                clearingAni = this._cachedWaitingAni;
                            }
                        }

                        skeleton.timeScale = 2f;
                        skeleton.state.SetAnimation(0, clearingAni, true);
                        return true;
                }
                case "WaitingBody":
                {
                    if (this._TryLoadSpineSkelAni(view) == false)
                    {
                        return false;
                    }
                    var skeleton = view.GetComponent<SkeletonAnimation>();
                    if (skeleton == null)
                    {
                        return false;
                    }
                    if (skeleton.skeletonDataAsset != this._spineAsset)
                    {
                        skeleton.skeletonDataAsset = this._spineAsset;
                        view.transform.localScale = this._bodyScale;
                        skeleton.Reset();
                    }
                    skeleton.timeScale = 2f;
                    // WaitingBody always plays the waiting loop whatever the selection, and it
                    // leaves the glitter untouched.
                    skeleton.state.SetAnimation(0, this._cachedWaitingAni, true);
                    return true;
                }
                case "Price" :
                {
                    return this._TrySetLabel(view, this._unlockPrice.ToString());
                }
                case "RentalPrice":
                {
                    return this._TrySetLabel(view, this._rentalPrice.ToString());
                }
                case "RentalOpenPrice":
                {
                    return this._TrySetLabel(view, this._rentalOpenPrice.ToString());
                }
                case "PurchaseButton":
                {
                    // The purchase button shows only while the runner is locked.
                    view.gameObject.SetActive(!this._isUnloack);
                    return true;
                }
                case "RentalCount":
                {
                    // D2 pads to two digits, so 7 shows as 07.
                    return this._TrySetLabel(view, string.Format("{0:D2}", this._rentalCount));
                }
                case "RentalTextCount":
                {
                    // The label is empty when there are no rentals. Otherwise it shows the count
                    // and the 99 cap, both padded, so 5 rentals give 05/99 inside the template.
                    if (this.IsRental == false)
                    {
                        return this._TrySetLabel(view, string.Empty);
                    }
                    return this._TrySetLabel(view, string.Format("용병 {0:D2}/{1:D2}", this._rentalCount, 99));
                }
                case "RentalInfos":
                {
                    // Rental info shows only for locked runners whose rental is open.
                    view.gameObject.SetActive(this._isUnloack == false && this._isRentalOpen);
                    return true;
                }
            }
        }
    }
}
