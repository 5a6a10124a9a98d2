/*
 * Tracks loading progress across a fixed number of phases and pushes each change to the bound UI
 * views. StartNextPhase moves to the next phase with a new progress total and text key.
 * UpdateProgress sets progress within the current phase. _TrySyncUIView shows the result as a
 * percent label, a gauge and a text.
 */
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using System;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
    public class LoadingModel : Document
    {
        public LoadingModel(int totalPhase, float totalProgress, string loadingTextKey = "")
        {
            TotalPhase = totalPhase;
            TotalProgress = totalProgress;
            LoadingTextKey = loadingTextKey;
        }

        #region Properties
        public string LoadingTextKey { get; private set; }
        /// <summary>
        /// Phase and Progress start at 0.
        /// </summary>
        public int Phase { get; private set; }
        public int TotalPhase { get; private set; }
        public float Progress { get; private set; }
        public float TotalProgress { get; private set; }
        public float ProgressPercent
        {
            // Example: 30 of 120 gives 25. With TotalProgress 0 the float division gives NaN or
            // infinity instead of throwing.
            get { return (Progress / TotalProgress) * 100f; }
        }
        #endregion

        public void StartNextPhase(float totalProgress, string loadingKey)
        {
            // At the last phase the new total and key are ignored, but the views are still synced.
            if(Phase < TotalPhase)
            {
                Phase++;
                Progress = 0.0f;
                TotalProgress = totalProgress;
                LoadingTextKey = loadingKey;
            }
            this.SyncAllUIViews();
        }

        public void UpdateProgress(float progress, string loadingKey)
        {
            // Capped at TotalProgress, so for a positive total the percent stays at most 100;
            // values below 0 are not clamped.
            Progress = Mathf.Min(progress, TotalProgress);
            LoadingTextKey = loadingKey;
            this.SyncAllUIViews();
        }

        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch (attrName)
            {
                case "ProgressPercent":
                    UILabel labelUIWidget;
                    if (this._TryGetUIWidget<UILabel>(view, out labelUIWidget))
                        labelUIWidget.text = StringHelper.GetText("Format.Percent", ProgressPercent);
                    return true;
                case "ProgressGauge":
                    UIProgressBar progressBarUIContainer;
                    if (this._TryGetUIContainer<UIProgressBar>(view, out progressBarUIContainer))
                        progressBarUIContainer.value = Progress / TotalProgress;
                    return true;
                case "Text":
                    UILabel textLabelUIWidget;
                    if (this._TryGetUIWidget<UILabel>(view, out textLabelUIWidget))
                        textLabelUIWidget.text = StringHelper.GetText(LoadingTextKey);
                    return true;
                default:
                    return base._TrySyncUIView(attrName, view);
            }
        }
    }
}
