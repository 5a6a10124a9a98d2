/*
 * Collects the mapped plain and random-pick texts into one lookup by TextID and serves localized
 * strings, both through TryGetText and by filling UILabel widgets when the Document base syncs a
 * view. MakePrimaryDict must run before lookups; until then, every ID falls back to itself.
 */
using System.Collections.Generic;

using Telreto.ObjectMapper;

using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Content.Protos;

namespace Telreto.ProjectD.Content.Tables
{
    [Mappable]
    public class RunGameTextTable : Document, ITextFindable
    {
        [MappingField("texts", MappingFieldOption.Required)]
        public TextProto[] TextProtos;

        [MappingField("random_pick_texts", MappingFieldOption.Required)]
        private RandomPickTextProto[] _randTextProtos;

        private Dictionary<string, TextProto> _textIDProtoDict = new Dictionary<string, TextProto>();

        public void MakePrimaryDict()
        {
            foreach (var proto in TextProtos)
            {
                // Duplicates are skipped, so the first entry for a TextID wins, and plain texts
                // take precedence over random-pick texts with the same ID.
                if (_textIDProtoDict.ContainsKey(proto.TextID) == true)
                {
                    continue;
                }
                _textIDProtoDict.Add(proto.TextID, proto);
            }

            if (_randTextProtos != null && _randTextProtos.Length > 0)
            {
                for (int i = 0; i < _randTextProtos.Length; ++i) {
                    var proto = _randTextProtos[i];
                    if (_textIDProtoDict.ContainsKey(proto.TextID) == true)
                    {
                        continue;
                    }
                    _textIDProtoDict.Add(proto.TextID, proto);
                }
            }
        }

        /// <summary>
        /// 사용자 인터페이스에 표시될 Text 정보 조회 
        /// </summary>
        public bool TryGetText(string textID, out string outText)
        {
            TextProto proto = null;
            if (_textIDProtoDict.TryGetValue(textID, out proto) == false)
            {
                // On a miss, the ID itself is returned, so screens show the key rather than
                // nothing.
                outText = textID;
                return false;
            }

            outText = proto.LocaleText;
            return true;
        }

        //=================================================
        #region trans observer interface methods
        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            UILabel widget;
            if (_TryGetUIWidget<UILabel>(view, out widget))
            {
                string text;
                // The attribute name serves as the text ID.
                if (TryGetText(attrName, out text))
                {
                    widget.text = text;
                }
                else
                {
                    widget.text = attrName;
                }
            }

            // Returns true whether or not the view held a UILabel or the text was found.
            return true;
        }
        #endregion
        //=================================================
    }
}
