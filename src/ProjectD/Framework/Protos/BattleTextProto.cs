/*
 * Holds a battle's localized name and description, plus optional start, win and lose dialogue
 * text, all as text protos. The Name and Description properties return the locale text of the
 * matching proto.
 */
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Framework.Protos
{
    [Mappable]
    public class BattleTextProto
    {
        public BattleTextProto() { }

        [MappingField("name", MappingFieldOption.Required)]
        private TextProto _name;           //전투명
        [MappingField("description", MappingFieldOption.Required)]
        private TextProto _description;    //전투 설명 프로토
        [MappingField("dialogue_start", MappingFieldOption.Optional)]
        private TextProto _rawDialogueStart;
        [MappingField("dialogue_win", MappingFieldOption.Optional)]
        private TextProto _rawDialogueWin;
        [MappingField("dialogue_lose", MappingFieldOption.Optional)]
        private TextProto _rawDialogueLose;

        /// <summary>
        /// Reads the current locale text from the name proto on each access.
        /// </summary>
        public string Name { get { return _name.LocaleText; } }
        public string Description { get { return _description.LocaleText; } }
    }
}
