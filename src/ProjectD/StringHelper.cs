using System;

namespace Telreto.ProjectD
{
    /// <summary>
    /// Text lookup over the text table set with SetTextFindable, and string utilities.
    /// </summary>
    public static class StringHelper
    {
        private static ITextFindable _textFindable;

        public static void SetTextFindable(ITextFindable textFindable)
        {
            _textFindable = textFindable;
        }

        /// <summary>
        /// The text of the ID, formatted with the arguments when there are any, so a text asked for
        /// without arguments keeps its "{0}" placeholders. An ID missing from the table gives the ID
        /// itself, as the text tables do.
        /// </summary>
        public static string GetText(string textID, params object[] args)
        {
            string text;
            if (!_textFindable.TryGetText(textID, out text))
                text = textID;

            if (args.Length == 0)
                return text;

            return string.Format(text, args);
        }

        /// <summary>
        /// Each part between underscores gets a capital first letter and lower case after it, e.g.
        /// "WAVE_END" gives "WaveEnd" and "resting" gives "Resting".
        /// </summary>
        public static string PascalCase(string text)
        {
            string[] words = text.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < words.Length; ++i)
            {
                words[i] = CapitalizeWord(words[i]);
            }
            return string.Concat(words);
        }

        /// <summary>
        /// "TANKER" gives "Tanker".
        /// </summary>
        public static string CapitalizeWord(string word)
        {
            return word.Substring(0, 1).ToUpperInvariant() + word.Substring(1).ToLowerInvariant();
        }

        public static string Join(string separator, string[] parts)
        {
            return string.Join(separator, parts);
        }

        public static bool TryGetIntParseText(string text, out int outValue)
        {
            return int.TryParse(text, out outValue);
        }

        /// <summary>
        /// Minutes and seconds, e.g. 125 gives "02:05".
        /// </summary>
        public static string GetTimeFormatString(int seconds)
        {
            return string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
        }

        /// <summary>
        /// Whole seconds only: 59.7 shows as "00:59".
        /// </summary>
        public static string GetTimeFormatString(float seconds)
        {
            return GetTimeFormatString((int)seconds);
        }

        /// <summary>
        /// Hours, minutes and seconds left, e.g. 3725 gives "01:02:05".
        /// </summary>
        public static string GetSecondsToRemainTime(double seconds)
        {
            TimeSpan remainTime = TimeSpan.FromSeconds(seconds);
            return string.Format("{0:00}:{1:00}:{2:00}", (int)remainTime.TotalHours, remainTime.Minutes, remainTime.Seconds);
        }
    }
}
