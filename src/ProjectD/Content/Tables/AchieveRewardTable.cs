/*
 * Indexes the mapped achievement rewards by GPGSID so a reward can be looked up per achievement;
 * MakePrimaryDict must run after mapping and before any lookup.
 */
using System.Collections.Generic;

using Telreto.ObjectMapper;
using Telreto.ProjectD.Content.Protos;

namespace Telreto.ProjectD.Content.Tables
{
    [Mappable]
    public class AchieveRewardTable
    {
        [MappingField("achieve_rewards", MappingFieldOption.Required)]
        private AchieveRewardProto[] _rewards;

        private Dictionary<string, AchieveRewardProto> _achieveIDRewarDict= new Dictionary<string, AchieveRewardProto>();

        public void MakePrimaryDict()
        {
            foreach(var proto in _rewards)
            {
                // Dictionary.Add throws if two rewards share a GPGSID.
                _achieveIDRewarDict.Add(proto.GPGSID, proto);
            }
        }

        public bool TryGetAchieveRewardProto(string gpgsID, out AchieveRewardProto outProto)
        {
            if (_achieveIDRewarDict.TryGetValue(gpgsID, out outProto) == false)
            {
                // A miss yields false with a null proto.
                outProto = null;
                return false;
            }
            return true;
        }
    }

}
