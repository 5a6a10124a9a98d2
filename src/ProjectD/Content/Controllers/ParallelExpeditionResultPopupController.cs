/*
 * Result screen shown after a parallel expedition battle. Presentation fills it from the current
 * battle ID in the app model: the boss model, the first reward item on a clear, the battle title,
 * and a clear or failed seal animation. A clear offers Close and Next, while a failure offers
 * Retry and Give up. Every exit clears the four button handlers and loads the OutGameBridge scene
 * additively. The exits differ only in how they change the app model's cached windows, which Next
 * replaces with the expedition list popup.
 */
using System;
using UnityEngine;

using Telreto.UI;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Content.Controllers
{
    public class ParallelExpeditionResultPopupController : WindowController
    {
        protected override void _OnStartSucceeded()
        {
            _BindButtons();
        }

        private void _BindButtons()
        {
            BindButtonClickEvent("_CloseButton", _OnClickedCloseButton);
            BindButtonClickEvent("_GiveupButton", _OnClickedCloseButton);
            BindButtonClickEvent("_RetryButton", _OnClickedRetryButton);
            BindButtonClickEvent("_NextButton", _OnClickedNextButton);
        }

        /// <summary>
        /// Takes the battle outcome and activates the object itself before filling it.
        /// </summary>
        public void Presentation(bool isClear)
        {
            gameObject.SetActive(true);

            var appModel = ModelManager.Instance.AppModel;
            var battleID = appModel.CurBattleID;
            var battleTable = TableManager.Instance.BattleTable;
            var textTable = TableManager.Instance.TextTable;

            BattleProto outBattleProto;
            if (battleTable.TryGetProto(battleID, out outBattleProto) == true)
            {
                // The first boss enemy with a character ID is shown; the loop stops there even
                // when TryPrepare fails.
                foreach (var info in outBattleProto.Enemies)
                {
                    if (!info.IsBoss)
                        continue;

                    if (string.IsNullOrEmpty(info.CharID))
                        continue;

                    var charModel = new OutGameCharModel(info);
                    if (charModel.TryPrepare())
                    {
                        BindDocument("_CharModel", charModel);
                    }
                    break;
                }
            }

            ChangeWidgetEnable("_Reward", isClear);
            if (isClear)
            {
                // Only the first reward item model is shown; an empty list leaves the item slot
                // unbound.
                var rewardItemModelList = ModelManager.Instance.UserModel.RewardItemModels;
                if (rewardItemModelList.Count > 0)
                {
                    BindDocument("_ItemModel", rewardItemModelList[0]);
                }
            }

            // 시리얼 넘버
            if (outBattleProto is ParallelBattleProto)
            {
                // Parallel battles use their own title; any other proto falls back to the raw
                // BattleID.
                var parallelProto = outBattleProto as ParallelBattleProto;
                SetLabel("_BattleName", parallelProto.GetBattleTitle());
            }
            else
            {
                SetLabel("_BattleName", outBattleProto.BattleID);
            }

            ChangeWidgetEnable("_CloseButton", isClear);
            ChangeWidgetEnable("_NextButton", isClear);
            ChangeWidgetEnable("_RetryButton", !isClear);
            ChangeWidgetEnable("_GiveupButton", !isClear);

            // All three seals are hidden first so only the one played below is visible, even when
            // the popup is presented again.
            HideWidget("_ClearSeal");
            HideWidget("_ClearCharSeal");
            HideWidget("_FailedSeal");

            if (isClear)
            {
                _RepresentClearResult();
            }
            else
            {
                _RepresentFailedResult();
            }
        }

        /// <summary>
        /// Shared by Close and Give up: drops all cached windows before leaving.
        /// </summary>
        private void _OnClickedCloseButton()
        {
            var appModel = ModelManager.Instance.AppModel;
            appModel.ResetCachedWindows();

            _GoOutGameScene();
        }

        /// <summary>
        /// Leaves without touching the cached windows, so whatever was cached before the battle
        /// stays in place.
        /// </summary>
        private void _OnClickedRetryButton()
        {
            _GoOutGameScene();
        }

        private void _OnClickedNextButton()
        {
            // 이이서 전투 진행
            var appModel = ModelManager.Instance.AppModel;
            appModel.ResetCachedWindows();
            // Replaces the cache with a single entry for the expedition list popup, loaded through
            // parallel_expedition.load with no request body.
            appModel.CachingWindow(new WindowMetaModel()
            {
                Type = typeof(ParallelExpeditionPopupController),
                ApiName = "parallel_expedition.load",
                ApiRequest = null,
            });

            _GoOutGameScene();
        }

        private void _RepresentClearResult()
        {
            _PlayWidgetTweener("_ClearSeal");
            _PlayWidgetTweener("_ClearCharSeal");
            _PlayWidgetTweener("_SpinTweenGroup");
        }

        /// <summary>
        /// Besides the failed seal, this puts _SpinTweenGroup back to an identity transform and
        /// disables the tweeners on that object itself (children are untouched), undoing any spin
        /// left from an earlier clear.
        /// </summary>
        private void _RepresentFailedResult()
        {
            _PlayWidgetTweener("_FailedSeal");

            // _SpinTweenGroup 를 포함 모든 mr_tweener를 끔 + 초기화
            UIView spinTweenGroup;
            if (this.TryFindFirstUIView("_SpinTweenGroup", out spinTweenGroup))
            {
                spinTweenGroup.transform.localPosition = Vector3.zero;
                spinTweenGroup.transform.localScale = Vector3.one;
                spinTweenGroup.transform.localRotation = Quaternion.identity;

                var tweeners = spinTweenGroup.gameObject.GetComponents<MRTweener>();
                foreach (var tweener in tweeners)
                {
                    tweener.enabled = false;
                }
            }
        }

        /// <summary>
        /// Does nothing when no view has this name; otherwise it shows the view and restarts every
        /// tweener on that object from its beginning.
        /// </summary>
        private void _PlayWidgetTweener(string docName)
        {
            UIView docView;
            if (this.TryFindFirstUIView(docName, out docView))
            {
                ShowWidget(docName);

                var tweeners = docView.gameObject.GetComponents<MRTweener>();
                foreach (var tweener in tweeners)
                {
                    tweener.ResetToBeginning();
                    tweener.PlayForward();
                }
            }
        }

        /// <summary>
        /// Handlers are cleared before the async load so further clicks during loading cannot start
        /// the scene load again or change the cached windows.
        /// </summary>
        private void _GoOutGameScene()
        {
            ClearButtonClickEvent("_CloseButton");
            ClearButtonClickEvent("_RetryButton");
            ClearButtonClickEvent("_GiveupButton");
            ClearButtonClickEvent("_NextButton");

            Application.LoadLevelAdditiveAsync("OutGameBridge");
        }
    }
}
