/*
 * Holds one text entry in Korean and English and returns the one for the current language. The
 * language is a static setting shared by every instance, changed through SetTextType, with Korean
 * as the default.
 */
namespace Telreto.ProjectD.Framework.Protos
{
    using Telreto.ObjectMapper;
    using Telreto.ProjectD.Framework.Types;

    [Mappable]
    public class TextProto
    {
        [MappingField("text_id", MappingFieldOption.Required)]
        public string TextID = "TEXT0000";

        [MappingField("ko_KR", MappingFieldOption.Required)]
        private string _koreanKR = "한국어_한국";

        [MappingField("en_US", MappingFieldOption.Required)]
        private string _englishUS = "영어_미국";

        /// <summary>
        /// Static, so one SetTextType call switches LocaleText for every TextProto and subclass at
        /// once.
        /// </summary>
        private static TextType _textType = TextType.KOREAN_KR;

        public virtual string KoreanKR
        {
            get { return this._koreanKR; }
        }

        public virtual string EnglishUS
        {
            get { return this._englishUS; }
        }

        /// <summary>
        /// Reads through the virtual properties, so subclass overrides are honored; any TextType
        /// other than the two handled falls back to English.
        /// </summary>
        public string LocaleText
        {
            get
            {
                switch (_textType)
                {
                    case TextType.KOREAN_KR:
                        return this.KoreanKR;
                    case TextType.ENGLISH_US:
                        return this.EnglishUS;
                }

                return this.EnglishUS;
            }
        }

        public static void SetTextType(TextType textType)
        {
            TextProto._textType = textType;
        }
    }
}
