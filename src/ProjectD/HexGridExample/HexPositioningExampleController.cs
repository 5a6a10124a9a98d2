/*
 * Drives one hex-grid mover through its HexMoverController, optionally aimed at another instance
 * as its target. Awake binds the target's HexMover, and Update rebinds it each frame. When an
 * approach finishes on an invalid cell, Update starts thinking again. While still approaching, it
 * stops thinking once _DetectHolding says this mover should hold. Holding requires the two movers
 * to target each other and be within reach. This one must also have the larger grid range, or an
 * equal range and a name starting with "Red". Gizmos draw a line to the target, colored and offset
 * by name.
 */
using System;
using UnityEngine;

using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;

namespace Telreto.ProjectD.HexGridExample
{
    [RequireComponent(typeof(BoxCollider))]
    [RequireComponent(typeof(HexMoverController))]
    public class HexPositioningExampleController : MonoBehaviour
    {
        #region Private Fields

        // components
        private HexMoverController _moverController = null;

        // control
        [SerializeField] private HexPositioningExampleController _targetMoverController = null;

        /// <summary>
        /// Breaks ties in _DetectHolding when both movers have equal grid ranges.
        /// </summary>
        private bool _isHoldingPrefer = false;

        #endregion

        #region Public Gizmo Fields

        public int GridRange = 2;

        public float MovingSpeed = 5.0f;

        public EasingType MovingEaseType = EasingType.Linear;

        #endregion

        #region Public Properties

        public HexMoverController MoverController
        {
            get
            {
                // The lazy lookup lets other objects reach the mover component even if their Awake
                // runs before this one's.
                if (_moverController == null)
                {
                    _moverController = GetComponent<HexMoverController>();
                }
                return _moverController;
            }

        }

        public HexPositioningExampleController TargetMoverController { get { return _targetMoverController; } }

        #endregion

        #region Public Computed Properties

        public bool IsTargetExist { get { return _targetMoverController != null; } }

        #endregion

        #region Public Methods

        public void StartThink ()
        {
            // Speed, easing and grid range are pushed to the mover before it starts thinking. That
            // way each StartThink uses the current inspector values.
            MoverController.SetMoverInfo(MovingSpeed, MovingEaseType);
            MoverController.SetGridRange(GridRange);
            MoverController.StartThink();
        }

        public void StopThink ()
        {
            MoverController.StopThink();
        }

        /// <summary>
        /// Empty on purpose. The scene controller calls it when caching, and the Unity editor also
        /// calls a method with this name when the component is reset.
        /// </summary>
        public void Reset  ()
        {
        }

        #endregion

        #region Private Methods - Unity

        private void Awake ()
        {
            StaticSingleton<AppConfig>.CreateInstance();
            _moverController = GetComponent<HexMoverController>();

            _isHoldingPrefer = name.StartsWith("Red");

            if (IsTargetExist)
            {
                _moverController.SetTargetMover(_targetMoverController.GetComponent<HexMover>());
            }
        }

        private void Update ()
        {
            if (IsTargetExist)
            {
                // Rebinding every frame picks up a target changed at runtime.
                _moverController.SetTargetMover(_targetMoverController.GetComponent<HexMover>());
            }

            // re-thinking when approaching is done and not in valid position
            if (MoverController.IsApproachingDone)
            {
                // Once approaching is done, holding is not checked; an invalid final cell just
                // triggers a fresh think.
                if (MoverController.IsValidPosition == false)
                {
                    StartThink();
                }
            }
            // detect if 'holding'
            else if (_DetectHolding())
            {
                MoverController.StopThink();
            }
        }

        private bool _DetectHolding()
        {
            if (IsTargetExist == false)
            {
                return false;
            }

            // Holding is only considered when the two movers target each other.
            if (_targetMoverController.TargetMoverController != this)
            {
                return false;
            }

            // Gives two cells of slack beyond this mover's own range. With GridRange 2, a distance
            // of 4 passes and 5 does not.
            int gridRangeBoarder = 2;

            HexCoord2 myFrameCoord = MoverController.GetComponent<HexMover>().CurrentFrameCoord;
            HexCoord2 targetFrameCoord = _targetMoverController.GetComponent<HexMover>().CurrentFrameCoord;
            int betweenGridRange = myFrameCoord.EstimateDistance(targetFrameCoord);
            bool isGridRangeSuitable = betweenGridRange <= MoverController.GridRange + gridRangeBoarder;
            if (isGridRangeSuitable == false)
            {
                return false;
            }

            int myGridRange = MoverController.GridRange;
            int targetGridRange = _targetMoverController.GetComponent<HexMoverController>().GridRange;
            // Exactly one side of a mutual pair holds when their ranges differ or exactly one name
            // starts with "Red". Equal ranges with both names starting with "Red" make both hold;
            // with neither, neither holds.
            if (myGridRange > targetGridRange)
            {
                return true;
            }
            else if (myGridRange == targetGridRange)
            {
                return _isHoldingPrefer ? true : false;
            }
            else
            {
                return false;
            }
        }

        private void OnDrawGizmosSelected ()
        {
            if (_targetMoverController == null)
            {
                return;
            }

            // Shown only while this object is selected, as a plain yellow link to the target.
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(MoverController.transform.position, _targetMoverController.transform.position);
        }

        private void OnDrawGizmos ()
        {
            if (_targetMoverController == null)
            {
                return;
            }

            if (MoverController == null)
            {
                return;
            }

            Vector3 drawOffset = Vector3.zero;
            // The two lines of a mutual pair are shifted 0.15 up for "Red" and 0.15 down for
            // "Blue", so they do not overlap. If a name contains both words, Blue's color and
            // offset win. If it contains neither, the line has no offset and uses whatever gizmo
            // color was last set.
            if (transform.name.Contains("Red"))
            {
                Gizmos.color = Color.red;
                drawOffset.y = 0.15f;
            }
            if (transform.name.Contains("Blue"))
            {
                Gizmos.color = Color.blue;
                drawOffset.y = -0.15f;
            }

            Gizmos.DrawLine(MoverController.transform.position + drawOffset, _targetMoverController.transform.position + drawOffset);
        }

        #endregion

    }

}
