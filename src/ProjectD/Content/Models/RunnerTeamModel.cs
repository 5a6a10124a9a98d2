/*
 * Tracks how far the team has run toward a goal distance and shows both values on bound UI views.
 * The goal grows through AddGoalDistance, UpdateDistance adds progress capped at the goal, and
 * Reset sets both to zero. Each change pushes the affected attributes to views by name.
 */
using Telreto.ProjectD.Content.Interfaces;
using UnityEngine;

namespace Telreto.ProjectD.Content.Models
{
    public class RunnerTeamModel : Document, IRunDistanceBinding
    {
        float _runDistance;
        float _goalDistance;

        public RunnerTeamModel()
        {
            Reset();
        }

        public float RunDistance
        {
            get
            {
                return _runDistance;
            }
        }

        public bool IsGoal
        {
            get
            {
                // Also true right after Reset, because both distances are zero until a goal is
                // added.
                return (_runDistance >= _goalDistance);
            }
        }

        public void AddGoalDistance(float dist)
        {
            _goalDistance += dist;
            TrySyncAttrUIViews("GoalDistance");
            TrySyncAttrUIViews("GoalDistanceText");
            TrySyncAttrUIViews("DistanceGauge");
        }

        public void Reset()
        {
            _runDistance = 0;
            _goalDistance = 0;
            TrySyncAttrUIViews("GoalDistance");
            TrySyncAttrUIViews("GoalDistanceText");
            TrySyncAttrUIViews("RunDistance");
            TrySyncAttrUIViews("RunDistanceText");
            TrySyncAttrUIViews("DistanceGauge");
        }

        public void UpdateDistance(float deltaDist)
        {
            // Labels show whole units, so they are refreshed only when the integer part changes:
            // going from 12.8 to 13.1 updates them, but 12.2 to 12.9 does not. The gauge updates
            // on every call.
            var prevIntegerDist = (int)_runDistance;

            _runDistance += deltaDist;

            // Caps progress at the goal so it never reads past it.
            if (_runDistance >= _goalDistance)
            {
                _runDistance = _goalDistance;
            }

            TrySyncAttrUIViews("DistanceGauge");

            var curIntegerDist = (int)_runDistance;
            if (prevIntegerDist != curIntegerDist)
            {
                TrySyncAttrUIViews("RunDistance");
                TrySyncAttrUIViews("RunDistanceText");
            }
        }

        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch (attrName)
            {
                case "RunDistance":
                    {
                        // Both run-distance names show the value truncated to an integer.
                        _TrySetImageLabel(view, (int)_runDistance);
                        return true;
                    }
                case "GoalDistance":
                    {
                        _TrySetImageLabel(view, (int)_goalDistance);
                        return true;
                    }

                case "RunDistanceText":
                    {
                        _TrySetImageLabel(view, (int)_runDistance);
                        return true;
                    }
                case "GoalDistanceText":
                    {
                        _TrySetImageLabel(view, (int)_goalDistance);
                        return true;
                    }
                case "DistanceGauge":
                    {
                        UIProgressBar uiProgRetssBar;
                        if (_TryGetUIContainer(view, out uiProgRetssBar))
                        {
                            // Tweens from the bar's current value to run/goal, so 30 of 120 gives
                            // 0.25. A zero goal gives 0 instead of dividing, and without a tweener
                            // the value is set directly.
                            var prevDist = uiProgRetssBar.value;
                            var currDist = 0f;
                            if(_goalDistance != 0f)
                            {
                                currDist = _runDistance / _goalDistance;
                            }

                            var tween = view.gameObject.GetComponent<Telreto.UI.MRTweener>();
                            if (tween != null)
                            {
                                tween.SetTweenProgressBar(prevDist, currDist);
                                tween.ResetToBeginning();
                                tween.PlayForward();
                            }
                            else
                            {
                                uiProgRetssBar.value = currDist;
                            }

                        }
                        // Reports the attribute as handled even when the view has no progress bar.
                        return true;
                    }
                default:
                    break;
            }
            return base._TrySyncUIView(attrName, view);
        }
    }
}
