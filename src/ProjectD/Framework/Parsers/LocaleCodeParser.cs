using UnityEngine;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Parsers
{
    public static class LocaleCodeParser
    {
        /// <summary>
        /// The text language of a system language: Korean reads the ko_KR texts, every other
        /// language the en_US ones.
        /// </summary>
        public static TextType Parse(SystemLanguage systemLanguage)
        {
            if (systemLanguage == SystemLanguage.Korean)
                return TextType.KOREAN_KR;

            return TextType.ENGLISH_US;
        }
    }
}
