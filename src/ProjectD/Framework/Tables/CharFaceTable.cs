/*
 * Mapped table of character faces keyed by face ID, each face having a type and a duration, which
 * GetFace returns or null.
 */
using UnityEngine;
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Types;
namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class CharacterFace
    {
        [MappingField("face_type", MappingFieldOption.Required)]
        public CharacterFaceType FaceType;
        [MappingField("duration", MappingFieldOption.Required)]
        public float duration;
    }

    [Mappable]
    public class CharacterFaceTable : BaseTable
    {
        [MappingField("faces", MappingFieldOption.Required)]
        private Dictionary<string,CharacterFace> _idToFace;

        public CharacterFace GetFace(string faceId)
        {
            // Returns null both when the table was never mapped and when the ID is missing, so
            // callers cannot tell the two cases apart.
            if (_idToFace != null && _idToFace.ContainsKey(faceId))
                return _idToFace[faceId];

            return null;
        }
    }
}
