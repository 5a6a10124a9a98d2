/*
 * Tutorial on-screen pad window: on start it shows the button layout instead of the stick layout
 * and binds four buttons to one handler, each with its own AttackType. A press becomes a
 * RunnerAttackObjectEvent raised through ObjectEventManager, but only while TimeManager reports
 * the game paused.
 */
using UnityEngine;

using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework.Controllers;

namespace Telreto.ProjectD.Content.Controllers
{
    public class TutorialGamePad : WindowController
    {
        protected override void _OnStartSucceeded()
        {
            ChangeWidgetEnable("_ButtonTypeGroup", true);
            ChangeWidgetEnable("_StickTypeGroup", false);
            // The handler is given by name as a string, so renaming _OnPressedButton means
            // changing all four of these strings.
            BindButtonPressEvent("_InvisibleUpButton", this, "_OnPressedButton", AttackType.UP);
            BindButtonPressEvent("_InvisibleDownButton", this, "_OnPressedButton", AttackType.DOWN);
            BindButtonPressEvent("_AttackButton", this, "_OnPressedButton", AttackType.DEFAULT);
            BindButtonPressEvent("_SkillButton", this, "_OnPressedButton", AttackType.SKILL);
        }

        public void _OnPressedButton(AttackType attackType)
        {
            // Pause 상태가 아니면 버튼이 동작하지 않는다.
            if (!BehaviourSingleton<TimeManager>.Instance.IsPaused)
            {
                return;
            }

            ObjectEventManager.RaiseEvent(new RunnerAttackObjectEvent(attackType));
        }

        public void BindRunnerModel(RunnerModel runnerModel)
        {
            BindDocument("_RunnerModel", runnerModel);
        }

        public void HideAllButtons()
        {
            HideWidget("_AttackButton");
            HideWidget("_SkillButton");
            HideWidget("_InvisibleUpButton");
            HideWidget("_InvisibleDownButton");
            // The tween on the move buttons is switched off before its arrow sprites are hidden;
            // if _MoveButtons is not found, only the four buttons are hidden.
            UIWidget moveButtons = null;
            if (TryFindFirstUIView<UIWidget>("_MoveButtons", out moveButtons))
            {
                var mrTweener = moveButtons.GetComponent<Telreto.UI.MRTweener>();
                mrTweener.enabled = false;
                HideWidget("UpSprite");
                HideWidget("DownSprite");
            }
        }
    }
}
