/*
 * Picks the next mission by completed count; with 3 missions, counts 0 to 2 return a mission,
 * while 3 or any negative count returns null.
 */
using Telreto.ObjectMapper;

using Telreto.ProjectD.Content.Protos;


namespace Telreto.ProjectD.Content.Tables
{
    [Mappable]
    public class MissionTable
    {
        [MappingField("missions", MappingFieldOption.Required)]
        private MissionProto[] _missionProto;

        public MissionProto GetCurMissionProto(int completedcount)
        {
            if(completedcount < 0) { return null; }
            if(completedcount >= _missionProto.Length) { return null; }

            return _missionProto[completedcount];
        }
    }
}
