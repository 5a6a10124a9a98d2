/*
 * Outcomes a purchase attempt can report: SUCCEED, a specific failure reason, or UNKNOWN.
 */
namespace Telreto.ProjectD.Content.Infos
{
	public enum PURCHASE_RESULT
	{
		INVALID_RUNNER_ID,
		ALREADY_UNLOCKED_RUNNER,
		ALREADY_OPEN_RUNNER,
		INSUFFICIENT_CASH,
		INSUFFICIENT_MONEY,
		SUCCEED,
		NOT_INITIALIZE_GAME_DATA,
		ALREADY_MAX_RENTAL,
		UNKNOWN
	}
}
