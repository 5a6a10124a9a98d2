/*
 * Mapped reward entry holding an achievement id, its gpgs_id, a reward count and a rewarded runner
 * id; all four keys are required when mapped.
 */
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Content.Protos
{
    [Mappable]
	public class AchieveRewardProto
	{
		[MappingField("achieve_id",   MappingFieldOption.Required)]
		public string               AchieveID       = string.Empty;

        [MappingField("gpgs_id",   MappingFieldOption.Required)]
        public string GPGSID = string.Empty;

        [MappingField("reward_count", MappingFieldOption.Required)]
		public int                  RewardCount     = 0;

        [MappingField("reward_runner_id",   MappingFieldOption.Required)]
		public string               RewardRunnerID  = string.Empty;
	}
}
