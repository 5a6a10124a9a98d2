/*
 * Reports loading progress as a window event, with a type, a current count, a total count and
 * optional phase text that defaults to empty. Readers compute the ratio themselves, for example 3
 * of 10 gives 0.3, and must guard against a zero total.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using System;

    public class LoadingProgressChangedWindowEvent : WindowEvent
    {
        public LoadingProgressChangedWindowEvent(string loadingType, int progress, int totalProgess, string phaseText = "")
        {
            LoadingType = loadingType;
            Progress = progress;
            TotalProgess = totalProgess;
            PhaseText = phaseText;
        }

        public string LoadingType { get; private set; }
        public int Progress { get; private set; }
        public int TotalProgess { get; private set; }
        public string PhaseText { get; private set; }
    }
}
