/*
 * Runs in the loading scene. On awake it finds the tweeners on the loading cover and stage info
 * panels, copies the scene name stored by AsyncSceneLoader, shows a tip text and starts loading
 * that scene additively. When the load is done, it waits until neither tweener is enabled and then
 * invokes the completion callback. SetOnLoadingComplete therefore has to be called before that
 * moment for the callback to run.
 */
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Tables;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.UI;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Telreto.ProjectD.Content.Controllers
{
    public class RunGameLoadingPopupController : WindowController
    {
        private float _stageLoadingProgress = 0;
        private Action _onLoadingComplete;
        private MRTweener _loadingCoverTweener, _stageInfoTweener;
        private string _targetSceneName = string.Empty;

        public void SetOnLoadingComplete(Action onLoadingComplete)
        {
            _onLoadingComplete = onLoadingComplete;
        }

        protected override void _OnAwake()
        {
            UIPanel targetPanel;
            if(TryFindFirstUIView("_LoadingCover", out targetPanel))
            {
                _loadingCoverTweener = targetPanel.FindTweener();
            }

            if (TryFindFirstUIView("_StageInfo", out targetPanel))
            {
                _stageInfoTweener = targetPanel.FindTweener();
            }

            // Copied only once here, so the name must be set before this scene awakes, as
            // LoadLevel does.
            _targetSceneName = AsyncSceneLoader.TargetSceneName;

            StartCoroutine(LoadInGame());
        }

        private IEnumerator LoadInGame()
        {
            RunGameTextTable textTable = RunGameTableManager.Instance.RunGameTextTable;
            string tipString = string.Empty;


            if (textTable.TryGetText("Loading.GameTips", out tipString))
            {
                SetLabel("_LoadingTips", tipString);
            }
            // Additive mode keeps this loading scene alive alongside the scene being loaded.
            AsyncOperation async = SceneManager.LoadSceneAsync(_targetSceneName, LoadSceneMode.Additive);


            while(!async.isDone)
            {
                yield return null;
            }

            // Runs as a separate coroutine that polls every frame.
            StartCoroutine(_PlayLoadingFinish());
        }

        private IEnumerator _PlayLoadingFinish()
        {
            while(_loadingCoverTweener.enabled ||
                _stageInfoTweener.enabled)
            {
                yield return null;
            }

            // When no callback is set, loading ends without notice.
            if (_onLoadingComplete != null)
            {
                _onLoadingComplete();
            }
        }
    }
}
