/*
 * Ad kinds, from free AP and crystals to runner rental and extra reward.
 */
namespace Telreto.ProjectD.Content.Types
{
	public enum AdvertiseType
	{
		FREE_AP,
		FREE_INF_AP,
		FREE_CRYSTAL,
		RENTAL_RUNNER,
		ADDITIONAL_REWARD,
	}
}
