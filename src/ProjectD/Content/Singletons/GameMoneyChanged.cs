/*
 * Callback that carries the money total after a change.
 */
namespace Telreto.ProjectD.Content.Singletons
{
	public delegate void GameMoneyChanged(int totalMoney);
}
